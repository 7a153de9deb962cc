// Replacement for the modding framework's save-data registry and the game's save side that uses it.
using Conductor.Interfaces;
using Newtonsoft.Json;

namespace Conductor.Data.Registers;

public static class SaveDataRegistry {
    static readonly Dictionary<string, ISaveData> registered = new();

    public static void Register(string guid, ISaveData data) => registered[guid] = data;

    public static string SaveAll() =>
        JsonConvert.SerializeObject(registered.Values.Where(data => data.ShouldSerialize()).ToDictionary(data => data.Key, data => data.Serialize()));

    public static void LoadAll(string saved) {
        var entries = JsonConvert.DeserializeObject<Dictionary<string, string>>(saved)!;
        foreach (var data in registered.Values.Where(data => entries.ContainsKey(data.Key)))
            data.Deserialize(entries[data.Key]);
    }

    public static void RunEnded() {
        foreach (var data in registered.Values)
            data.Reset();
    }
}
