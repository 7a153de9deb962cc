// Replacement for the modding framework's core: keeps each plug-in's configuration step with the folder of its DLL.
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Configuration;

namespace TrainworksReloaded.Core;

public class Railhead {
    static readonly Railhead builder = new();

    readonly Dictionary<string, (string folder, Action<IConfigurationBuilder> configure)> steps = new();

    public static Railhead GetBuilder() => builder;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Configure(string guid, Action<IConfigurationBuilder> configure) =>
        steps[guid] = (Path.GetDirectoryName(Assembly.GetCallingAssembly().Location)!, configure);

    internal (string folder, IConfiguration configuration) Build(string guid) {
        var (folder, configure) = steps[guid];
        var configurationBuilder = new ConfigurationBuilder().SetBasePath(folder);
        configure(configurationBuilder);
        return (folder, configurationBuilder.Build());
    }
}
