// Stand-in for the plug-in back end's TEM acquisition parameters; a value not stored is null.
using Rendario.Applications.Perseus.Base.Types;

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager
{
    /// <summary>The acquisition parameters of a tile set or image of the TEM plug-in, in any mode.</summary>
    public interface ITemAcquisitionParameters : Maps.Plugins.Interfaces.IAcquisitionParameters
    {
    }

    public interface IAcquisitionParametersTemEftem : ITemAcquisitionParameters
    {
        string CameraName { get; }

        ProbeModeTem? ProbeMode { get; }

        double? Magnification { get; }

        MagnificationModeTem? MagnificationMode { get; }

        /// <summary>Gets the tiling correction the tiles were acquired with, if any.</summary>
        AppliedTilingCorrection UsedTilingCorrection { get; }
    }

    public class AppliedTilingCorrection
    {
        public double? Scale { get; set; }

        public Angle? Angle { get; set; }
    }

    public class AcquisitionParametersTem : IAcquisitionParametersTemEftem
    {
        /// <summary>Gets or sets the exposure time in seconds.</summary>
        public double? ExposureTime { get; set; }

        public string CameraName { get; set; }

        public ScanResolution? Resolution { get; set; }

        public double? Magnification { get; set; }

        public MagnificationModeTem? MagnificationMode { get; set; }

        public ProbeModeTem? ProbeMode { get; set; }

        public AppliedTilingCorrection UsedTilingCorrection { get; set; }

        public void CopyFrom(AcquisitionParametersTem other)
        {
            ExposureTime = other.ExposureTime;
            CameraName = other.CameraName;
            Resolution = other.Resolution;
            Magnification = other.Magnification;
            MagnificationMode = other.MagnificationMode;
            ProbeMode = other.ProbeMode;
            UsedTilingCorrection = other.UsedTilingCorrection;
        }
    }
}
