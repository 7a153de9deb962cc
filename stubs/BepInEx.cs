// Stand-in for the BepInEx loader: the plug-in base class, its attribute and the config path.
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx;

public class BaseUnityPlugin : MonoBehaviour {
    protected ManualLogSource Logger { get; }

    public BaseUnityPlugin() {
        Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>()?.Name ?? GetType().Name);
    }
}

[AttributeUsage(AttributeTargets.Class)]
public class BepInPlugin : Attribute {
    public BepInPlugin(string guid, string name, string version) {
        Name = name;
    }

    public string Name { get; }
}

public static class Paths {
    public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
}
