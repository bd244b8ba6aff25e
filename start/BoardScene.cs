// The board part of the Board scene: the match-3 board with its gem pool, effect pool, flying icons and blocker
// pop-up, the sound manager, and the gem and flying-icon prefabs they instantiate. The metagame (Hockey) is built by
// the Board scene (BoardMatch.cs); the board part alone plays without one.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    public static Match3Board BuildBoardPart(Transform parent = null)
    {
        GameObject gemPrefab, flyPrefab;
        using (Engine.Prefabs())
        {
            // A gem: its icon is the Image on the gem itself, with the ice overlay and countdown text as children.
            var gem = Build.Obj("Gem");
            var icon = gem.AddComponent<Image>();
            var gemScript = BuildUi.Fill(gem.AddComponent<Match3Gem>(), "_icon");
            gemScript._icon = icon;
            gemPrefab = gem;

            var fly = BuildUi.Add<FlyToPos>("FlyToPos", null);
            Build.Set(fly, "particleColorChanger", fly.gameObject.AddComponent<ParticleColorChanger>());
            flyPrefab = fly.gameObject;
        }

        var canvas = parent != null ? parent : Build.Add<Canvas>("Board").transform;
        var board = Build.Add<Match3Board>("Match3Board", canvas);
        var pool = board.gameObject.AddComponent<Match3GemPooler>();
        pool._gemPrefab = gemPrefab;
        var vfx = Build.Add<VFXObjectPooler>("VFX", canvas);
        board._vfxParent = vfx.transform;

        var flyaways = Build.Add<FlyawayManager>("Flyaways", canvas);
        flyaways._flyToPosPrefab = flyPrefab;
        board._flyaways = flyaways;

        // The pop-up's parts are children named after its fields; its big art (blank) and the name keys of the CPU's
        // attacks in its BlockerAttackType order: sniper, injury, double, ice and the five colours of bomb.
        board._blockerPopUp = BuildUi.Add<BlockerPopUp>("BlockerPopUp", canvas);
        var keys = new List<string> { "CPU_SNIPER_ATTACK", "CPU_INJURY_ATTACK", "CPU_DOUBLE_ATTACK_ADDED", "CPU_FREEZE_ATTACK" };
        while (keys.Count < 9) keys.Add("CPU_BOMB_ATTACK");
        Build.Set(board._blockerPopUp, "localizationKeys", keys);
        Build.Set(board._blockerPopUp, "blockerBigSprites", keys.Select(k => (Sprite)BuildUi.Asset(typeof(Sprite), k)).ToList());
        board._blockerPopUp.blockerName.font = (TMPro.TMP_FontAsset)BuildUi.Asset(typeof(TMPro.TMP_FontAsset), "BlockerFont");
        board._boardDimmer = Build.Obj("BoardDimmer", canvas, false);
        board._gemSprites = new Sprite[System.Enum.GetValues(typeof(eGemType)).Length];

        // The sounds of the swaps and drops: a pool per SFX, in SFX order, each with its (blank) clip.
        var sound = Build.Add<SoundManager>("SoundManager", canvas);
        foreach (SFX sfx in System.Enum.GetValues(typeof(SFX)))
        {
            var soundPool = new SoundPool();
            soundPool._sounds.Add((AudioClip)BuildUi.Asset(typeof(AudioClip), sfx.ToString()));
            sound.sfxList.Add(soundPool);
        }
        sound._ditties.Add((AudioClip)BuildUi.Asset(typeof(AudioClip), "Ditty"));
        Build.Wire(board.gameObject);
        return board;
    }
}
