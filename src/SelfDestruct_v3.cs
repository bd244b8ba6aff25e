/*
 * Same delayed destroy, except a delay of exactly zero keeps the object.
 */
using UnityEngine;

public class SelfDestruct_v3 : MonoBehaviour
{
    public float selfdestruct_in = 4.0f;
    void Start()
    {
    
        if (selfdestruct_in != 0)
        {
            Destroy(gameObject, selfdestruct_in);
        }
    }
    
    

}
