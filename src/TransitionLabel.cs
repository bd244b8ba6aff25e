#pragma warning disable 0649
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Transition label.
/// </summary>
public class TransitionLabel : MonoBehaviour {

}
