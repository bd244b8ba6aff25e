/*
 * Spins the UI element about its z axis at 200 degrees per second, scaled by Time.deltaTime for
 * frame-rate independence.
 */
using UnityEngine;

public class LoadingCircle : MonoBehaviour {

    private RectTransform _rectComponent;
    private float _rotateSpeed = 200f;

    void Start() 
    {
        _rectComponent = GetComponent<RectTransform>(); 
    }

    // Update is called once per frame
    void Update() 
    {
        _rectComponent.Rotate(0f,0f,_rotateSpeed * Time.deltaTime); 
    }
}
