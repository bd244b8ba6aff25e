/*
 * Inserts a fixed layout gap, sized at construction, for example between groups of rows.
 */
using UnityEngine;

public class DebugMenuItemSpace : BaseDebugMenuItem
{
    private int size;

    public DebugMenuItemSpace(int size)
    {
        this.size = size;
    }

    public override void OnGUI()
    {
        GUILayout.Space(this.size);
    }
}
