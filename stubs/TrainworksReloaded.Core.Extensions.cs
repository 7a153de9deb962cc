// Replacement for the modding framework's configuration extensions.
using Microsoft.Extensions.Configuration;

namespace TrainworksReloaded.Core.Extensions;

public static class ConfigurationBuilderExtensions {
    public static IConfigurationBuilder AddMergedJsonFile(this IConfigurationBuilder builder, params string[] paths) {
        foreach (var path in paths)
            builder.AddJsonFile(path);
        return builder;
    }
}
