// Stand-in for the plug-in back end's microscope manager, the host's access to the microscope (a device).
namespace Rendario.Applications.Perseus.Plugin.TEM.Manager
{
    public interface ITemMicroscopeManager : Maps.Plugins.Interfaces.IMicroscopeManager
    {
    }
}
