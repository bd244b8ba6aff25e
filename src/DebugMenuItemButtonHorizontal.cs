/*
 * GUIButton pairs a caption with an action, and DebugMenuItemButtonHorizontal draws an array of
 * them side by side in one horizontal group, so several debug actions share a row.
 */
using UnityEngine;
using System;

public class GUIButton
{
    public string name;
    public Action action;

    public GUIButton(string name, Action action)
    {
        this.name = name;
        this.action = action;
    }
}

public class DebugMenuItemButtonHorizontal : BaseDebugMenuItem
{
    private GUIButton[] buttons;

    public DebugMenuItemButtonHorizontal(params GUIButton[] buttons)
    {
        this.buttons = buttons;
    }

    public override void OnGUI()
    {
        GUILayout.BeginHorizontal();

        for (int i = 0; i < buttons.Length; i++)
        {
            if (GUILayout.Button(buttons[i].name))
            {
                // A null action leaves the button drawn but inert.
                if (buttons[i].action != null)
                {
                    buttons[i].action.Invoke();
                }
            }
        }

        GUILayout.EndHorizontal();
    }
}
