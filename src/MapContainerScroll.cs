using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Holds no behaviour; Start is empty.
/// </summary>
public class MapContainerScroll : MonoBehaviour
{
	void Start(){
	}
}
