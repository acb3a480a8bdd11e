using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The engine's and the game's state is static: each test starts from the values they had when
/// the assemblies loaded.
/// </summary>
public abstract class GameTest
{
    private static readonly Dictionary<FieldInfo, object> snapshot = Statics().ToDictionary(f => f, f => Fresh(f.GetValue(null)));

    protected GameTest()
    {
        foreach (KeyValuePair<FieldInfo, object> s in snapshot) s.Key.SetValue(null, Fresh(s.Value));
    }

    private static IEnumerable<FieldInfo> Statics()
    {
        return new[] { typeof(Setting), typeof(GameObject), typeof(PhotonNetwork), typeof(Scene) }.Select(t => t.Assembly)
            .SelectMany(a => a.GetTypes()).Where(t => !t.IsGenericTypeDefinition)
            .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            .Where(f => !f.IsLiteral && !f.IsInitOnly);
    }

    private static object Fresh(object value)
    {
        if (value is Array a) return a.Clone();
        if (value is ICollection && value.GetType().IsGenericType) return Activator.CreateInstance(value.GetType(), value);
        return value;
    }

    /// <summary>Loads the menu scene as the example does, then runs its first two seconds.</summary>
    protected static void Boot(float seconds = 2)
    {
        Scene.Boot();
        Host.Run(seconds);
    }

    /// <summary>Actions as the example takes them, each followed by one frame.</summary>
    protected static void Act(params string[] actions)
    {
        foreach (string action in actions)
        {
            Program.Act(action);
            Host.Frame(1 / 60f);
        }
    }

    protected static T Find<T>() where T : Component
    {
        return Host.objects.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<T>()).First(c => c);
    }

    protected static string Text(string name)
    {
        return Program.Shown(name).GetComponent<Text>().text;
    }

    protected static void NoExceptions()
    {
        Assert.DoesNotContain(Debug.log, l => l.StartsWith("Exception"));
    }
}
