using UnityEngine;

//This script will disable the child board camera if it does not need to be rendered
//After the movable object moves, the board camera would be enabled
public class CameraRenderTextureUtil : MonoBehaviour
{
    /// <summary>
    /// Seconds the movable object must stay still on z before the board camera is switched off.
    /// </summary>
    private const int SKIP_DISABLE_DELAY = 2;

    [SerializeField]
    private Transform movableTransform;

    [SerializeField]
    private GameObject boardCameraObj;

    private float renderTime;
    /// <summary>
    /// Starting at -1 makes the first Update turn the camera on, unless the object starts at
    /// exactly z = -1. In that case it stays off until the object moves.
    /// </summary>
    private float previousZ = -1f;

    private void Awake()
    {
        boardCameraObj.SetActive(false);
    }

    void Update ()
    {
        // Counts the seconds since the last z change. It is reset to 0 whenever z changes.
        renderTime += Time.deltaTime;

        if (movableTransform.transform.position.z != previousZ)
        {
            if (!boardCameraObj.activeInHierarchy)
            {
                boardCameraObj.SetActive(true);
            }
            renderTime = 0;
            previousZ = movableTransform.transform.position.z;
        }
    }

    private void FixedUpdate()
    {
        // Only z is compared, so movement along x or y never turns the camera back on.
        if (movableTransform.transform.position.z == previousZ &&
            renderTime > SKIP_DISABLE_DELAY &&
            boardCameraObj.activeInHierarchy)
        {
            boardCameraObj.SetActive(false);
        }
    }
}
