// Stand-in for the Maps host's description of a loaded plug-in.
namespace Maps.Plugins.Interfaces
{
    public interface IPluginDescriptor
    {
    }
}
