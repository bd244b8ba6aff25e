#pragma warning disable 0649
using UnityEngine;

/// <summary>
/// Changes the line color during various events
/// </summary>
public class ShootLine : MonoBehaviour {
    /// <summary>
    /// Color the line returns to when enabled, disabled or reset
    /// </summary>
    [SerializeField]
    private Color defaultColor;

    /// <summary>
    /// Place to which the line color will change after the ShootAction
    /// </summary>
    [SerializeField]
    private Color actionColor;

    [SerializeField]
    private SpriteRenderer spriteRenderer;

    /// <summary>
    /// With no SpriteRenderer assigned, both colour setters do nothing.
    /// </summary>
    public void SetDefaultColor(){
        if (spriteRenderer != null) {
            spriteRenderer.color = defaultColor;
        }
    }

    public void SetActionColor(){
        if (spriteRenderer != null) {
            spriteRenderer.color = actionColor;
        }
    }

    /// <summary>
    /// Resetting on both enable and disable means a line hidden mid-action always reappears in the
    /// default colour.
    /// </summary>
    private void OnEnable(){
        SetDefaultColor();
    }

    private void OnDisable(){
        SetDefaultColor();
    }
}
