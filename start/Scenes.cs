// Builds each scene's objects in code, as the scene files would set them, and registers it by name.
using UnityEngine;

public static partial class Scenes
{
    public static void RegisterAll()
    {
        Engine.RegisterScene("Preloader", BuildPreloader);
        Engine.RegisterScene("EmptyScene", () => { });
        Engine.RegisterScene("Main", BuildMain);
        Engine.RegisterScene("Board", BuildBoard);
        Engine.RegisterScene("ChallengeAdmin", BuildChallengeAdmin);
        Engine.RegisterScene("ReleaseManager", BuildReleaseManager);
        Engine.RegisterScene("MapGenerator", BuildMapGenerator);
        Engine.RegisterScene("PortraitBuilder", BuildPortraitBuilder);
        Engine.RegisterScene("EffectPreview", BuildEffectPreview);
    }
}
