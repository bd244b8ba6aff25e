/*
 * A MonoBehaviour whose empty Start gives its GameObject no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapContainerScroll : MonoBehaviour
{
	void Start(){
	}
}
