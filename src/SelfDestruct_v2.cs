/*
 * Destroys its GameObject selfdestruct_in seconds after Start runs.
 */
using UnityEngine;

public class SelfDestruct_v2 : MonoBehaviour
{

    public float selfdestruct_in = 4.0f;
    void Start()
    {
        Destroy(gameObject, selfdestruct_in);
    }
}
