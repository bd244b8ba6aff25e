/*
 * Draws several labels in one row. SetNames replaces the whole array, and the constructor logs how
 * many names it was given.
 */
using UnityEngine;

public class DebugMenuItemLabelHorizontal : BaseDebugMenuItem
{
    private string[] names;

    public DebugMenuItemLabelHorizontal(params string[] names)
    {
        this.names = names;
        Debug.Log(this.names.Length);
    }

    public override void OnGUI()
    {
        GUILayout.BeginHorizontal();

        for (int i = 0; i < names.Length; i++)
        {
            GUILayout.Label(names[i]);
        }

        GUILayout.EndHorizontal();
    }

    public void SetNames(params string[] names)
    {
        this.names = names;
    }
}
