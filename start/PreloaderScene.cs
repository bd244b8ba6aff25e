// The Preloader scene: the Game hub with every manager it holds and the delayed-action host, the splash screen and the load bar.
using GameSparks.Core;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>Raises the server's availability once the scene's scripts have started and subscribed.</summary>
    class ServerStarter : MonoBehaviour
    {
        void Start() { GS.Initialise(); }
    }

    static void BuildPreloader()
    {
        var game = Build.Add<Game>("Game");
        Build.Set(game, "_gameCenterManager", Build.Obj("GameCenterManager", game.transform));
        Build.Obj("LocalizationUtil", game.transform).AddComponent<LocalizationUtil>();
        Build.Obj("DelayActionUtil", game.transform).AddComponent<DelayActionUtil>();
        Build.Managers(game);
        LockerKinds(game._chestManager);
        SocialServices(game);
        game._gcManager.gameObject.AddComponent<GCIdentityDelegate>();
        game._feAudioManager.gameObject.AddComponent<AudioSource>();
        Palette(game._colorSettings);
        game._loader._loadBar = Build.Add<Slider>("LoadBar", game._loader.transform);
        game._loader.gameObject.SetActive(false);

        var canvas = Build.Add<Canvas>("Canvas");
        var preloader = canvas.gameObject.AddComponent<Preloader>();
        preloader._loadBar = Build.Add<Slider>("LoadBar", canvas.transform);
        var splash = Build.Obj("Splash", canvas.transform, false);
        Build.Label("Title", splash.transform, "Loading");
        preloader.SplashScreenBackgrounds = new[] { new Preloader.SplashScreen { Screen = splash, WaitTimeSeconds = 1f } };
        Build.Add<ServerStarter>("Server");
        Build.Wire(game.gameObject);
    }
}
