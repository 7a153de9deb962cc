// Stand-in for the host card game: the screens, the save manager, the units and their meshes.
using System.Runtime.CompilerServices;
using System.Text;
using HashDepot;
using ShinyShoe;
using UnityEngine;

public enum CollectableRarity {
    Common,
    Uncommon,
    Rare,
    Champion,
}

public enum ScreenName {
    Codex,
    DoctorsOffice,
    CharacterSelect,
    ClassSelect,
}

public class AllGameManagers {
    public static AllGameManagers Instance { get; } = new();

    readonly ScreenManager screenManager = new();
    readonly SaveManager saveManager = new();

    public ScreenManager GetScreenManager() => screenManager;

    public SaveManager GetSaveManager() => saveManager;
}

public class ScreenManager {
    public readonly HashSet<ScreenName> activeScreens = new();

    public bool GetScreenActive(ScreenName screenName) => activeScreens.Contains(screenName);
}

public class SaveManager {
    readonly StartingConditions startingConditions = new();

    public bool PreviewMode;
    public bool IsInUndoMode;

    public StartingConditions GetStartingConditions() => startingConditions;

    /// <summary>
    /// The body is empty in this stub, unlike the game, whose save manager writes the save.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Save(bool writeToFile, bool saveReplayOnly) {
    }
}

public class StartingConditions {
    public int Seed;
}

public static class RandomManager {
    public static int GetMurmurHash(string text) => (int)MurmurHash3.Hash32(Encoding.UTF8.GetBytes(text), 0);
}

public class CharacterData(string id) {
    public string GetID() => id;
}

public class CharacterState : MonoBehaviour {
    public CharacterData sourceCharacterData;

    public CharacterData GetSourceCharacterData() => sourceCharacterData;
}

public class VfxAtLoc {
    public enum Location {
        Body,
    }
}

public class CharacterUIMeshSpine : MonoBehaviour {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup(string debugName, float facingDir) {
    }

    public SortingLayers GetSortingLayer() => SortingLayers.Characters;

    public void AttachToBone(Transform target, VfxAtLoc.Location location) => target.SetParent(CreateBoneFollower(location));

    Transform CreateBoneFollower(VfxAtLoc.Location location) {
        var follower = new GameObject($"BoneFollower {location}");
        follower.transform.SetParent(transform);
        return follower.transform;
    }
}
