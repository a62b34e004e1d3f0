// Stand-in for the plug-in back end's tile-set models: the acquisition parameters of a tile set, per mode, and the microscope's settings they use.
using System;
using System.Collections.Generic;
using System.Drawing;
using Rendario.Applications.AutoFunctions.Datamodel;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.AutoFunctions;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction
{
    /// <summary>Condenser modes; the names that the versions use for the same mode are aliases.</summary>
    public enum CondenserMode
    {
        Intensity,
        SpotSize = Intensity,
        IlluminatedArea,
        Spot = IlluminatedArea,
        LargeProbe = IlluminatedArea,
        NANOPROBE = IlluminatedArea,
    }
}

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager
{
    /// <summary>Answers what the connected instrument is configured for.</summary>
    public interface IInstrumentConfigurationModel
    {
        InstrumentMode InstrumentMode { get; }

        bool IsConnected { get; }

        bool IsStemModeAvailable { get; }

        bool IsInstrumentModeAvailable(InstrumentMode mode);
    }

    public class InstrumentConfigurationModel : IInstrumentConfigurationModel
    {
        private readonly MicroscopeAbstraction.IMicroscope microscope;

        public InstrumentConfigurationModel(MicroscopeAbstraction.IMicroscope microscope)
        {
            this.microscope = microscope;
        }

        public InstrumentMode InstrumentMode => microscope.InstrumentMode;

        public bool IsConnected => microscope.IsConnected;

        public bool IsStemModeAvailable => microscope.IsStemModeAvailable;

        public bool IsInstrumentModeAvailable(InstrumentMode mode) => microscope.IsModeSupported(mode);
    }

    /// <summary>Focus methods; the names that the versions use for the same method are aliases.</summary>
    public enum FocusMethod
    {
        Unspecified,
        Manual = Unspecified,
        NONE = Unspecified,
        FixedFocusAndStageZ,
        Measure = FixedFocusAndStageZ,
        DECELERATING = FixedFocusAndStageZ,
        InterpolatedFocusAndStageZ,
        Interpolated = InterpolatedFocusAndStageZ,
        INTERPOLATED = InterpolatedFocusAndStageZ,
        SharpnessMetric,
        AutoFocus = SharpnessMetric,
        QUICK_AUTO_FOCUS = SharpnessMetric,
    }

    public enum MagnificationModeStem
    {
        LowMag,
        HighMag,
    }

    /// <summary>The convergence angles the STEM probe can be set to, in radians.</summary>
    public struct BeamConvergenceAngleRange
    {
        public BeamConvergenceAngleRange(double minimum, double maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        public double Minimum { get; }

        public double Maximum { get; }

        public override string ToString() => $"{Minimum * 1000:0.##} to {Maximum * 1000:0.##} mrad";
    }

    public interface IAperture
    {
        /// <summary>Gets the diameter in micrometres; 0 for no aperture.</summary>
        double Diameter { get; }
    }

    public class Aperture : IAperture
    {
        public Aperture(double diameter)
        {
            Diameter = diameter;
        }

        public double Diameter { get; }

        public override string ToString() => Diameter == 0 ? "None" : $"{Diameter:0} µm";
    }

    /// <summary>A focus point of a tile set: where it was set and the stage height there.</summary>
    public struct FocusPoint
    {
        public FocusPoint(PointF? position, double stageZ)
        {
            Position = position;
            StageZ = stageZ;
        }

        public PointF? Position { get; }

        public double StageZ { get; }
    }

    /// <summary>The parameters that the tile-set models of all modes share.</summary>
    public interface ITemTileSetModel
    {
        event EventHandler DigitalCorrectionEnabledChanged;

        event EventHandler OpticsParametersChanged;

        InstrumentMode InstrumentMode { get; }

        IAutoFunctionsContainer AutoFunctionsContainer { get; }

        /// <summary>Gets the size of a pixel in meters.</summary>
        double PixelSize { get; }

        Length TotalVfw { get; }

        IEnumerable<ScanResolution> AvailableResolutions { get; }

        bool? DigitalCorrectionEnabled { get; set; }

        bool? TilingCorrectionEnabled { get; set; }

        IEnumerable<FocusMethod> AvailableFocusMethods { get; }

        FocusMethod FocusMethod { get; set; }

        IEnumerable<uint> AvailableSpotSizes { get; }

        uint? SpotSize { get; set; }

        CondenserMode CondenserMode { get; }

        double? ObjectiveExcitation { get; }

        /// <summary>Gets or sets the stage height in meters.</summary>
        double? StageZ { get; set; }

        /// <summary>Gets or sets the time the stage settles after a move, in seconds.</summary>
        int? StageSettlingTime { get; set; }

        /// <summary>Gets or sets the final stage angle of the auto-eucentric function, in radians.</summary>
        double? FinalStageAngle { get; set; }

        double? MaximumZHeightDeviation { get; set; }

        FocusPoint? GetFocusPoint(int index);

        void StoreFocusPointAtCurrentStagePosition(int index);

        void RemoveFocusPoint(int index);

        void UpdateZHeight();

        void ReadFromMicroscopeState();

        void WriteToMicroscopeState();
    }

    public interface ITileSetModelTemEftem : ITemTileSetModel
    {
        event EventHandler CameraChanged;

        event EventHandler MagnificationChanged;

        event EventHandler ResolutionChanged;

        event EventHandler ExposureTimeChanged;

        event EventHandler FocusingParametersChanged;

        IEnumerable<ICameraModel> AvailableCameras { get; }

        ICameraModel Camera { get; set; }

        IEnumerable<MagnificationTem> AvailableMagnifications { get; }

        double? Magnification { get; }

        MagnificationModeTem? MagnificationMode { get; }

        IEnumerable<ProbeModeTem> AvailableProbeModes { get; }

        ProbeModeTem? ProbeMode { get; set; }

        IList<IAperture> AvailableC2Values { get; }

        double? SelectedC2Diameter { get; set; }

        double? Intensity { get; }

        double? IlluminatedArea { get; }

        double? ExposureTime { get; set; }

        ScanResolution? Resolution { get; set; }

        double? Focus { get; }

        double? Defocus { get; set; }

        FocusAdjustmentMethod? AutoFocusFocusMethod { get; set; }

        IEnumerable<FocusAdjustmentMethod> AvailableAutoFocusFocusMethods { get; }

        double? DesiredDefocus { get; set; }

        double? IterateToDefocus { get; set; }

        bool? UseAutoStigmate { get; set; }

        bool? UseThreeImageMethod { get; set; }

        bool UseImageFilteringForFocus { get; set; }

        bool UseImageFilteringForEucentric { get; set; }

        void SetMagnification(MagnificationModeTem mode, double magnification);
    }

    public interface ITileSetModelTem : ITileSetModelTemEftem
    {
    }

    public interface ITileSetModelEftem : ITileSetModelTemEftem
    {
        event EventHandler EnergyFilterParametersChanged;

        bool UseEnergyFilterSlit { get; set; }

        /// <summary>Gets or sets the slit width in eV.</summary>
        double EnergyFilterSlitWidth { get; set; }

        Tuple<double, double> EnergyFilterSlitWidthRange { get; }
    }

    public interface ITileSetModelStem : ITemTileSetModel
    {
        event EventHandler ScanRotationChanged;

        event EventHandler FocussingParametersChanged;

        event EventHandler DwellTimeChanged;

        event EventHandler StemMagnificationModeChanged;

        event EventHandler ScanFieldOfViewChanged;

        event EventHandler StemMagnificationChanged;

        event EventHandler ScanResolutionChanged;

        event EventHandler DetectorParametersChanged;

        event EventHandler DefaultStemDetectorChanged;

        IDictionary<string, IStemDetectorParameters> StemDetectorParameters { get; }

        string DefaultStemDetectorName { get; set; }

        bool IsDpcModeAvailable { get; }

        bool IsDpcModeEnabled { get; set; }

        bool? EdsAcquisitionEnabled { get; set; }

        double? CameraLength { get; set; }

        Angle? BeamConvergenceAngle { get; }

        BeamConvergenceAngleRange? BeamConvergenceAngleRange { get; }

        /// <summary>Gets or sets the dwell time in seconds.</summary>
        double? DwellTime { get; set; }

        Angle? ScanRotation { get; set; }

        /// <summary>Gets or sets the scan field of view in meters.</summary>
        double? ScanFieldOfView { get; set; }

        double? StemMagnification { get; }

        IEnumerable<MagnificationModeStem> AvailableMagnificationModeStems { get; }

        MagnificationModeStem? StemMagnificationMode { get; set; }

        ScanResolution? ScanResolution { get; set; }

        TimeSpan FrameTime { get; }

        double? IntensityFocus { get; }

        double? IntensityLens { get; }

        double? ObjectiveFocus { get; }

        bool? AutoFocusFineSearchOnly { get; set; }

        double? AutoFocusCoarseStep { get; set; }

        double? AutoFocusFineStep { get; set; }

        int? AutoFocusNumberOfSteps { get; set; }

        double? AutoFocusDwellTime { get; set; }

        void GetDwellTimeMinMax(out double minimum, out double maximum);

        double GetMaximumFullScanFieldOfView(MagnificationModeStem mode);

        double GetMinimumFullScanFieldOfView(MagnificationModeStem mode);

        void UnregisterEvents();
    }
}
