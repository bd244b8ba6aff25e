// The Board scene's three minigames: the shooting game (the CPU's net at the far goal line), the goalie game (the
// user's net at the near one) and the passing game (a receiver skating across the neutral zone). Each is a drag surface
// (its own rectangle, with its pivot at the bottom centre as the scripts' viewport sums expect) over a small 3D rink:
// a camera rig, the puck, the nets' goal triggers, the boards that end a shot, and the players, with their colliders
// on the layers the scripts test.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    const int GoalLayer = 9, GoalieLayer = 10, EndShotLayer = 11, ShotStartLayer = 12, ShotTriggerLayer = 13,
        ShotTargetLayer = 14, PassPlayerLayer = 15;

    static LayerMask Mask(int layer) { return new LayerMask { value = 1 << layer }; }

    static void BoardMinigames(Hockey hockey, Transform canvas)
    {
        // The animation events of the match: the shooter's shot clip lets go of the puck part way through.
        AnimationEvents.Register(GoalieGamePlayer.SHOOT_TRIGGER, 0.3f, "LaunchPuck");
        // An objective's count is written when its ObjectiveAdd clip has played.
        AnimationEvents.Register("ObjectiveAdd", 0.3f, "SetValue");
        hockey._shootingGame = ShootingGameParts(canvas);
        hockey._goalieGame = GoalieGameParts(canvas);
        hockey._passingGame = PassingGameParts(canvas);
    }

    /// <summary>The minigame's object: a full-screen drag surface, and its rink, shown while it plays.</summary>
    static T Minigame<T>(string name, Transform canvas) where T : Minigame
    {
        var game = Build.Add<T>(name, canvas, false);
        var rect = (RectTransform)game.transform;
        rect.pivot = new Vector2(0.5f, 0f);
        rect.sizeDelta = new Vector2(1000f, 1000f);
        game._gameplayObj = Build.Obj(name + "Rink", game.transform, false);
        return game;
    }

    /// <summary>A camera rig: the parent the scripts move and turn, the camera above it looking down the ice.</summary>
    static Transform Rig(Minigame game, Vector3 camera, float pitch)
    {
        var rig = Build.Obj("CamParent", game._gameplayObj.transform).transform;
        game._cam = Build.Add<Camera>("Camera", rig);
        game._cam.transform.localPosition = camera;
        game._cam.transform.localEulerAngles = new Vector3(pitch, 0f, 0f);
        return rig;
    }

    static GameObject Box(string name, Transform parent, Vector3 pos, Vector3 size, int layer, bool trigger)
    {
        var box = Build.Obj(name, parent);
        box.transform.localPosition = pos;
        box.transform.localScale = size;
        box.layer = layer;
        box.AddComponent<BoxCollider>().isTrigger = trigger;
        return box;
    }

    /// <summary>Where a drag picks up the puck and where it lets it go, in front of the camera rig.</summary>
    static void ShotZones(Transform rig, out Transform shotPos)
    {
        shotPos = Build.Obj("ShotPos", rig).transform;
        shotPos.localPosition = new Vector3(0f, 0f, 1.34f);
        Box("ShotStart", rig, new Vector3(0f, 0.1f, 1.34f), new Vector3(2f, 0.4f, 1.2f), ShotStartLayer, true);
        Box("ShotTrigger", rig, new Vector3(0f, 0.05f, 6f), new Vector3(8f, 0.1f, 1.5f), ShotTriggerLayer, true);
    }

    /// <summary>A net: its middle, the goal trigger behind the line, and the boards behind it that end a shot.</summary>
    static Transform Net(Transform rink, float z, float back)
    {
        var middle = Build.Obj("NetCenter", rink).transform;
        middle.localPosition = new Vector3(0f, 0f, z);
        Box("Goal", rink, new Vector3(0f, 0.6f, z + back * 0.6f), new Vector3(1.8f, 1.2f, 1f), GoalLayer, true);
        Box("Boards", rink, new Vector3(0f, 1.5f, z + back * 2.5f), new Vector3(60f, 3f, 1f), EndShotLayer, false);
        return middle;
    }

    static ShootingPuck Puck(Minigame game)
    {
        var puck = Build.Add<ShootingPuck>("Puck", game._gameplayObj.transform, false);
        puck.gameObject.AddComponent<Rigidbody>();
        Box("PuckCollider", puck.transform, Vector3.zero, new Vector3(0.2f, 0.1f, 0.2f), 0, false);
        puck.shadowRenderer = Build.Add<MeshRenderer>("Shadow", puck.transform);
        puck.puckTransform = puck.transform;
        puck._boardsSfx = new List<AudioClip>();
        puck._postSfx = new List<AudioClip>();
        puck._goalLayer = Mask(GoalLayer);
        puck._goalieLayer = Mask(GoalieLayer);
        puck._endShotLayers = Mask(EndShotLayer);
        puck._passPlayerLayer = Mask(PassPlayerLayer);
        puck.gameObject.SetActive(true);
        game._puck = puck;
        return puck;
    }

    static Goalie GoalieAt(Minigame game, Transform net, bool human)
    {
        var goalie = Build.Add<Goalie>("Goalie", game._gameplayObj.transform, false);
        goalie.gameObject.AddComponent<Rigidbody>().useGravity = false;
        Box("Body", goalie.transform, new Vector3(0f, 0.6f, 0f), new Vector3(0.9f, 1.2f, 0.5f), GoalieLayer, false);
        Model("Model", goalie.transform);
        goalie._isHuman = human;
        goalie._netMiddle = net;
        goalie._puck = game._puck;
        goalie.gameObject.SetActive(true);
        game._goalie = goalie;
        return goalie;
    }

    /// <summary>A skater of a minigame: its model and the collider the puck meets.</summary>
    static T Skater<T>(string name, Transform parent, bool trigger) where T : PassingGamePlayer
    {
        var player = Build.Add<T>(name, parent, false);
        player.transform.localScale = new Vector3(1.2f, 2f, 1.2f);
        player.gameObject.layer = PassPlayerLayer;
        player.gameObject.AddComponent<BoxCollider>().isTrigger = trigger;
        player._animator = Model("Model", player.transform).GetComponent<Animator>();
        for (int i = 0; i < 2; i++) player._puckPositions.Add(Build.Obj("PuckPosition", player.transform).transform);
        return player;
    }

    static ShootingGame ShootingGameParts(Transform canvas)
    {
        var game = Minigame<ShootingGame>("ShootingGame", canvas);
        var rink = game._gameplayObj.transform;
        game._camParent = Rig(game, new Vector3(0f, 1.6f, 0f), 20f);
        ShotZones(game._camParent, out game._shotPos);
        game._netCenter = Net(rink, Hockey.GOAL_LINE, 1f);
        Box("ShotTarget", rink, new Vector3(0f, 1.5f, Hockey.GOAL_LINE), new Vector3(60f, 3f, 0.2f), ShotTargetLayer, true);
        game._shotStartLayer = Mask(ShotStartLayer);
        game._shotTriggerLayer = Mask(ShotTriggerLayer);
        game._shotTargetLayer = Mask(ShotTargetLayer);
        Puck(game);
        GoalieAt(game, game._netCenter, false);
        game._teammate = Skater<ShootingGamePlayer>("Teammate", rink, true);
        for (int i = 0; i < 2; i++) game._defenders.Add(Skater<ShootingGamePlayer>("Defender", rink, false));
        game._defenderZs.AddRange(new[] { 3f, 5f });
        game._timerText = Build.Label("Timer", game.transform);
        Build.Set(game, "shootLine", Build.Add<ShootLine>("ShootLine", game.transform));
        return game;
    }

    static GoalieGame GoalieGameParts(Transform canvas)
    {
        var game = Minigame<GoalieGame>("GoalieGame", canvas);
        var rink = game._gameplayObj.transform;
        game._netCenter = Net(rink, -Hockey.GOAL_LINE, -1f);
        game._camParent = Rig(game, new Vector3(0f, 2.2f, -2.5f), 20f);
        game._camParent.localPosition = game._netCenter.localPosition;
        game._shotPos = Build.Obj("ShotPos", rink).transform;
        Puck(game);
        GoalieAt(game, game._netCenter, true);
        var shooter = Build.Add<GoalieGamePlayer>("Shooter", rink);
        var model = Model("Model", shooter.transform);
        model.AddComponent<PlayerAnimEventHandler>()._goalieGamePlayer = shooter;
        shooter._animator = model.GetComponent<Animator>();
        shooter._goalieGame = game;
        for (int i = 0; i < 2; i++) shooter._puckPositions.Add(Build.Obj("PuckPosition", shooter.transform).transform);
        game._shooter = shooter;
        game._cpuTeammate = Skater<ShootingGamePlayer>("CpuTeammate", rink, true);
        return game;
    }

    static PassingGame PassingGameParts(Transform canvas)
    {
        var game = Minigame<PassingGame>("PassingGame", canvas);
        var rink = game._gameplayObj.transform;
        game._camParent = Rig(game, new Vector3(0f, 1.6f, 0f), 20f);
        ShotZones(game._camParent, out game._shotPos);
        var start = Build.Obj("PassStart", rink).transform;
        var path = Build.Add<iTweenPath>("ReceiverPath", rink);
        path.nodes.AddRange(new[] { new Vector3(-6f, 0f, 10f), new Vector3(0f, 0f, 10f), new Vector3(6f, 0f, 10f) });
        game._passOptions.Add(new PassingGameSettings { camParentTransform = start, path = path });
        game._passTarget = Build.Obj("PassTarget", rink).transform;
        game._passTarget.localPosition = new Vector3(0f, 0f, 10f);
        Box("PassLine", rink, new Vector3(0f, 1.5f, 10f), new Vector3(60f, 3f, 0.2f), ShotTargetLayer, true);
        Box("Boards", rink, new Vector3(0f, 1.5f, 20f), new Vector3(60f, 3f, 1f), EndShotLayer, false);
        game._shotStartLayer = Mask(ShotStartLayer);
        game._shotTriggerLayer = Mask(ShotTriggerLayer);
        game._shotTargetLayer = Mask(ShotTargetLayer);
        Puck(game);
        game._passTargetPlayer = Skater<PassingGamePlayer>("Receiver", rink, false);
        game._passTargetPlayer._isDefender = false;
        game._passTargetPlayer.gameObject.SetActive(true);
        for (int i = 0; i < 2; i++) game._defenders.Add(Skater<PassingGamePlayer>("Defender", rink, false));
        Build.Set(game, "shootLine", Build.Add<ShootLine>("ShootLine", game.transform));
        return game;
    }
}
