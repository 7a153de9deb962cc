// Stand-in for the BepInEx loader's log: writes each line to the console.
namespace BepInEx.Logging;

public class ManualLogSource(string sourceName) {
    public void LogInfo(object data) => Log("Info", data);

    public void LogWarning(object data) => Log("Warning", data);

    public void LogDebug(object data) => Log("Debug", data);

    void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{sourceName}] {data}");
}
