// Stand-in for the Maps host's interface of a plug-in's microscope manager.
namespace Maps.Plugins.Interfaces
{
    public interface IMicroscopeManager
    {
    }
}
