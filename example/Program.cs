using BepInEx;
using SpookyUnits.Plugin;
using TrainworksReloaded.Base;
using UnityEngine;

// The first argument becomes the config folder, where the plug-in keeps its save file.
Paths.ConfigPath = args[0];
new GameObject("Plugin").AddComponent<Plugin>();
// Only callbacks registered before this call run, so the plug-in is created first.
Roundhouse.GameDataLoaded();

var saveManager = AllGameManagers.Instance.GetSaveManager();
saveManager.GetStartingConditions().Seed = int.Parse(args[1]);
foreach (var unitName in args.Skip(2)) {
    var unit = new GameObject(unitName);
    unit.AddComponent<CharacterState>().sourceCharacterData = new CharacterData(unitName);
    var mesh = new GameObject("Mesh").AddComponent<CharacterUIMeshSpine>();
    mesh.transform.SetParent(new GameObject("Spine").transform);
    mesh.transform.parent.SetParent(new GameObject("Scale").transform);
    mesh.transform.parent.parent.SetParent(unit.transform);
    mesh.Setup(unitName, 1);
    Console.WriteLine($"{unitName}: {mesh.gameObject.GetComponentInChildren<SpriteRenderer>()?.name ?? "no face"}");
}

// A file save that is not replay-only, outside preview and undo, writes the save file read below.
saveManager.Save(true, false);
Console.WriteLine(File.ReadAllText(Plugin.SaveFilePath));
