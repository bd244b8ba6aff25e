using UnityEngine;

public class IPXObjectEnabler : MonoBehaviour 
{
    public CanvasScaleSelector CanvasScaleSelector; // This script contains information about the canvas if it has iPhoneX Notch on the Right 

    // Use this for initialization
    void Start () {
        // The object is hidden as soon as Start runs.
        gameObject.SetActive(false);
    }   
	
}
