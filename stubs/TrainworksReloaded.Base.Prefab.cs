// Replacement for the modding framework's prefab component; the plug-in only adds it to its template root.
using UnityEngine;

namespace TrainworksReloaded.Base.Prefab;

public class TransformOnStart : MonoBehaviour {
}
