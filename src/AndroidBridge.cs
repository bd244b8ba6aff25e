using UnityEngine;

/// <summary>
/// Scene object for calls from the Android side; nothing in the scripts calls into it.
/// </summary>
public class AndroidBridge : MonoBehaviour
{
}
