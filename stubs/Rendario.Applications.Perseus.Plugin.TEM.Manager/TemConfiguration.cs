// Stand-in for the plug-in back end's configuration: the current one is set by the host (or a test).
namespace Rendario.Applications.Perseus.Plugin.TEM.Manager
{
    public class TemConfiguration
    {
        public static TemConfiguration Current { get; set; } = new TemConfiguration();

        public ITemMicroscopeSettings MicroscopeSettings { get; set; } = new TemMicroscopeSettings();

        public bool EnableOptiStem { get; set; }
    }
}
