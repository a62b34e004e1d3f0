// Stand-in for the Maps host's description of a loaded plug-in.
namespace Maps.Plugins.Interfaces
{
    public interface IPluginDescriptor
    {
    }
}

namespace Rendario.Applications.Perseus.Plugin.Interfaces
{
    /// <summary>The older name of the host's plug-in description.</summary>
    public interface IPluginDescriptor : Maps.Plugins.Interfaces.IPluginDescriptor
    {
    }
}
