// The host's part: builds the levels and prefabs in code, as Unity would load them from the
// project's scenes. Scenes and art are not written; textures are blank placeholders.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Scene
{
    /// <summary>
    /// The number of demo maps built into each menu; MapCount is the number of map icons, named
    /// Map1 to Map3.
    /// </summary>
    public const int DemoMapCount = 2;
    public const int MapCount = 3;
    /// <summary>Demo maps' lightmaps, map by map; each map's group starts with a name ending in "0".</summary>
    public static readonly string[] Lightmaps = { "DemoA_0", "DemoA_1", "DemoB_0", "DemoB_1", "DemoB_2" };

    /// <summary>
    /// Made once by MakePrefabs and handed to every menu that Build(0) makes.
    /// </summary>
    private static GameObject player, blood, plot, flash, editor;

    /// <summary>Makes the prefabs and loads the menu scene, level 0.</summary>
    public static void Boot()
    {
        // Prefabs are made first, so Build can wire them into the menu; Host.Boot then loads level
        // 0.
        Host.Boot(MakePrefabs, Build);
    }

    private static void MakePrefabs()
    {
        // Player is reached only through the menu's playerObj, while ALY_1 is also registered by
        // name so that PhotonNetwork.Instantiate can load and clone it.
        player = Host.Prefab(Body("Player"));
        Host.Prefab(Body("ALY_1"), "ALY_1");
        blood = new GameObject("BloodFx");
        blood.AddComponent<FalseTimer>();
        Host.Prefab(blood);
        plot = Host.Prefab(Ui<RawImage>("Plot", null).gameObject);
        flash = Host.Prefab(new GameObject("MuzzleFlash"));
        // The editor's buttons are made as its children before Prefab runs, so Prefab marks the
        // whole tree as an asset.
        editor = Ui<RectTransform>("ButtonLayoutEditor", null).gameObject;
        ButtonPositionSettingCloser closer = editor.AddComponent<ButtonPositionSettingCloser>();
        closer.btns = new[] { "FireButton", "AimButton", "ReloadButton", "GrenadeButton" }
            .Select(n => Ui<RectTransform>(n, editor.transform).gameObject.AddComponent<ButtonPositionSetting>()).ToArray();
        Host.Prefab(editor);
    }

    private static GameObject Body(string name)
    {
        GameObject go = new GameObject(name);
        PlayerController pc = go.AddComponent<PlayerController>();
        GameObject body = new GameObject("Body");
        body.transform.SetParent(go.transform);
        pc.body = body.AddComponent<Renderer>();
        pc.body.material = new Material { name = "BodyMaterial" };
        pc.enemyMat = new Material { name = "EnemyMaterial" };
        return go;
    }

    private static void Build(int level)
    {
        // Every level but 0 is the same arena: a 200 by 200 ground box whose top face lies at y 0
        // (centre -0.5, height 1), plus a camera.
        if (level != 0)
        {
            Box("Ground", null, new Vector3(0, -0.5f, 0), new Vector3(200, 1, 200), 0);
            MainCamera();
            return;
        }
        // All menu objects hang under this root, so destroying the MainMenu's object, as
        // BackToMenu does, removes the whole menu.
        GameObject root = new GameObject("Menu");
        MainMenu menu = root.AddComponent<MainMenu>();
        Transform panel = Ui<RectTransform>("MainMenuPanel", root.transform);
        Transform hud = Ui<RectTransform>("HUD", root.transform);
        // Build runs while the host is loading, so nothing wakes here; the host wakes the new
        // objects after Build returns, and inactive ones such as the HUD and joystick only when
        // they are switched on.
        hud.gameObject.SetActive(false);
        JoyStick joy = Ui<Canvas>("Joystick", root.transform).gameObject.AddComponent<JoyStick>();
        joy.gameObject.SetActive(false);
        // The joystick's still-empty fields get placeholder children of the joystick itself.
        Fill(joy, name => joy.transform);
        menu.mainMenuGo = panel.gameObject;
        menu.hudGo = hud.gameObject;
        menu.joystickGo = joy.gameObject;
        // Fields set by hand before Fill keep their values, because Fill only fills what is still
        // null.
        menu.tutorialObj = Ui<RectTransform>("Tutorial", root.transform).gameObject;
        menu.debugText = Ui<Text>("debugText", root.transform).gameObject;
        menu.alertTf = Ui<RectTransform>("Alert", root.transform);
        menu.alertTxt = Ui<Text>("alertTxt", menu.alertTf);
        menu.playerObj = player;
        menu.bloodFxGo = blood;
        menu.scoreLimitText = new[] { Ui<Text>("scoreLimit", panel), Ui<Text>("scoreLimitInRoom", panel) };
        menu.mapIcon = new[] { Ui<RawImage>("mapIcon", panel), Ui<RawImage>("mapIconLarge", panel) };
        menu.mapIconTextures = Textures(Enumerable.Range(1, MapCount).Select(i => "Map" + i));
        menu.lightMapTextures = Textures(Lightmaps);
        menu.demoMaps = new GameObject[DemoMapCount];
        for (int m = 0; m < DemoMapCount; m++)
        {
            // Blank walls on layer 10 around the spawn, at other distances on each map.
            GameObject map = menu.demoMaps[m] = new GameObject("DemoMap" + m);
            // Map 0 has walls at x ±10 and z ±15; map 1 has them at x ±20 and z ±8.
            float w = 10 + 10 * m, d = 15 - 7 * m;
            Box("WallE", map.transform, new Vector3(w, 2, 0), new Vector3(1, 4, 60), 10);
            Box("WallW", map.transform, new Vector3(-w, 2, 0), new Vector3(1, 4, 60), 10);
            Box("WallN", map.transform, new Vector3(0, 2, d), new Vector3(60, 4, 1), 10);
            Box("WallS", map.transform, new Vector3(0, 2, -d), new Vector3(60, 4, 1), 10);
            map.SetActive(false);
        }
        // The menu's remaining empty fields become children of the main panel.
        Fill(menu, name => panel);

        GameObject settingGo = new GameObject("Setting");
        settingGo.transform.SetParent(root.transform);
        settingGo.AddComponent<Camera>();
        Setting setting = settingGo.AddComponent<Setting>();
        setting.mzlFlsPrefab = flash;
        setting.plot = plot;
        setting.buttonPositionSettingUiGo = editor;
        setting.mainMenuUiGo = panel.gameObject;
        // One blank icon per name in each of Setting's three equipment tables, each icon named
        // after its entry.
        setting.equipmentIcon0 = Textures(Setting.equipmentName0);
        setting.equipmentIcon1 = Textures(Setting.equipmentName1);
        setting.equipmentIcon2 = Textures(Setting.equipmentName2);
        // In-match HUD fields end in P; the fade covers the menu too.
        Fill(setting, name => name == "fadeTexP" ? root.transform : name.EndsWith("P") ? hud : panel);

        Ui<RectTransform>("MarkerManager", root.transform).gameObject.AddComponent<MarkerManager>();

        GameObject cam = MainCamera();
        // The menu's main camera also carries a DemoCamera, whose empty fields become children of
        // the camera.
        Fill(cam.AddComponent<DemoCamera>(), name => cam.transform);
    }

    /// <summary>The camera that the scripts find as Camera.main, in the menu and on each map.</summary>
    private static GameObject MainCamera()
    {
        GameObject cam = new GameObject("Main Camera");
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        return cam;
    }

    /// <summary>
    /// Always gives a new object with a RectTransform, parented with its world position kept; for
    /// any T other than RectTransform, a T is added and returned.
    /// </summary>
    public static T Ui<T>(string name, Transform parent) where T : Component
    {
        GameObject go = new GameObject(name);
        RectTransform rt = go.AddComponent<RectTransform>();
        rt.SetParent(parent);
        return typeof(T) == typeof(RectTransform) ? (T)(Component)rt : go.AddComponent<T>();
    }

    public static BoxCollider Box(string name, Transform parent, Vector3 position, Vector3 size, int layer)
    {
        GameObject go = new GameObject(name);
        go.layer = layer;
        // The position is set after parenting, so it is taken as a world position.
        go.transform.SetParent(parent);
        go.transform.position = position;
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.size = size;
        return box;
    }

    private static Texture2D[] Textures(System.Collections.Generic.IEnumerable<string> names)
    {
        // Blank 1 by 1 textures whose names let Show print which one a RawImage holds.
        return names.Select(n => new Texture2D(1, 1) { name = n }).ToArray();
    }

    /// <summary>Fills each empty object field with a fresh object named after the field.</summary>
    public static void Fill(Component c, Func<string, Transform> parentFor)
    {
        // Only public instance fields are looked at; fields already set, or not of a
        // UnityEngine.Object type, are left alone.
        foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            Type t = f.FieldType;
            if (f.GetValue(c) != null || !typeof(Object).IsAssignableFrom(t)) continue;
            Object value;
            if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
            {
                GameObject go = new GameObject(f.Name);
                Transform parent = parentFor(f.Name);
                // The RectTransform is added before parenting, so a field's object under a UI
                // parent is a UI object too.
                if (parent is RectTransform) go.AddComponent<RectTransform>();
                go.transform.SetParent(parent);
                // A GameObject field gets the object, a Transform field its transform, and a
                // component field the existing component if there is one (e.g. the RectTransform
                // just added), else a newly added one.
                value = t == typeof(GameObject) ? go : t == typeof(Transform) ? go.transform : go.GetComponent(t) ?? go.AddComponent(t);
            }
            else
            {
                // A Texture2D is made with its 1 by 1 constructor; any other type goes through
                // Activator, which needs a public parameterless constructor.
                value = t == typeof(Texture2D) ? new Texture2D(1, 1) : (Object)Activator.CreateInstance(t);
                value.name = f.Name;
            }
            f.SetValue(c, value);
        }
    }
}
