/*
 * Relays a native identity result to OnGCIdentityComplete subscribers. Success passes the identity
 * with a null error; failure passes a null identity with the error.
 */
using UnityEngine;

public class GCIdentityDelegate : MonoBehaviour {
    public delegate void GCIdentityDidComplete(GCIdentityDelegate gc, string identity, string errorMsg);
    public event GCIdentityDidComplete OnGCIdentityComplete;

    //success
    public void _GCIdentitySuccessCallback(string identity) {
        if (OnGCIdentityComplete != null) {
            OnGCIdentityComplete(this, identity, null);
        }
    }

    //fail
    public void _GCIdentityErrorCallback(string error) {

        if (OnGCIdentityComplete != null) {
            OnGCIdentityComplete(this, null, error);
        }
    }

}
