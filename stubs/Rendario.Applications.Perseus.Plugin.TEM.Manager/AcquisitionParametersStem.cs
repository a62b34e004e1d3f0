// Stand-in for the plug-in back end's STEM acquisition parameters; a value not stored is null.
using Rendario.Applications.Perseus.Base.Types;

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager
{
    public interface IAcquisitionParametersStem : ITemAcquisitionParameters
    {
        MagnificationModeStem? StemMagnificationMode { get; }
    }

    public class AcquisitionParametersStem : IAcquisitionParametersStem
    {
        /// <summary>Gets or sets the dwell time in seconds.</summary>
        public double? DwellTime { get; set; }

        public ScanResolution? Resolution { get; set; }

        /// <summary>Gets or sets the scan field of view in meters.</summary>
        public double? ScanFieldOfView { get; set; }

        public string StemDetectorName { get; set; }

        public MagnificationModeStem? StemMagnificationMode { get; set; }

        /// <summary>Gets or sets the detector; the older name of <see cref="StemDetectorName"/>.</summary>
        public string DefaultStemDetectorName
        {
            get => StemDetectorName;
            set => StemDetectorName = value;
        }

        public void CopyFrom(AcquisitionParametersStem other)
        {
            DwellTime = other.DwellTime;
            Resolution = other.Resolution;
            ScanFieldOfView = other.ScanFieldOfView;
            StemDetectorName = other.StemDetectorName;
            StemMagnificationMode = other.StemMagnificationMode;
        }
    }
}
