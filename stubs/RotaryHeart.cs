// Stand-in for RotaryHeart's serializable dictionary: a Dictionary that Json.NET writes and reads as a JSON object.
namespace RotaryHeart.Lib.SerializableDictionary;

public class SerializableDictionaryBase<TKey, TValue> : Dictionary<TKey, TValue> where TKey : notnull {
}
