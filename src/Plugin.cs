/*
 * Adds a mod that puts a weighted, randomly chosen pumpkin face on characters and keeps a tally of
 * the faces seen. On start it loads the tally file and registers per-run data, and once game data
 * is ready it builds one hidden template per pumpkin sprite it finds. GetOverlayImage turns a seed
 * and a hash into a tier and a face and returns a copy of that template. LogPumpkin updates the
 * tally in memory, and WriteSaveData writes it to JSON in the config folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Logging;
using Conductor.Data.Registers;
using Conductor.Interfaces;
using HarmonyLib;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using RotaryHeart.Lib.SerializableDictionary;
using TrainworksReloaded.Base;
using TrainworksReloaded.Base.Prefab;
using TrainworksReloaded.Core;
using TrainworksReloaded.Core.Extensions;
using UnityEngine;

namespace SpookyUnits.Plugin;
public static class MyPluginInfo
{
    public const string PLUGIN_GUID = "SpookyUnits.Plugin";
    public const string PLUGIN_NAME = "SpookyUnits.Plugin";
    public const string PLUGIN_VERSION = "1.0.0";
}

[BepInPlugin(MyPluginInfo.PLUGIN_GUID, MyPluginInfo.PLUGIN_NAME, MyPluginInfo.PLUGIN_VERSION)]
public class Plugin : BaseUnityPlugin {
    public static GameObject hiddenRoot;
    internal static new ManualLogSource Logger = new(MyPluginInfo.PLUGIN_GUID);

    public static int Seed;
    public static Dictionary<string, GameObject> gameObjects = new();

    /// <summary>
    /// Tier weights out of 65536. The four counts sum to exactly 65536, so the 16-bit roll in
    /// GetOverlayImage always lands in a tier: about 50% Common, 30% Uncommon, 15% Rare and 5%
    /// Champion.
    /// </summary>
    public static Dictionary<CollectableRarity, PumpkinInfo> pumpkinInfo = new() {
        { CollectableRarity.Common, new PumpkinInfo {
            tickets = 32768,
            pumpkins = new List<string> { "Pumpkin1", "Pumpkin5", "Pumpkin6", "Pumpkin8", "Pumpkin9", "Pumpkin10", "Pumpkin11", "Pumpkin12", "Pumpkin17", "Pumpkin18", "Pumpkin19", "Pumpkin20", "Pumpkin21", "Pumpkin22", "Pumpkin23", "Pumpkin24", "Pumpkin25", "Pumpkin35", "Pumpkin36", "Pumpkin37", "Pumpkin38", "Pumpkin39", "Pumpkin40", "Pumpkin41", "Pumpkin42", "Pumpkin43", "Pumpkin51", "Pumpkin52" }
        }},
        { CollectableRarity.Uncommon, new PumpkinInfo {
            tickets = 19660,
            pumpkins = new List<string> { "Pumpkin7", "Pumpkin2", "Pumpkin3", "Pumpkin4", "Pumpkin44", "Pumpkin45", "Pumpkin46", "Pumpkin47", "Pumpkin48", "Pumpkin49", "Pumpkin50", "Pumpkin53", "Pumpkin55", "Pumpkin56", "Pumpkin57", "Pumpkin58", "Pumpkin60", "Pumpkin61", "Pumpkin64", "Pumpkin68", "Pumpkin70" }
        }},
        { CollectableRarity.Rare, new PumpkinInfo {
            tickets = 9830,
            pumpkins = new List<string> { "Pumpkin13", "Pumpkin14", "Pumpkin15", "Pumpkin16", "Pumpkin26", "Pumpkin27", "Pumpkin28", "Pumpkin54", "Pumpkin59", "Pumpkin62", "Pumpkin63", "Pumpkin66", "Pumpkin67", "Pumpkin69" }
        }},
        { CollectableRarity.Champion, new PumpkinInfo {
            tickets = 3278,
            pumpkins = new List<string> { "Pumpkin29", "Pumpkin30", "Pumpkin31", "Pumpkin32", "Pumpkin33", "Pumpkin34", "Pumpkin65"  }
        }},
    };

    public void Awake() {
        Logger = base.Logger;
        // These paths must be set before ReadSaveData, which builds the folder and the file from
        // them.
        ModConfigDir = Path.Combine(Paths.ConfigPath, MyPluginInfo.PLUGIN_NAME);
        SaveFilePath = Path.Combine(ModConfigDir, "pumpkinSave.json");
        ReadSaveData();
        SaveDataRegistry.Register(MyPluginInfo.PLUGIN_GUID, SaveRunData);
        Railhead.GetBuilder().Configure(MyPluginInfo.PLUGIN_GUID, static c =>
            c.AddMergedJsonFile(
                [
                    "json/plugin.json"
                ])
        );
        // do stuff when the game data is loaded
        Roundhouse.WhenReady(MyPluginInfo.PLUGIN_GUID, ctx => {
            // Templates sit under this root, which survives scene loads and is inactive, so they
            // stay hidden; copies instantiated without a parent are not held inactive by it.
            hiddenRoot = new GameObject { name = "PumpkinPrefabs" };
            DontDestroyOnLoad(hiddenRoot);
            hiddenRoot.AddComponent<TransformOnStart>();
            hiddenRoot.SetActive(false);

            // seed based on how long the Unix Epoch has been running
            // should work basically everywhere
            Seed = Convert.ToInt32((DateTime.Now - DateTime.UnixEpoch).TotalSeconds);
            foreach (var (rarity, rarityInfo) in Plugin.pumpkinInfo) {
                foreach (var pumpkinName in rarityInfo.pumpkins) {
                    var pumpkinSprite = ctx.GetSprite(pumpkinName, null);
                    // A name with no sprite gets no entry in gameObjects.
                    if (pumpkinSprite == null) continue;

                    gameObjects[pumpkinName] = CreateFaceObject(0, pumpkinName, pumpkinSprite, rarity);
                }
            }
        });

        Logger.LogInfo($"Plugin {MyPluginInfo.PLUGIN_GUID} is loaded!");
        Harmony harmony = new(MyPluginInfo.PLUGIN_GUID);
        harmony.PatchAll();
    }

    /// <summary>
    /// A missing file is created from the current, empty tally, and a file that deserializes to
    /// null resets the tally to empty.
    /// </summary>
    public static void ReadSaveData() {
        CreateSaveDir();
        if (!File.Exists(SaveFilePath)) {
            Logger.LogWarning($"No save data found at {SaveFilePath}");
            // create the file
            WriteSaveData();
            return;
        }
        PumpkinSaveMetaData? data = JsonConvert.DeserializeObject<PumpkinSaveMetaData>(File.ReadAllText(SaveFilePath));
        if (data == null) {
            Logger.LogWarning($"Failed to read save data at {SaveFilePath}");
            data = new PumpkinSaveMetaData();
        }
        SaveMetaData = data;
    }
    
    public static void CreateSaveDir() {
        if (!Directory.Exists(ModConfigDir)) {
            Directory.CreateDirectory(ModConfigDir);
        }
    }

    /// <summary>
    /// Overwrites the whole file with the current tally; called from the SaveManager.Save patch and
    /// when no file exists yet.
    /// </summary>
    public static void WriteSaveData() {
        CreateSaveDir();
        var save = JsonConvert.SerializeObject(SaveMetaData, Formatting.Indented);
        Logger.LogDebug($"Writing to {SaveFilePath}");
        File.WriteAllText(SaveFilePath, save);
    }

    /// <summary>
    /// Counts at most once per source character per run: an ID already in the run set returns
    /// early. The first sighting of a face stores that character's ID as FirstSeen, and later
    /// sightings only raise Seen.
    /// </summary>
    public static void LogPumpkin(string pumpkin, CharacterState character) {
        var gameData = character.GetSourceCharacterData();
        var gameDataId = gameData.GetID();
        if (gameDataId == null || SaveRunData.HasCharacterBeenSeenThisRun(gameDataId)) return;
        SaveRunData.MarkCharacterAsSeen(gameDataId);

        if (!SaveMetaData.Data.ContainsKey(pumpkin)) {
            SaveMetaData.Data[pumpkin] = new PumpkinUsageInfo {
                Id = pumpkin,
                Seen = 1,
                FirstSeen = character.GetSourceCharacterData().GetID()
            };
        } else {
            SaveMetaData.Data[pumpkin].Seen += 1;
        }
    }

    [Serializable]
    public class PumpkinUsageInfo {
        [JsonProperty("seen")]
        public int Seen { get; set; }
        [JsonProperty("id")]
        public string Id { get; set; } = "";
        [JsonProperty("first_seen")]
        public string FirstSeen { get; set; } = "";
    }

    [Serializable]
    public class PumpkinSaveMetaData {
        [JsonProperty("data")]
        public SerializableDictionaryBase<string, PumpkinUsageInfo> Data { get; set; } = new();
    }
    
    public class PumpkinActiveRunSaveData : ISaveData {
        public HashSet<string> charactersSeen = new();

        public string Key => GetType().FullName;
        /// <summary>
        /// Replaces the set with the stored IDs, so repeated IDs collapse to one entry.
        /// </summary>
        public void Deserialize(string data) {
            var parsed = JsonConvert.DeserializeObject<DTO>(data);
            var dataSet = new HashSet<string>();
            foreach (var item in parsed.Data) {
                dataSet.Add(item);
            }
            charactersSeen = dataSet;
        }

        public void Reset() {
            charactersSeen.Clear();
        }

        public string Serialize() {
            var dto = new DTO {
                Data = charactersSeen.ToList()
            };
            return JsonConvert.SerializeObject(dto, Formatting.Indented);
        }

        public bool ShouldSerialize() {
            return true;
        }

        public bool HasCharacterBeenSeenThisRun(string id) {
            return charactersSeen.Contains(id);
        }

        public void MarkCharacterAsSeen(string id) {
            charactersSeen.Add(id);
        }

        [Serializable]
        public struct DTO {
            [JsonProperty("data")]
            public List<string> Data { get; set; }
        }
    }

    /// <summary>
    /// One tier: its weight out of 65536 and the sprite names it picks from.
    /// </summary>
    public struct PumpkinInfo {
        public int tickets;
        public List<string> pumpkins;
    }

    public static PumpkinSaveMetaData SaveMetaData = new();

    public static PumpkinActiveRunSaveData SaveRunData = new();
    public static string SaveFilePath = string.Empty;

    public static string ModConfigDir = string.Empty;

    /// <summary>
    /// The container carries the CharacterOverlayImage, and its single child, named after the
    /// pumpkin, holds the renderer; the patch relies on this through GetComponentInChildren and
    /// GetChild(0).
    /// </summary>
    private static GameObject CreateFaceObject(int sortingLayerID, string name, Sprite sprite, CollectableRarity rarity) {
        var container = new GameObject("Face");
        container.transform.parent = hiddenRoot.transform;
        var faceObject = new GameObject(name);
        faceObject.transform.SetParent(container.transform);

        var overlayImage = container.AddComponent<CharacterOverlayImage>();
        var spriteRenderer = faceObject.AddComponent<SpriteRenderer>();
        spriteRenderer.transform.localPosition += new Vector3(0f, 0f, -0.1f);
        // The two-argument Vector3 leaves the z scale at 0.
        spriteRenderer.transform.localScale = new Vector3(0.456f, 0.456f);
        spriteRenderer.sprite = sprite;
        spriteRenderer.sortingLayerID = sortingLayerID;
        // Set before SetSpriteRenderer, so 1 is recorded as the base order that offsets add to.
        spriteRenderer.sortingOrder = 1;
        overlayImage.SetSpriteRenderer(spriteRenderer);

        return container;
    }

    /// <summary>
    /// The same seed and hash always give the same face. The low 16 bits of seed*hash, with uint
    /// wrapping, pick the tier against running ticket totals, and an xorshift-mixed seed times the
    /// hash, modulo the list size, picks the face. Example: seed 1 and hash 3 give roll 3, so
    /// Common; the mixed seed is 3338225617, and times 3 that wraps to 1424742259, which modulo 28
    /// is 3, giving Pumpkin8.
    /// </summary>
    public static GameObject? GetOverlayImage(uint seed, uint hash)
    {
        if (gameObjects.Count == 0) return null;
        uint roll = seed * hash;
        ulong state = seed;
        state ^= state >> 12;
        state ^= state << 25;
        state ^= state >> 27;
        seed = (uint)(state * 620316625ul);
        int tierRoll = (int)roll & 65535;
        // -1 marks no tier; since tierRoll is at most 65535 and the weights total 65536, a tier
        // always matches.
        CollectableRarity chosen = (CollectableRarity)(-1);
        int ticketsCumulative = 0;
        foreach (var (rarity, rarityInfo) in Plugin.pumpkinInfo) {
            ticketsCumulative += rarityInfo.tickets;
            if (tierRoll < ticketsCumulative) {
                chosen = rarity;
                break;
            }
        }

        if ((int)chosen == -1) return null;

        var chosenInfo = pumpkinInfo[chosen];
        var index = unchecked((int)((seed * hash) % (uint)chosenInfo.pumpkins.Count));
        var pumpkin = chosenInfo.pumpkins[index];
        // Each call returns a new copy owned by the caller.
        return GameObject.Instantiate(gameObjects[pumpkin]);
    }
}
