using BepInEx;
using Conductor.Data.Registers;
using ShinyShoe;
using TrainworksReloaded.Base;
using UnityEngine;
using Xunit;

namespace SpookyUnits.Plugin.Tests;

public class StartedPlugin {
    public StartedPlugin() {
        // The folder is fresh and empty, so the first test's check that the save file exists shows
        // that the plug-in created it.
        Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
        new GameObject("Plugin").AddComponent<Plugin>();
        // Comes after AddComponent, since it only runs the callbacks already registered through
        // Roundhouse.WhenReady.
        Roundhouse.GameDataLoaded();
    }
}

public class PluginTests : IClassFixture<StartedPlugin> {
    /// <summary>
    /// Both are process-wide singletons, so the plug-in sees whatever the tests set here.
    /// </summary>
    readonly ScreenManager screens = AllGameManagers.Instance.GetScreenManager();
    readonly SaveManager saveManager = AllGameManagers.Instance.GetSaveManager();

    public PluginTests() {
        screens.activeScreens.Clear();
        saveManager.PreviewMode = false;
        saveManager.IsInUndoMode = false;
        saveManager.GetStartingConditions().Seed = 12345;
        // Each test gets new metadata and its own save file path, and RunEnded resets every
        // registered save data, so counts from one test never reach the next.
        Plugin.SaveMetaData = new();
        Plugin.SaveFilePath = Path.Combine(Directory.CreateTempSubdirectory().FullName, "pumpkinSave.json");
        SaveDataRegistry.RunEnded();
    }

    /// <summary>
    /// The mesh sits three levels below the unit. meshName lets a test rename the mesh object, as
    /// the RedCrown test does.
    /// </summary>
    static CharacterUIMeshSpine LayOutUnit(string id, string meshName = "Mesh") {
        var unit = new GameObject(id);
        unit.AddComponent<CharacterState>().sourceCharacterData = new CharacterData(id);
        var mesh = new GameObject(meshName).AddComponent<CharacterUIMeshSpine>();
        mesh.transform.SetParent(new GameObject("Spine").transform);
        mesh.transform.parent.SetParent(new GameObject("Scale").transform);
        mesh.transform.parent.parent.SetParent(unit.transform);
        return mesh;
    }

    /// <summary>
    /// Computes the expected face by calling GetOverlayImage directly and reading the name of the
    /// first child. Casting the int hash to uint wraps negatives; for example, -1 becomes
    /// 4294967295.
    /// </summary>
    static string FaceFor(int seed, string characterName) =>
        Plugin.GetOverlayImage((uint)seed, (uint)RandomManager.GetMurmurHash(characterName))!.transform.GetChild(0).name;

    /// <summary>
    /// Gives null when no renderer is found. In the stub, the search also covers inactive objects.
    /// </summary>
    static SpriteRenderer? FaceOn(CharacterUIMeshSpine mesh) => mesh.gameObject.GetComponentInChildren<SpriteRenderer>();

    [Fact]
    public void Start_CreatesTheSaveFileAndRegistersTheRunData() {
        // The JSON from SaveAll holds only registered data whose ShouldSerialize is true, so the
        // type's full name shows that the run data is registered and wants saving.
        Assert.True(File.Exists(Path.Combine(Paths.ConfigPath, "SpookyUnits.Plugin", "pumpkinSave.json")));
        Assert.Contains(typeof(Plugin.PumpkinActiveRunSaveData).FullName!, SaveDataRegistry.SaveAll());
    }

    [Fact]
    public void GameDataLoaded_MakesAHiddenTemplatePerFace() {
        // With the root inactive, FindObjectsOfType skips these templates, so the LilFade test
        // counts only overlays that are shown.
        Assert.Equal(70, Plugin.gameObjects.Count);
        Assert.Equal("PumpkinPrefabs", Plugin.hiddenRoot.name);
        Assert.False(Plugin.hiddenRoot.activeSelf);
        Assert.All(Plugin.gameObjects.Values, template => Assert.Same(Plugin.hiddenRoot.transform, template.transform.parent));
    }

    [Fact]
    public void Setup_PutsTheFaceOfTheUntaggedNameOnTheBodyBoneAndCountsIt() {
        var mesh = LayOutUnit("Unit A");
        // The tag is passed only to Setup, yet the face must match the plain name "Unit A".
        mesh.Setup("Unit A [tag]", 1);

        var face = FaceOn(mesh)!;
        Assert.Equal(FaceFor(12345, "Unit A"), face.name);
        Assert.Equal(mesh.GetSortingLayer().LayerID(), face.sortingLayerID);
        // The renderer sits on the overlay's first child, the overlay under the BoneFollower Body
        // object that the stub's AttachToBone makes, and that under the mesh: three parents up.
        Assert.Same(mesh.transform, face.transform.parent.parent.parent);
        Assert.Equal(0.456f, face.transform.localScale.x);
        Assert.Equal("Unit A", Plugin.SaveMetaData.Data[face.name].FirstSeen);
    }

    [Theory]
    [InlineData(ScreenName.Codex)]
    [InlineData(ScreenName.DoctorsOffice)]
    public void Setup_ShowsNoFaceInTheCodexOrDoctorsOffice(ScreenName screen) {
        // On either screen, Setup must attach nothing and count nothing.
        screens.activeScreens.Add(screen);
        var mesh = LayOutUnit("Unit A");
        mesh.Setup("Unit A", 1);

        Assert.Null(FaceOn(mesh));
        Assert.Empty(Plugin.SaveMetaData.Data);
    }

    [Fact]
    public void Setup_GivesRedCrownNoFace() {
        // Only the mesh object's name differs from a unit that does get a face.
        var mesh = LayOutUnit("Unit A", "RedCrown");
        mesh.Setup("Unit A", 1);

        Assert.Null(FaceOn(mesh));
    }

    [Fact]
    public void Setup_InCharacterSelectTakesThePluginSeedFacesLeftAndDoesNotCount() {
        screens.activeScreens.Add(ScreenName.CharacterSelect);
        // The starting seed is 0, so a face matching seed 12345 shows that Plugin.Seed was used.
        // The negative x scale means the face is mirrored.
        saveManager.GetStartingConditions().Seed = 0;
        Plugin.Seed = 12345;
        var mesh = LayOutUnit("Unit A");
        mesh.Setup("Unit A", 1);

        var face = FaceOn(mesh)!;
        Assert.Equal(FaceFor(12345, "Unit A"), face.name);
        Assert.Equal(-0.456f, face.transform.localScale.x);
        Assert.Empty(Plugin.SaveMetaData.Data);
    }

    [Fact]
    public void Setup_InClassSelectFacesLeftAndCounts() {
        // Also mirrored, but unlike CharacterSelect this unit is counted once.
        screens.activeScreens.Add(ScreenName.ClassSelect);
        var mesh = LayOutUnit("Unit A");
        mesh.Setup("Unit A", 1);

        var face = FaceOn(mesh)!;
        Assert.Equal(-0.456f, face.transform.localScale.x);
        Assert.Single(Plugin.SaveMetaData.Data);
    }

    [Fact]
    public void Setup_ShowsNoFaceOnAUnitThatDoesNotDisplayWell() {
        var mesh = LayOutUnit("Character_LilFade_ClassSelect");
        // Counting shown overlays across every object before and after proves that none was made
        // anywhere, though the unit is still counted.
        var facesShown = GameObject.FindObjectsOfType<CharacterOverlayImage>().Length;
        mesh.Setup("Character_LilFade_ClassSelect", 1);

        Assert.Null(FaceOn(mesh));
        Assert.Equal(facesShown, GameObject.FindObjectsOfType<CharacterOverlayImage>().Length);
        Assert.Single(Plugin.SaveMetaData.Data);
    }

    /// <summary>
    /// Rolls 32767 and 32768 sit on either side of the Common/Uncommon split. 0x1FFFF has low 16
    /// bits of 65535, so it must land in Champion like 62258.
    /// </summary>
    [Theory]
    [InlineData(32767u, CollectableRarity.Common)]
    [InlineData(32768u, CollectableRarity.Uncommon)]
    [InlineData(52428u, CollectableRarity.Rare)]
    [InlineData(62258u, CollectableRarity.Champion)]
    [InlineData(0x1FFFFu, CollectableRarity.Champion)]
    public void GetOverlayImage_PicksTheTierByTheLow16BitsOfTheRoll(uint roll, CollectableRarity tier) {
        var face = Plugin.GetOverlayImage(1, roll)!.transform.GetChild(0).name;

        Assert.Contains(face, Plugin.pumpkinInfo[tier].pumpkins);
    }

    [Fact]
    public void GetOverlayImage_GivesNoneWithoutTemplates() {
        var templates = Plugin.gameObjects;
        Plugin.gameObjects = new();
        try {
            Assert.Null(Plugin.GetOverlayImage(1, 1));
        } finally {
            Plugin.gameObjects = templates;
        }
    }

    [Fact]
    public void LogPumpkin_CountsAUnitOncePerRunThroughTheGamesSave() {
        // Two logs in one run count once. A save, reset and reload restores the run's memory, so a
        // third log still counts nothing, leaving Seen at 1. A reset without a reload forgets it,
        // so the next log makes Seen 2.
        var character = new GameObject().AddComponent<CharacterState>();
        character.sourceCharacterData = new CharacterData("Unit A");
        Plugin.LogPumpkin("Pumpkin1", character);
        Plugin.LogPumpkin("Pumpkin1", character);
        var saved = SaveDataRegistry.SaveAll();
        SaveDataRegistry.RunEnded();
        SaveDataRegistry.LoadAll(saved);
        Plugin.LogPumpkin("Pumpkin1", character);
        Assert.Equal(1, Plugin.SaveMetaData.Data["Pumpkin1"].Seen);

        SaveDataRegistry.RunEnded();
        Plugin.LogPumpkin("Pumpkin1", character);
        Assert.Equal(2, Plugin.SaveMetaData.Data["Pumpkin1"].Seen);
    }

    /// <summary>
    /// Each false row flips one condition away from the only writing row: a file save that is not
    /// replay-only, outside preview and undo. The save path is new for each test, so the file can
    /// only come from this call.
    /// </summary>
    [Theory]
    [InlineData(true, false, false, false, true)]
    [InlineData(false, false, false, false, false)]
    [InlineData(true, true, false, false, false)]
    [InlineData(true, false, true, false, false)]
    [InlineData(true, false, false, true, false)]
    public void Save_WritesTheCountsOnARealFileSaveOnly(bool writeToFile, bool saveReplayOnly, bool preview, bool undo, bool written) {
        saveManager.PreviewMode = preview;
        saveManager.IsInUndoMode = undo;
        saveManager.Save(writeToFile, saveReplayOnly);

        Assert.Equal(written, File.Exists(Plugin.SaveFilePath));
    }

    /// <summary>
    /// With no file, ReadSaveData creates one and keeps the in-memory Seen of 7. A file holding
    /// JSON null empties the data, giving 0. A saved entry replaces the in-memory one, giving 3;
    /// that row also shows the file's lower-case property names.
    /// </summary>
    [Theory]
    [InlineData(null, 7)]
    [InlineData("null", 0)]
    [InlineData("{\"data\": {\"Pumpkin9\": {\"seen\": 3}}}", 3)]
    public void ReadSaveData_CreatesAMissingFileAndStartsEmptyOnNull(string? content, int seen) {
        if (content != null)
            File.WriteAllText(Plugin.SaveFilePath, content);
        Plugin.SaveMetaData.Data["Pumpkin9"] = new Plugin.PumpkinUsageInfo { Seen = 7 };
        Plugin.ReadSaveData();

        Assert.True(File.Exists(Plugin.SaveFilePath));
        Assert.Equal(seen, Plugin.SaveMetaData.Data.GetValueOrDefault("Pumpkin9")?.Seen ?? 0);
    }

    /// <summary>
    /// Calling SetSortingOrder twice with the same values must leave the same order, so the offset
    /// is applied from the base each time rather than added up.
    /// </summary>
    [Fact]
    public void SetSortingOrder_OffsetsTheBaseOrderWithoutAddingUp() {
        var face = Plugin.GetOverlayImage(1, 1)!;
        var overlay = face.GetComponent<CharacterOverlayImage>();
        overlay.SetSortingOrder(3, 2);
        overlay.SetSortingOrder(3, 2);

        var renderer = face.GetComponentInChildren<SpriteRenderer>();
        Assert.Equal((3, 3), (renderer.sortingLayerID, renderer.sortingOrder));
    }
}
