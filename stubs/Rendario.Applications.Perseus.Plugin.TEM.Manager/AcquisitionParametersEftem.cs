// Stand-in for the plug-in back end's EFTEM acquisition parameters; a value not stored is null.
namespace Rendario.Applications.Perseus.Plugin.TEM.Manager
{
    public class AcquisitionParametersEftem
    {
        /// <summary>Gets or sets the exposure time in seconds.</summary>
        public double? ExposureTime { get; set; }
    }
}
