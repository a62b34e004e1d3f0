// Stand-in for the plug-in back end's application settings, held in memory.
using System.Collections.Generic;
using Rendario.Applications.AutoFunctions.Datamodel;
using Rendario.Applications.Perseus.Base.Types;

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager
{
    public class TemAppSettings : ITemAppSettings
    {
        /// <summary>Gets the default final stage angle of the auto-eucentric function, in degrees.</summary>
        public const double FinalStageAngle = 15;

        /// <summary>Gets the default largest Z-height deviation the auto-eucentric function accepts, in meters.</summary>
        public const double MaximumZHeightDeviation = 1e-6;

        public static IEnumerable<ScanResolution> AvailableScanResolutionsForSnapshot { get; } = new List<ScanResolution>
        {
            new ScanResolution(512, 512), new ScanResolution(1024, 1024), new ScanResolution(2048, 2048), new ScanResolution(4096, 4096),
        };

        public static IList<ScanResolution> AvailableScanResolutionsForPreview { get; } = new List<ScanResolution>
        {
            new ScanResolution(256, 256), new ScanResolution(512, 512), new ScanResolution(1024, 1024),
        };

        public AcquisitionParametersTem SnapshotAcquisitionParameters { get; } = new AcquisitionParametersTem();

        public AcquisitionParametersEftem SnapshotEftemAcquisitionParameters { get; } = new AcquisitionParametersEftem();

        public AcquisitionParametersStem SnapshotStemAcquisitionParameters { get; } = new AcquisitionParametersStem();

        public PreviewAcquisitionParameters PreviewAcquisitionParameters { get; } = new PreviewAcquisitionParameters();

        public AutoEucentricParameters DefaultAutoEucentricParametersTem { get; set; } = DefaultAutoEucentricParameters();

        public AutoEucentricParameters DefaultAutoEucentricParametersEftem { get; set; } = DefaultAutoEucentricParameters();

        public AutoEucentricParameters DefaultAutoEucentricParametersStem { get; set; } = DefaultAutoEucentricParameters();

        public AutoFocusParameters DefaultAutoFocusParametersTem { get; set; } = new AutoFocusParameters();

        public AutoFocusParameters DefaultAutoFocusParametersEftem { get; set; } = new AutoFocusParameters();

        public AutoFocusParametersStem DefaultAutoFocusParametersStem { get; set; } = new AutoFocusParametersStem();

        private static AutoEucentricParameters DefaultAutoEucentricParameters() =>
            new AutoEucentricParameters { FinalStageAngle = Angle.FromDegrees(FinalStageAngle).Radians, MaximumZHeightDeviation = MaximumZHeightDeviation };
    }
}
