using UnityEngine;

/// <summary>
/// Marks a canvas for the notch-aware layout; only referenced, never called.
/// </summary>
public class CanvasScaleSelector : MonoBehaviour
{
}
