/*
 * Draws Name as a plain layout label; SetName changes the text.
 */
using UnityEngine;

public class DebugMenuItemLabel : BaseDebugMenuItem
{
    public DebugMenuItemLabel(string name)
    {
        this.SetName(name);
    }

    public override void OnGUI()
    {
        GUILayout.Label(this.Name);
    }
}
