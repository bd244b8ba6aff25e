// The dev tools' scenes, each started by name: the map table tool (MapGenerator), the portrait builder with its
// customiser, and the effect preview. Their buttons call the tools' public methods, as the scenes' buttons did.
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>The part of the Game hub a tool reads through Game's static accessors: the config folder, the
    /// bucket, localisation and, when asked, the player database and the colour settings.</summary>
    static Game ToolHub(bool players)
    {
        // The fields are set directly on this Game, since the static accessors read from this
        // instance.
        var game = Build.Add<Game>("Game");
        game._configController = Build.Add<ConfigController>("ConfigController", game.transform);
        game._AWSController = Build.Add<AWSController>("AWSController", game.transform);
        Build.Add<LocalizationUtil>("LocalizationUtil", game.transform);
        // Only the portrait builder asks for players; the map tool runs without a player database
        // or colour settings.
        if (players)
        {
            game._playerDatabase = Build.Add<PlayerDatabase>("PlayerDatabase", game.transform);
            var colors = game._colorSettings = Build.Add<PlayerModelColorSettings>("PlayerModelColorSettings", game.transform);
            // Fixed palettes: three skin tones, four hair colours and three eye colours.
            colors._skinTones = new List<Color> { new Color(1f, 0.87f, 0.77f), new Color(0.87f, 0.69f, 0.55f), new Color(0.55f, 0.38f, 0.26f) };
            colors._hairColors = new List<Color> { Color.black, new Color(0.4f, 0.26f, 0.13f), new Color(0.9f, 0.8f, 0.5f), new Color(0.6f, 0.2f, 0.1f) };
            colors._eyeColors = new List<Color> { new Color(0.3f, 0.2f, 0.1f), Color.blue, new Color(0f, 1f, 0f) };
        }
        return game;
    }

    /// <summary>A text asset holding a file's text, as the asset the scene's field pointed at; none when the file is missing.</summary>
    static TextAsset FileAsset(string path)
    {
        // A missing file gives null, not an exception; the asset takes the bare name, so
        // MS_GameInfoTable.json is named MS_GameInfoTable.
        return File.Exists(path) ? new TextAsset { text = File.ReadAllText(path), name = Path.GetFileNameWithoutExtension(path) } : null;
    }

    static void BuildMapGenerator()
    {
        ToolHub(false);
        var tool = Build.Add<MapGenerator>("MapGenerator");
        // The setup file names the config subfolder: a cfg of 3 reads config/3/MapSchedule.json.
        // When nothing is read, MapJson stays null.
        var cfg = ConfigController.ReadSetupInfo(Path.Combine(Application.streamingAssetsPath, "config", "asetup.json"));
        if (cfg != null) tool.MapJson = FileAsset(Path.Combine(Application.streamingAssetsPath, "config", cfg.cfg.ToString(), "MapSchedule.json"));
        // The tables as the export writes them; the scene's fields held them once they were in the project.
        var tables = Path.Combine(Application.persistentDataPath, "MapScheduleTables");
        tool.PlayoffConfigTableJson = FileAsset(Path.Combine(tables, "MS_PlayoffConfigTable.json"));
        tool.MapScheduleConfigTableJson = FileAsset(Path.Combine(tables, "MS_MapScheduleConfigTable.json"));
        tool.UniformColorTableJson = FileAsset(Path.Combine(tables, "MS_UniformColorTable.json"));
        tool.GameInfoTableJson = FileAsset(Path.Combine(tables, "MS_GameInfoTable.json"));
        tool.SecondaryIncentiveTableJson = FileAsset(Path.Combine(tables, "MS_SecondaryIncentiveTable.json"));
        tool.IncentiveTableJson = FileAsset(Path.Combine(tables, "MS_IncentiveTable.json"));
        tool.RosterInfoTableJson = FileAsset(Path.Combine(tables, "MS_RosterInfoTable.json"));

        var canvas = Build.Add<Canvas>("Canvas");
        tool._mapContainer = Build.Obj("MapContainer", canvas.transform).transform;
        Build.Button("LoadMap", canvas.transform, "Load MapSchedule.json", tool.LoadSeasons);
        Build.Button("ExportMap", canvas.transform, "Export MapSchedule.json", tool.ExportJson);
        Build.Button("ExportTables", canvas.transform, "Export Tables", tool.ExportJsonConfTables);
        Build.Button("ImportTables", canvas.transform, "Import Tables", tool.ImportJsonConfTables);
        using (Engine.Prefabs())
        {
            var map = BuildUi.Add<MapSchedule>("SeasonMap", null);
            map.gameObject.AddComponent<Image>();
            tool._mapPrefab = map.gameObject;
            tool._mapGamePrefab = Build.Add<MapGame>("MapGame").gameObject;
        }
        Build.Wire(tool.gameObject);
        // The map prefab is not under the tool, so it is wired on its own.
        Build.Wire(tool._mapPrefab);
    }

    static void BuildPortraitBuilder()
    {
        ToolHub(true);
        var model = Build.Add<PlayerModelCustomizer>("PlayerModel");
        // Each list fills in order, so index 0 is Head1, Hair1 or Beard1: three heads, four hairs
        // and three beards.
        foreach (var (list, name, count) in new[] { (model._heads, "Head", 3), (model._hairs, "Hair", 4), (model._beards, "Beard", 3) })
            for (int i = 1; i <= count; i++) list.Add(Build.Add<SkinnedMeshRenderer>(name + i, model.transform).gameObject);
        var cam = Build.Add<Camera>("PortraitCamera");
        // The project's folder the portraits are written to.
        Directory.CreateDirectory(Path.Combine(Application.dataPath, PortraitBuilder.RESOURCES_FOLDER, PortraitBuilder.PORTRAITS_FOLDER));

        var canvas = Build.Add<Canvas>("Canvas");
        var builder = Build.Add<PortraitBuilder>("PortraitBuilder");
        var customizer = builder.gameObject.AddComponent<PortraitCustomizer>();
        builder._playerModelCustomizer = model;
        builder._cam = cam;
        builder._nameTextBox = Build.Label("PlayerName", canvas.transform);
        Build.Button("Prev", canvas.transform, "<", builder.OnPrevPressed);
        Build.Button("Next", canvas.transform, ">", builder.OnNextPressed);
        Build.Button("BuildCurrent", canvas.transform, "Build Current", builder.OnBuildCurrentPressed);
        Build.Button("BuildAll", canvas.transform, "Build All", builder.OnBuildAllPressed);
        Build.Button("Customize", canvas.transform, "Customize", customizer.SwitchPanelOnOff);

        var panel = Build.Obj("CustomizePanel", canvas.transform, false);
        Build.Set(customizer, "customizePanel", panel);
        foreach (CustomizerType type in System.Enum.GetValues(typeof(CustomizerType)))
        {
            var parent = panel.transform;
            // Hair and Beard rows sit in their own sub-panels, set as hairPanel and beardPanel;
            // the other rows go straight onto the customise panel.
            if (type == CustomizerType.Hair || type == CustomizerType.Beard)
            {
                parent = Build.Obj(type + "Panel", panel.transform).transform;
                Build.Set(customizer, type == CustomizerType.Hair ? "hairPanel" : "beardPanel", parent.gameObject);
            }
            var row = Build.Obj(type.ToString(), parent).transform;
            // The enum's numeric value is the index the customiser's buttons take; copying it per
            // loop gives each lambda its own.
            int idx = (int)type;
            Build.Button("Prev", row, "<", () => customizer.OnPreviewPreviousButtonPressed(idx));
            var value = Build.Label("Value", row);
            Build.Button("Next", row, ">", () => customizer.OnPreviewNextButtonPressed(idx));
            // Every type not named here gets beardColorTextBox, so a new CustomizerType member
            // lands on the beard label unless it is given its own arm.
            var field = type == CustomizerType.Skin ? "skinToneTextBox" : type == CustomizerType.Eye ? "eyeColorTextBox"
                : type == CustomizerType.Eyebrow ? "eyebrowColorTextBox" : type == CustomizerType.Hair ? "hairColorTextBox" : "beardColorTextBox";
            Build.Set(customizer, field, value);
        }
        Build.Button("Save", panel.transform, "Save", customizer.SaveChangesToDatabase);
    }

    static void BuildEffectPreview()
    {
        var canvas = Build.Add<Canvas>("Canvas");
        var helper = canvas.gameObject.AddComponent<EffectPreviewHelper>();
        helper.previewCanvas = canvas;
        GameObject slash, shatter;
        using (Engine.Prefabs())
        {
            // Both effects are built once as prefabs and handed to every case.
            slash = Effect("SlashEffect");
            shatter = Effect("ShatterEffect");
        }
        var cases = new List<PreviewParts>();
        var colors = new[] { ("Red", Color.red), ("Blue", Color.blue), ("Green", new Color(0f, 1f, 0f)) };
        for (int c = 0; c < colors.Length; c++)
        {
            var board = Build.Obj("Case" + c, canvas.transform);
            var icons = new List<Image>();
            for (int i = 0; i < 3; i++)
            {
                var icon = Build.Add<Image>("Gem" + i, board.transform);
                // Three gems in a zig-zag: i = 0, 1, 2 gives (-100, 0), (0, 40), (100, 0).
                icon.rectTransform.localPosition = new Vector3(-100 + 100 * i, 40 * (i % 2));
                icons.Add(icon);
            }
            var spawn = Build.Add<RectTransform>("SpawnPoint", board.transform);
            cases.Add(new PreviewParts
            {
                previewColor = colors[c].Item2, gemIcons = icons, slashEffectPrefab = slash, shatterEffectPrefab = shatter,
                spawnPosition = spawn, previewDuration = 1.5f, randomPositionSpawn = c == 2,
            });
        }
        Build.Set(helper, "previewCases", cases);
        // The colour swatches: each hands its own colour to the helper, as the scene's buttons did.
        foreach (var (name, color) in colors)
        {
            var b = Build.Button("Color" + name, canvas.transform, name);
            b.colors = new ColorBlock { normalColor = color };
            var setter = b.gameObject.AddComponent<PreviewColorSetter>();
            b.onClick.AddListener(setter.GiveColor);
        }
        // An effect standing in the scene, tinted by the swatch colour (Space or a click).
        Effect("SceneEffect");
    }

    /// <summary>A particle effect with its tint list: the root system and one child system.</summary>
    static GameObject Effect(string name)
    {
        var tint = Build.Add<ParticleColorChanger>(name);
        // The root system goes into the tint list first, then its Sparks child.
        tint.particlesToTint.Add(tint.gameObject.AddComponent<ParticleSystem>());
        tint.particlesToTint.Add(Build.Add<ParticleSystem>("Sparks", tint.transform));
        return tint.gameObject;
    }
}
