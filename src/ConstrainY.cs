/*
 * Every frame this forces the object's world height to _y and resets its rotation to identity.
 */
using UnityEngine;

public class ConstrainY : MonoBehaviour 
{
	public float _y;

	void Update() 
    {
        Vector3 pos = transform.position;
        pos.y = _y;
		transform.position = pos;

		transform.rotation = Quaternion.identity;
	}
}
