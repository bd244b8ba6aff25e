/*
 * Runs the release tool, the dev tool scenes and the game's config package update through
 * GameRun's typed commands. Start copies the shipped config into the run's own folder, clones the
 * shipped config folder into 10001 with its setup pointing at 10001 and one English string
 * changed, points UNITY_STREAMING_ASSETS_PATH at the copy and only then loads the scene. Gui finds
 * an IMGUI entry's name in the text that show prints, and Schedule strips join keys from an
 * exported schedule so two exports can be compared. Application.version, a shared static, is
 * changed by one test and restored afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The release tool, the game's config package update and the dev tools, each driven through its scene.</summary>
public class ReleaseTests
{
    /// <summary>
    /// The changed ABILITY_ATTACK value in folder 10001, read back after the update to prove the
    /// new config was loaded.
    /// </summary>
    const string NewString = "Attack now!";

    /// <summary>A scene on its own copy of the streaming assets (the tools write beside them), with a config
    /// folder 10001: the shipped one with its own setup file and one localisation string changed.</summary>
    static GameRun Start(string scene)
    {
        // No scene is loaded yet, so nothing reads the assets before the copy exists.
        var play = new GameRun();
        var assets = Path.Combine(play.Dir, "Assets", "StreamingAssets");
        Copy(Path.Combine(GameRun.Root, "Assets", "StreamingAssets", "config"), Path.Combine(assets, "config"));
        var shipped = ConfigController.ReadSetupInfo(Path.Combine(assets, "config", "asetup.json"));
        var next = Path.Combine(assets, "config", "10001");
        // The shipped setup's cfg names the shipped config's folder, which becomes the content of
        // 10001.
        Copy(Path.Combine(assets, "config", shipped.cfg.ToString()), next);
        var setup = shipped.Clone();
        setup.cfg = 10001;
        ConfigController.WriteSetupInfo(setup, Path.Combine(next, "asetup.json"));
        var english = JsonNode.Parse(File.ReadAllText(Path.Combine(next, "English.json")));
        // First throws if no item has the key, so a renamed key fails here rather than later.
        english["items"].AsArray().First(i => (string)i["key"] == "ABILITY_ATTACK")["value"] = NewString;
        File.WriteAllText(Path.Combine(next, "English.json"), english.ToJsonString());
        // Set after the GameRun constructor, which pointed this at the repository's assets, and
        // before Restart, so the scene reads the copy.
        Environment.SetEnvironmentVariable("UNITY_STREAMING_ASSETS_PATH", assets);
        play.Restart(scene);
        return play;
    }

    static void Copy(string from, string to)
    {
        // Keeps each file's relative path and overwrites, so from/a/b.json becomes to/a/b.json.
        foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(to, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target, true);
        }
    }

    /// <summary>The IMGUI entry of that kind after the line holding the text, as `show` lists them.</summary>
    static string Gui(GameRun play, string after, string kind)
    {
        // Lines up to and including the first one holding after are dropped; if the next line with
        // kind is gui#4 [field] "", the result is gui#4. First throws when no such line exists.
        var lines = play.Show().Split('\n').SkipWhile(l => !l.Contains(after)).Skip(1);
        return lines.First(l => l.Contains(kind)).Split(' ')[0];
    }

    [Fact]
    public void TheReleaseToolPacksAndUploadsAConfigAndKeepsFireBehindTheCode()
    {
        using (var play = Start("ReleaseManager"))
        {
            play.Do("tap " + Gui(play, "Release Mgmt Tool", "\"Make Configure Changes\""));
            play.Do("type " + Gui(play, "Add New Config", "[field]") + " 10001");
            play.Do("tap " + Gui(play, "Add New Config", "\"Upload\""));
            var shown = play.Show();
            Assert.Contains("B config/10001.cpkg\"", shown);
            Assert.Contains("Uploaded cfg package to config/10001.cpkg", shown);
            // The bucket folder is the S3_BUCKET_ROOT set up by GameRun for this run.
            Assert.True(File.Exists(Path.Combine(play.Dir, "bucket", "config", "10001.cpkg")));

            // The Android row names the uploaded package; its Update toggle shows, but Fire needs the code.
            play.Do("type " + Gui(play, "(asetup.json)", "[field]") + " 10001");
            play.Do("tap " + Gui(play, "(asetup.json)", "\"Update\""));
            play.Do("type " + Gui(play, "Enter code", "[password]") + " not-it");
            // The wrong code leaves the Update toggle on while Fire stays hidden.
            Assert.Contains("[toggle on] \"Update\"", play.Show());
            Assert.DoesNotContain("\"Fire\"", play.Show());
        }
    }

    [Fact]
    public void TheGameTakesANewerConfigPackageFromTheBucketWithinHalfAnHourAndReadsItOnTheNextStart()
    {
        using (var play = Start("Preloader"))
        {
            play.Do("wait 1");
            // Before the bucket holds a package, no update is reported.
            Assert.False(Game.configController.AnyNewAssetsUpdate());

            var assets = Environment.GetEnvironmentVariable("UNITY_STREAMING_ASSETS_PATH");
            var bucket = Path.Combine(play.Dir, "bucket", "config");
            Directory.CreateDirectory(bucket);
            GZipStreamUtil.CompressDirectory(Path.Combine(assets, "config", "10001"), Path.Combine(bucket, "10001.cpkg"), null);
            // The bucket's setup names 10001, newer than the config the game is running.
            File.Copy(Path.Combine(assets, "config", "10001", "asetup.json"), Path.Combine(bucket, "asetup.json"));
            PlayerPrefs.SetInt("FTMS_2", 1);
            // 1900 seconds is just over half an hour; the running config stays at 10000 and only
            // the popup announces new content.
            play.Do("wait 1900");
            Assert.Equal(10000, Game.configController.CurrentVersion);
            Assert.Contains("New content", play.Show());

            // The home screen's popup reloads the game, which reads the new config.
            play.Do("tap PopupWindow(Clone)/Confirm", "wait 15");
            Assert.Equal(10001, Game.configController.CurrentVersion);
            Assert.Equal(NewString, LocalizationUtil.GetString("ABILITY_ATTACK"));
        }
    }

    [Fact]
    public void APackageUnpacksToTheSameFiles()
    {
        using (var play = new GameRun())
        {
            var source = Path.Combine(GameRun.Root, "Assets", "StreamingAssets", "config");
            var package = Path.Combine(play.Dir, "config.cpkg");
            // Dir stays only a path until something is written there, so it is made before the
            // package is.
            Directory.CreateDirectory(play.Dir);
            GZipStreamUtil.CompressDirectory(source, package, null);
            GZipStreamUtil.DecompressToDirectory(package, Path.Combine(play.Dir, "out"), null);
            var files = Directory.GetFiles(source, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(source, f)).OrderBy(f => f).ToList();
            var unpacked = Directory.GetFiles(Path.Combine(play.Dir, "out"), "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(Path.Combine(play.Dir, "out"), f)).OrderBy(f => f);
            // Both lists are sorted the same way, so equal lists mean the same relative paths; the
            // next line then compares every file byte for byte.
            Assert.Equal(files, unpacked);
            Assert.All(files, f => Assert.Equal(File.ReadAllBytes(Path.Combine(source, f)), File.ReadAllBytes(Path.Combine(play.Dir, "out", f))));
        }
    }

    /// <summary>
    /// Compared as text, "1.0.9" would come after "1.0.10"; group by group, 9 &lt; 10, so the app
    /// is below the minimum. "2.0.0" against "1.999.999" is decided by the first group, 2 &gt; 1.
    /// </summary>
    [Theory]
    [InlineData("1.0.9", "1.0.10", true)]
    [InlineData("2.0.0", "1.999.999", false)]
    public void AppVersionsCompareGroupByGroup(string app, string minimum, bool expired)
    {
        // Saved and restored in finally, since the version is shared by every test that follows.
        var version = Application.version;
        try
        {
            Application.version = app;
            using (var play = Start(null))
            {
                var setupFile = Path.Combine(Environment.GetEnvironmentVariable("UNITY_STREAMING_ASSETS_PATH"), "config", "asetup.json");
                var setup = ConfigController.ReadSetupInfo(setupFile);
                setup.msw = minimum;
                setup.csw = minimum;
                // The setup at the config root is rewritten before the restart so the Preloader
                // reads the new minimums.
                ConfigController.WriteSetupInfo(setup, setupFile);
                play.Restart("Preloader");
                Assert.Equal(expired, Game.configController.CurAppHasExpired());
                Assert.Equal(expired, Game.configController.AnyNewAppUpdate());
            }
        }
        finally { Application.version = version; }
    }

    [Fact]
    public void TheMapToolExportsTheTablesAndImportsThemBackToTheSameSchedule()
    {
        using (var play = Start("MapGenerator"))
        {
            play.Do("tap LoadMap", "tap ExportTables", "tap ExportMap");
            var exported = Path.Combine(play.Dir, "persistent", "MapSchedule.json");
            var first = Schedule(exported);
            // The table export writes seven files into the persistent folder.
            Assert.Equal(7, Directory.GetFiles(Path.Combine(play.Dir, "persistent", "MapScheduleTables")).Length);

            // The same persistent folder is kept, so the import reads the tables just written.
            play.Restart("MapGenerator");
            play.Do("tap ImportTables", "tap ExportMap");
            Assert.Equal(first, Schedule(exported));
            Assert.Contains("\"_games\"", first);
        }
    }

    /// <summary>The schedule less the tables' join keys (fields starting "__").</summary>
    static string Schedule(string file)
    {
        void Strip(JsonNode node)
        {
            // Keys are copied to a list before removal because the object can't change while it is
            // being enumerated; what remains is then stripped recursively.
            if (node is JsonObject o) { foreach (var k in o.Select(p => p.Key).Where(k => k.StartsWith("__")).ToList()) o.Remove(k); foreach (var p in o) Strip(p.Value); }
            else if (node is JsonArray a) foreach (var n in a) Strip(n);
        }
        var root = JsonNode.Parse(File.ReadAllText(file));
        Strip(root);
        return root.ToJsonString();
    }

    [Fact]
    public void ThePortraitBuilderBrowsesEditsAndWritesPortraits()
    {
        using (var play = Start("PortraitBuilder"))
        {
            // The first player's edit, made after the panel opened, is still there when it is shown again.
            play.Do("tap Customize", "tap CustomizePanel/Skin/Next", "tap Save", "tap Canvas/Next", "tap Canvas/Prev");
            // The skin value saved for the first player is shown again after moving to the next
            // player and back.
            Assert.Contains("Canvas/CustomizePanel/Skin/Value: \"2\"", play.Show());
            play.Do("tap Canvas/Next", "tap CustomizePanel/Skin/Next", "tap Save", "tap BuildCurrent", "key X", "key Z");
            var shown = play.Show();
            Assert.Contains("Canvas/PlayerName: \"1. ", shown);
            Assert.Contains("Canvas/CustomizePanel/Skin/Value: \"3\"", shown);
            // The build writes the portrait into the run's own folder, not the repository.
            Assert.True(File.Exists(Path.Combine(play.Dir, "Assets", "Resources", "Portraits", "1.png")));
        }
    }

    [Fact]
    public void TheEffectPreviewTintsWithTheChosenSwatchAndPlaysACase()
    {
        using (var play = Start("EffectPreview"))
        {
            play.Do("tap ColorBlue", "key Space");
            // The swatch tap sets the tint that the Space key's effect starts with.
            Assert.Equal(Color.blue, GameObject.Find("SceneEffect").GetComponent<ParticleSystem>().main.startColor.color);

            play.Do("key Alpha0");
            // Playing case 0 hides its gem, which is shown again two seconds later.
            Assert.False(GameObject.Find("Case0/Gem0").GetComponent<Image>().enabled);
            play.Do("wait 2");
            Assert.True(GameObject.Find("Case0/Gem0").GetComponent<Image>().enabled);

            // The random case's bursts each keep their own point.
            play.Do("key Alpha2", "wait 0.25");
            var bursts = GameObject.Find("TransformParent").transform.Cast<Transform>().Select(t => t.position).ToList();
            Assert.True(bursts.Count >= 2);
            // Distinct positions mean no two bursts share a point.
            Assert.Equal(bursts.Count, bursts.Distinct().Count());
        }
    }
}
