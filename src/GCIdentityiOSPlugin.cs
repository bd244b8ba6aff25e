using UnityEngine;
using System.Runtime.InteropServices;

public class GCIdentityiOSPlugin : MonoBehaviour {
    #if UNITY_IPHONE
    [DllImport ("__Internal")] //"GameCenterUnityPluginStatic"
    private static extern void generateIdentity(string gameObjectName);
    #endif

    public static void GenerateIdentity(string gameObjectName) {
        //Generates a signature given the player of the currently authenticated Game Center user as well as the app's bundle identifier.
        //requires Game Center is running on the device, and the Bundle ID cannot be nil
        #if UNITY_IPHONE
        generateIdentity(gameObjectName);
        #endif
    }
}
