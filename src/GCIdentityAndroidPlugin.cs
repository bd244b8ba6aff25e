using UnityEngine;

/// <summary>
/// Empty Unity component with no behaviour.
/// </summary>
public class GCIdentityAndroidPlugin : MonoBehaviour {
    // Use this for initialization
    void Start () {
	
    }
	
    // Update is called once per frame
    void Update () {
	
    }
}
