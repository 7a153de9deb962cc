// Stand-in for the host game's sorting layers.
namespace ShinyShoe;

public enum SortingLayers {
    Default,
    Characters,
}

public static class SortingLayersExtensions {
    public static int LayerID(this SortingLayers layer) => (int)layer;
}
