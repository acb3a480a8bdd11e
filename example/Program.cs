// The host's part, as Unity would do it for the game's scripts: loads the menu scene, runs frames
// at 1/60 s, takes the user's actions from the arguments, and after the start and after each
// action runs two seconds and prints the screen. PlayerPrefs are kept in playerprefs.txt.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// A relative path, so the prefs are read from and written to the process's working directory.
    /// </summary>
    private const string PrefsFile = "playerprefs.txt";

    public static void Main(string[] args)
    {
        // Prefs are loaded before Scene.Boot, so scripts woken during boot already see the stored
        // values; they are written back only after the last action.
        PlayerPrefs.Load(PrefsFile);
        if (args.Contains("--no-internet")) Application.internetReachability = NetworkReachability.NotReachable;
        Scene.Boot();
        Show("start");
        // Every argument but the flag is one action, and each action is followed by a two-second
        // run and a screen print.
        foreach (string action in args.Where(a => a != "--no-internet"))
        {
            Act(action);
            Show(action);
        }
        PlayerPrefs.Save(PrefsFile);
    }

    /// <summary>One user action: see the README for the forms.</summary>
    public static void Act(string action)
    {
        // A limit of three keeps colons in the last part: "type:NameField:a:b" gives "type",
        // "NameField" and "a:b".
        string[] p = action.Split(':', 3);
        switch (p[0])
        {
            case "type":
                GameObject field = Shown(p[1]);
                // A Text is set directly, otherwise the object's InputField; an object with
                // neither makes the second lookup null and the assignment throw.
                if (field.GetComponent<Text>()) field.GetComponent<Text>().text = p[2];
                else field.GetComponent<InputField>().text = p[2];
                break;
            case "gui":
                // Everything after "gui:" is the button text, colons included; the tap is only
                // queued, and the next frame that Show runs sees it.
                Host.Tap(action.Substring(4));
                break;
            case "drag":
                // "drag:Stick:12.5,-3" gives a delta of (12.5, -3); the invariant culture makes
                // the point the decimal separator.
                float[] d = p[2].Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                PointerEventData e = new PointerEventData { delta = new Vector2(d[0], d[1]) };
                GameObject target = Shown(p[1]);
                // Begin, drag and end each go out in one call, with one shared event, to every
                // handler on the target object itself.
                target.GetComponents<Component>().OfType<IBeginDragHandler>().ToList().ForEach(h => h.OnBeginDrag(e));
                target.GetComponents<Component>().OfType<IDragHandler>().ToList().ForEach(h => h.OnDrag(e));
                target.GetComponents<Component>().OfType<IEndDragHandler>().ToList().ForEach(h => h.OnEndDrag(e));
                break;
            case "room":
                // "room:Alpha:3/8" adds a room with 3 of 8 players; level 1 lets a client that
                // joins with automaticallySyncScene load the arena.
                int[] n = p[2].Split('/').Select(int.Parse).ToArray();
                PhotonNetwork.rooms.Add(new RoomInfo { name = p[1], playerCount = n[0], maxPlayers = n[1], level = 1 });
                break;
            case "wait":
                Host.Run(float.Parse(p[1], CultureInfo.InvariantCulture));
                break;
            default:
                // Any other action is "Class.Method" or "Class.Method:arg", where arg is
                // everything after the first colon, or null when there is none.
                Press(p[0], p.Length > 1 ? action.Substring(p[0].Length + 1) : null);
                break;
        }
    }

    /// <summary>A press on the button wired to Class.Method, with its argument.</summary>
    public static void Press(string handler, string arg)
    {
        string[] name = handler.Split('.');
        // Takes the first component, on any active object, whose type's short name matches; no
        // match throws, as does a handler without a dot.
        Component c = Host.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Component>()).First(x => x.GetType().Name == name[0]);
        // Only public methods are found, and two overloads with that name make GetMethod throw.
        MethodInfo m = c.GetType().GetMethod(name[1]);
        ParameterInfo[] ps = m.GetParameters();
        // The string is converted to the first parameter's type with the invariant culture, e.g.
        // "10" to the int 10; parameterless methods get no argument.
        m.Invoke(c, ps.Length == 0 ? null : new[] { Convert.ChangeType(arg, ps[0].ParameterType, CultureInfo.InvariantCulture) });
    }

    public static GameObject Shown(string name)
    {
        // Names may repeat; the first active object in creation order wins, and no match throws.
        return Host.objects.First(g => g.activeInHierarchy && g.name == name);
    }

    private static void Show(string after)
    {
        // Two seconds at the default 1/60 s step are 120 frames.
        Host.Run(2);
        Console.WriteLine("== after " + after + ": level " + Host.level);
        // Panels are active UI objects that are either roots or direct children of the object
        // holding MainMenu.
        Console.WriteLine("panels: " + string.Join(", ", Host.objects.Where(g => g.activeInHierarchy && g.transform is RectTransform
            && (g.transform.parent == null || g.transform.parent.GetComponent<MainMenu>())).Select(g => g.name)));
        Console.WriteLine("players: " + string.Join(", ", Host.objects.Where(g => g.activeInHierarchy && g.GetComponent<PlayerController>()).Select(g => g.name + " " + g.tag)));
        foreach (GameObject g in Host.objects.Where(g => g.activeInHierarchy))
        {
            string text = g.GetComponent<Text>()?.text ?? g.GetComponent<InputField>()?.text;
            if (!string.IsNullOrEmpty(text)) Console.WriteLine("  " + g.name + ": " + text.Replace("\n", " | "));
            if (g.GetComponent<RawImage>()?.texture) Console.WriteLine("  " + g.name + ": [" + g.GetComponent<RawImage>().texture.name + "]");
            if (g.GetComponent<ButtonPositionSetting>()) Console.WriteLine("  " + g.name + ": at " + ((RectTransform)g.transform).anchoredPosition);
            Vector3 s = g.transform.localScale;
            if (g.transform is RectTransform && (s.x != 1 || s.y != 1)) Console.WriteLine("  " + g.name + ": scale " + new Vector2(s.x, s.y));
        }
        RoomInfo room = PhotonNetwork.room;
        if (PhotonNetwork.connected) Console.WriteLine("photon: " + PhotonNetwork.region + (room == null ? " lobby" : " room " + room.name + " " + room.playerCount + "/" + room.maxPlayers) + ", player " + PhotonNetwork.playerName);
        Host.gui.ForEach(line => Console.WriteLine("  gui " + line));
        Debug.log.ForEach(line => Console.WriteLine("  log " + line));
        // Cleared so each print shows only the lines logged since the previous one.
        Debug.log.Clear();
    }
}
