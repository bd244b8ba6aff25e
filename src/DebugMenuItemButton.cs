/*
 * Draws one layout button labelled with Name and, on the pass where it is pressed, invokes the
 * stored action if one was given.
 */
using UnityEngine;

public class DebugMenuItemButton : BaseDebugMenuItem
{
    private System.Action onClick;

    public DebugMenuItemButton(string name, System.Action onClick)
    {
        this.onClick = onClick;
        this.SetName(name);
    }

    public override void OnGUI()
    {
        if (GUILayout.Button(this.Name))
        {
            if (this.onClick != null)
            {
                this.onClick();
            }
        }
    }
}
