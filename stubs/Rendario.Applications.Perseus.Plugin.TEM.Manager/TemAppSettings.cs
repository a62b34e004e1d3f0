// Stand-in for the plug-in back end's application settings, held in memory.
namespace Rendario.Applications.Perseus.Plugin.TEM.Manager
{
    public class TemAppSettings
    {
    }
}
