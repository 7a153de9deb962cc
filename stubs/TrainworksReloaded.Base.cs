// Replacement for the modding framework's game-data hook: runs each plug-in's callbacks once the game data is loaded.
using Microsoft.Extensions.Configuration;
using TrainworksReloaded.Core;
using UnityEngine;

namespace TrainworksReloaded.Base;

public static class Roundhouse {
    static readonly List<(string guid, Action<GameDataContext> callback)> callbacks = new();

    public static void WhenReady(string guid, Action<GameDataContext> callback) => callbacks.Add((guid, callback));

    public static void GameDataLoaded() {
        var configurations = callbacks.Select(entry => entry.guid).Distinct().ToDictionary(guid => guid, Railhead.GetBuilder().Build);
        foreach (var (guid, callback) in callbacks)
            callback(new GameDataContext(guid, configurations));
    }
}

public class GameDataContext(string ownGuid, Dictionary<string, (string folder, IConfiguration configuration)> configurations) {
    public Sprite? GetSprite(string id, string? guid) {
        var (folder, configuration) = configurations[guid ?? ownGuid];
        var path = configuration.GetSection("sprites").GetChildren().FirstOrDefault(sprite => sprite["id"] == id)?["path"];
        // This stub returns an empty sprite named by the id, where the framework loads the image
        // file into a sprite.
        return path != null && File.Exists(Path.Combine(folder, path)) ? new Sprite { name = id } : null;
    }
}
