// Replacement for the modding framework's save-data interface.
namespace Conductor.Interfaces;

public interface ISaveData {
    string Key { get; }
    string Serialize();
    void Deserialize(string data);
    void Reset();
    bool ShouldSerialize();
}
