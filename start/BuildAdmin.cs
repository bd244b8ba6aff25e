// Small helpers for the admin tool's scene: input fields, panel texts and buttons wired to a script's method.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class BuildAdmin
{
    public static InputField Field(string name, Transform parent, string text = "")
    {
        var f = Build.Add<InputField>(name, parent);
        f.text = text;
        return f;
    }

    /// <summary>A button labelled with its name unless told otherwise.</summary>
    public static Button Button(string name, Transform parent, UnityAction onClick, string label = null)
    {
        return Build.Button(name, parent, label ?? name, onClick);
    }

    /// <summary>A panel under the canvas holding one script, hidden until the script shows it.</summary>
    public static T Panel<T>(string name, Transform parent) where T : Component
    {
        return Build.Add<T>(name, parent, false);
    }
}
