/*
 * A text field whose edits are stored back into Name on each pass, where GetText reads them.
 */
using UnityEngine;

public class DebugMenuItemTextField : BaseDebugMenuItem
{
	public DebugMenuItemTextField(string name)
	{
		this.SetName(name);
	}
	
	public override void OnGUI()
	{
		this.Name = GUILayout.TextField(this.Name);
	}

	public string GetText()
	{
		return this.Name;
	}
}
