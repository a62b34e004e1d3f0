// Stand-in for the plug-in back end's tile-set template manager: holds the mode of the active template.
using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager
{
    public interface ITemTileSetTemplateManager
    {
        bool IsActiveTemplateMode(InstrumentMode mode);
    }

    public class TemTileSetTemplateManager : ITemTileSetTemplateManager
    {
        public InstrumentMode ActiveTemplateMode { get; set; }

        public bool IsActiveTemplateMode(InstrumentMode mode) => ActiveTemplateMode == mode;
    }
}
