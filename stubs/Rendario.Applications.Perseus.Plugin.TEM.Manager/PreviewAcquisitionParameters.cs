// Stand-in for the plug-in back end's preview acquisition parameters.
using Rendario.Applications.Perseus.Base.Types;

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager
{
    public class PreviewAcquisitionParameters
    {
        /// <summary>Gets or sets the exposure time in seconds.</summary>
        public double ExposureTime { get; set; }

        public ScanResolution Resolution { get; set; }
    }
}
