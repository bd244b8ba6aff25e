// The ReleaseManager scene: the release tool's one object, whose OnGUI draws the whole tool. Its bucket is the
// S3 stand-in's folder (S3_BUCKET_ROOT); the config folders it packs are under the streaming assets.
using UnityEngine;

public static partial class Scenes
{
    static void BuildReleaseManager()
    {
        Build.Add<ReleaseManager>("ReleaseManager");
    }
}
