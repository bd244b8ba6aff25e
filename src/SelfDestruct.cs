using UnityEngine;

public class SelfDestruct : MonoBehaviour
{
    public float selfdestruct_in = 4.0f;
    // Start is called before the first frame update
    void Start()
    {
        // The delay is in seconds from Start; zero destroys the object this frame.
        Destroy(gameObject, selfdestruct_in);
        
    }
}
