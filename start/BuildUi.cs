// Helpers that lay out a screen's plain parts in code: the texts, images, buttons and child objects a script's
// serialized fields point at, and blank stand-ins for the art a scene file would reference.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class BuildUi
{
    /// <summary>Gives each serialized field of the component that is still empty what the scene would hold there:
    /// a child object named after the field with a component of the field's type (engine types only; the game's
    /// own scripts are built on purpose), a child object for a GameObject or Transform field, a blank asset for
    /// art. Prefab fields, lists and the named fields are left as they are.</summary>
    public static T Fill<T>(T c, params string[] skip) where T : Component
    {
        for (var t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                bool serialized = (f.IsPublic && !f.IsNotSerialized) || f.IsDefined(typeof(SerializeField), false);
                if (!serialized || Array.IndexOf(skip, f.Name) >= 0 || f.Name.EndsWith("Prefab")) continue;
                if (!typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType) || f.GetValue(c) as UnityEngine.Object) continue;
                var value = Part(f.FieldType, Name(f.Name), c.transform);
                if (value != null) f.SetValue(c, value);
            }
        }
        return c;
    }

    static UnityEngine.Object Part(Type type, string name, Transform parent)
    {
        if (type == typeof(GameObject)) return Build.Obj(name, parent);
        if (type == typeof(Transform)) return Build.Obj(name, parent).transform;
        if (type == typeof(RectTransform)) return (RectTransform)Build.Obj(name, parent).transform;
        if (typeof(Component).IsAssignableFrom(type))
        {
            if (type.IsAbstract || type.Assembly != typeof(GameObject).Assembly) return null;
            var part = Build.Obj(name, parent).AddComponent(type);
            if (part is Button b) b.targetGraphic = b.gameObject.AddComponent<Image>();
            return part;
        }
        return Asset(type, name);
    }

    /// <summary>A blank asset of the given kind, standing in for art that is not shipped.</summary>
    public static UnityEngine.Object Asset(Type type, string name)
    {
        return Resources.Load(name, type);
    }

    /// <summary>"_userName" and "userName" both become "UserName", the object's name in the hierarchy.</summary>
    static string Name(string field)
    {
        var n = field.TrimStart('_');
        return n.Length == 0 ? field : char.ToUpperInvariant(n[0]) + n.Substring(1);
    }

    /// <summary>Adds the script to a new child object and fills its plain parts.</summary>
    public static T Add<T>(string name, Transform parent, bool active = true, params string[] skip) where T : Component
    {
        return Fill(Build.Add<T>(name, parent, active), skip);
    }
}
