// Stand-in for the plug-in back end's tile-set models: hold a tile set's parameters, raise their change events, read them from and write them to the microscope.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Maps.Plugins.Interfaces;
using Rendario.Applications.AutoFunctions.Datamodel;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.AutoFunctions;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager
{
    public abstract class TileSetModelBase : ITemTileSetModel
    {
        private readonly FocusPoint?[] focusPoints = new FocusPoint?[3];
        private bool? digitalCorrectionEnabled = true;
        private FocusMethod focusMethod = FocusMethod.FixedFocusAndStageZ;
        private uint? spotSize;

        /// <param name="settings">The application settings whose default auto-function parameters of the mode the tile set starts with.</param>
        protected TileSetModelBase(InstrumentMode instrumentMode, Microscope microscope, TemMicroscopeManager microscopeManager, ITileLayer tileLayer, TemAppSettings settings)
        {
            InstrumentMode = instrumentMode;
            Microscope = microscope;
            MicroscopeManager = microscopeManager;
            TileLayer = tileLayer;
            var eucentric = instrumentMode == InstrumentMode.Stem ? settings.DefaultAutoEucentricParametersStem
                : instrumentMode == InstrumentMode.Eftem ? settings.DefaultAutoEucentricParametersEftem : settings.DefaultAutoEucentricParametersTem;
            FinalStageAngle = eucentric.FinalStageAngle;
            MaximumZHeightDeviation = eucentric.MaximumZHeightDeviation;
        }

        public event EventHandler DigitalCorrectionEnabledChanged;

        public event EventHandler OpticsParametersChanged;

        public InstrumentMode InstrumentMode { get; }

        public IAutoFunctionsContainer AutoFunctionsContainer { get; } = new AutoFunctionsContainer();

        public abstract double PixelSize { get; }

        public Length TotalVfw => Length.FromMeters(TileLayer.TileVfw.Meters * (TileLayer.Rows - ((TileLayer.Rows - 1) * TileLayer.VerticalOverlap)));

        public List<ScanResolution> AvailableResolutions { get; } = new List<ScanResolution> { new ScanResolution(1024, 1024), new ScanResolution(2048, 2048), new ScanResolution(4096, 4096) };

        IEnumerable<ScanResolution> ITemTileSetModel.AvailableResolutions => AvailableResolutions;

        public bool? DigitalCorrectionEnabled
        {
            get => digitalCorrectionEnabled;
            set => Set(ref digitalCorrectionEnabled, value, DigitalCorrectionEnabledChanged);
        }

        public bool? TilingCorrectionEnabled { get; set; } = false;

        public IEnumerable<FocusMethod> AvailableFocusMethods { get; } = new[] { FocusMethod.Unspecified, FocusMethod.FixedFocusAndStageZ, FocusMethod.InterpolatedFocusAndStageZ, FocusMethod.SharpnessMetric };

        public FocusMethod FocusMethod
        {
            get => focusMethod;
            set
            {
                focusMethod = value;
                OnFocusingParametersChanged();
            }
        }

        public IEnumerable<uint> AvailableSpotSizes { get; } = new uint[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 };

        public uint? SpotSize
        {
            get => spotSize;
            set
            {
                spotSize = value;
                OnOpticsParametersChanged();
            }
        }

        public CondenserMode CondenserMode { get; set; }

        public double? ObjectiveExcitation { get; protected set; }

        public double? StageZ { get; set; }

        public int? StageSettlingTime { get; set; } = 2;

        public double? FinalStageAngle { get; set; }

        public double? MaximumZHeightDeviation { get; set; }

        protected Microscope Microscope { get; }

        protected TemMicroscopeManager MicroscopeManager { get; }

        protected ITileLayer TileLayer { get; }

        public FocusPoint? GetFocusPoint(int index) => focusPoints[index];

        public void StoreFocusPointAtCurrentStagePosition(int index)
        {
            var stage = MicroscopeManager.CurrentStagePosition;
            focusPoints[index] = new FocusPoint(new PointF((float)stage.X, (float)stage.Y), stage.Z);
            OnFocusingParametersChanged();
        }

        public void RemoveFocusPoint(int index)
        {
            focusPoints[index] = null;
            OnFocusingParametersChanged();
        }

        public void UpdateZHeight()
        {
            StageZ = MicroscopeManager.CurrentStagePosition.Z;
            OnFocusingParametersChanged();
        }

        public virtual void ReadFromMicroscopeState()
        {
            SpotSize = MicroscopeManager.SpotSize;
            StageZ = MicroscopeManager.CurrentStagePosition.Z;
            OnFocusingParametersChanged();
        }

        public virtual void WriteToMicroscopeState()
        {
            Microscope.InstrumentMode = InstrumentMode;
            MicroscopeManager.SpotSize = SpotSize ?? MicroscopeManager.SpotSize;
            var stage = MicroscopeManager.CurrentStagePosition;
            MicroscopeManager.CurrentStagePosition = new StagePosition(stage.X, stage.Y, StageZ ?? stage.Z);
        }

        protected abstract void OnFocusingParametersChanged();

        protected void OnOpticsParametersChanged() => OpticsParametersChanged?.Invoke(this, EventArgs.Empty);

        protected void Set<T>(ref T field, T value, EventHandler changed)
        {
            field = value;
            changed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>The model of a TEM or EFTEM tile set.</summary>
    public class TileSetModelTemEftem : TileSetModelBase, ITileSetModelTem, ITileSetModelEftem
    {
        private ICameraModel camera;
        private double? magnification;
        private MagnificationModeTem? magnificationMode;
        private ProbeModeTem? probeMode = ProbeModeTem.Microprobe;
        private double? selectedC2Diameter;
        private double? exposureTime = 1;
        private ScanResolution? resolution = new ScanResolution(1024, 1024);
        private double? defocus = 0;
        private bool useEnergyFilterSlit;
        private double energyFilterSlitWidth = 10;

        public TileSetModelTemEftem(InstrumentMode instrumentMode, Microscope microscope, TemMicroscopeManager microscopeManager, ITileLayer tileLayer, TemAppSettings settings, params ICameraModel[] cameras)
            : base(instrumentMode, microscope, microscopeManager, tileLayer, settings)
        {
            AvailableCameras = cameras;
            camera = cameras.FirstOrDefault(c => c.IsSelected) ?? cameras.FirstOrDefault();
            var focus = instrumentMode == InstrumentMode.Eftem ? settings.DefaultAutoFocusParametersEftem : settings.DefaultAutoFocusParametersTem;
            AutoFocusFocusMethod = focus.FocusMethod;
            DesiredDefocus = focus.DesiredDefocus;
            IterateToDefocus = focus.IterateToDefocus;
            UseAutoStigmate = focus.UseAutoStigmate;
            UseThreeImageMethod = focus.UseThreeImageMethod;
        }

        public event EventHandler CameraChanged;

        public event EventHandler MagnificationChanged;

        public event EventHandler ResolutionChanged;

        public event EventHandler ExposureTimeChanged;

        public event EventHandler FocusingParametersChanged;

        public event EventHandler EnergyFilterParametersChanged;

        public override double PixelSize => TileLayer.TileHfw.Meters / (Resolution?.Width ?? TileLayer.TilePixelWidth);

        public IEnumerable<ICameraModel> AvailableCameras { get; }

        public ICameraModel Camera
        {
            get => camera;
            set
            {
                foreach (var available in AvailableCameras.OfType<CameraModel>())
                {
                    available.IsSelected = available == value;
                }

                Set(ref camera, value, CameraChanged);
            }
        }

        /// <summary>Gets the magnifications of the microscope's table for the tile set's camera.</summary>
        public IEnumerable<MagnificationTem> AvailableMagnifications => MicroscopeManager.GetMagnificationsForCamera(Camera?.CameraName);

        public double? Magnification => magnification;

        public MagnificationModeTem? MagnificationMode => magnificationMode;

        public IEnumerable<ProbeModeTem> AvailableProbeModes { get; } = new[] { ProbeModeTem.Microprobe, ProbeModeTem.Nanoprobe };

        public ProbeModeTem? ProbeMode
        {
            get => probeMode;
            set
            {
                probeMode = value;
                OnOpticsParametersChanged();
            }
        }

        public IList<IAperture> AvailableC2Values { get; } = new List<IAperture> { new Aperture(0), new Aperture(50), new Aperture(100) };

        public double? SelectedC2Diameter
        {
            get => selectedC2Diameter;
            set
            {
                selectedC2Diameter = value;
                OnOpticsParametersChanged();
            }
        }

        public double? Intensity { get; private set; }

        public double? IlluminatedArea { get; private set; }

        public double? ExposureTime
        {
            get => exposureTime;
            set => Set(ref exposureTime, value, ExposureTimeChanged);
        }

        public ScanResolution? Resolution
        {
            get => resolution;
            set => Set(ref resolution, value, ResolutionChanged);
        }

        public double? Focus { get; private set; }

        public double? Defocus
        {
            get => defocus;
            set => Set(ref defocus, value, FocusingParametersChanged);
        }

        public FocusAdjustmentMethod? AutoFocusFocusMethod { get; set; }

        public IEnumerable<FocusAdjustmentMethod> AvailableAutoFocusFocusMethods { get; } = new[] { FocusAdjustmentMethod.Defocus, FocusAdjustmentMethod.AxialProjection, FocusAdjustmentMethod.SigmaBased };

        public double? DesiredDefocus { get; set; }

        public double? IterateToDefocus { get; set; }

        public bool? UseAutoStigmate { get; set; }

        public bool? UseThreeImageMethod { get; set; }

        public bool UseImageFilteringForFocus { get; set; }

        public bool UseImageFilteringForEucentric { get; set; }

        public bool UseEnergyFilterSlit
        {
            get => useEnergyFilterSlit;
            set => Set(ref useEnergyFilterSlit, value, EnergyFilterParametersChanged);
        }

        public double EnergyFilterSlitWidth
        {
            get => energyFilterSlitWidth;
            set => Set(ref energyFilterSlitWidth, value, EnergyFilterParametersChanged);
        }

        public Tuple<double, double> EnergyFilterSlitWidthRange { get; } = Tuple.Create(1.0, 100.0);

        public void SetMagnification(MagnificationModeTem mode, double value)
        {
            magnificationMode = mode;
            Set(ref magnification, value, MagnificationChanged);
        }

        public override void ReadFromMicroscopeState()
        {
            var acquisition = InstrumentMode == InstrumentMode.Eftem ? Microscope.AcquisitionEftem : Microscope.AcquisitionTem;
            Camera = AvailableCameras.FirstOrDefault(c => c.CameraName == acquisition.CurrentCamera) ?? Camera;
            if (acquisition.CurrentMagnification != null)
            {
                SetMagnification(acquisition.CurrentMagnification.MagnificationMode, acquisition.CurrentMagnification.MagnificationValue);
            }

            Intensity = MicroscopeManager.Intensity;
            IlluminatedArea = MicroscopeManager.IlluminatedArea;
            Focus = MicroscopeManager.Focus;
            defocus = MicroscopeManager.Defocus;
            ProbeMode = MicroscopeManager.ProbeMode;
            SelectedC2Diameter = MicroscopeManager.C2ApertureDiameter;
            UseEnergyFilterSlit = MicroscopeManager.EnergyFilterSlitInserted;
            EnergyFilterSlitWidth = MicroscopeManager.EnergyFilterSlitWidth;
            base.ReadFromMicroscopeState();
        }

        public override void WriteToMicroscopeState()
        {
            base.WriteToMicroscopeState();
            var acquisition = (AcquisitionTem)(InstrumentMode == InstrumentMode.Eftem ? Microscope.AcquisitionEftem : Microscope.AcquisitionTem);
            acquisition.CurrentCamera = Camera?.CameraName;
            if (Magnification != null && MagnificationMode != null)
            {
                acquisition.CurrentMagnification = AvailableMagnifications.FirstOrDefault(m => m.Equals(MagnificationMode.Value, Magnification.Value)) ?? acquisition.CurrentMagnification;
            }

            MicroscopeManager.Defocus = Defocus;
            MicroscopeManager.ProbeMode = ProbeMode ?? MicroscopeManager.ProbeMode;
            MicroscopeManager.C2ApertureDiameter = SelectedC2Diameter ?? MicroscopeManager.C2ApertureDiameter;
            MicroscopeManager.EnergyFilterSlitInserted = UseEnergyFilterSlit;
            MicroscopeManager.EnergyFilterSlitWidth = EnergyFilterSlitWidth;
        }

        protected override void OnFocusingParametersChanged() => FocusingParametersChanged?.Invoke(this, EventArgs.Empty);
    }
}

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager
{
    /// <summary>The model of a STEM tile set.</summary>
    public class TileSetModelStem : TileSetModelBase, ITileSetModelStem
    {
        private string defaultStemDetectorName;
        private double? dwellTime = 1e-6;
        private Angle? scanRotation = Angle.FromRadians(0);
        private double? scanFieldOfView = 10e-6;
        private MagnificationModeStem? stemMagnificationMode = MagnificationModeStem.HighMag;
        private ScanResolution? scanResolution = new ScanResolution(1024, 1024);

        public TileSetModelStem(Microscope microscope, TemMicroscopeManager microscopeManager, ITileLayer tileLayer, TemAppSettings settings, params string[] detectorNames)
            : base(InstrumentMode.Stem, microscope, microscopeManager, tileLayer, settings)
        {
            var focus = settings.DefaultAutoFocusParametersStem;
            AutoFocusFineSearchOnly = focus.FineSearchOnly;
            AutoFocusCoarseStep = focus.CoarseStep;
            AutoFocusFineStep = focus.FineStep;
            AutoFocusNumberOfSteps = focus.NumberOfSteps;
            AutoFocusDwellTime = focus.DwellTime;
            StemDetectorParameters = detectorNames.ToDictionary(name => name, name => (IStemDetectorParameters)new StemDetectorParameters());
            foreach (var detector in StemDetectorParameters.Values)
            {
                detector.PropertyChanged += OnDetectorPropertyChanged;
            }

            defaultStemDetectorName = detectorNames.FirstOrDefault();
        }

        public event EventHandler ScanRotationChanged;

        public event EventHandler FocussingParametersChanged;

        public event EventHandler DwellTimeChanged;

        public event EventHandler StemMagnificationModeChanged;

        public event EventHandler ScanFieldOfViewChanged;

        public event EventHandler StemMagnificationChanged;

        public event EventHandler ScanResolutionChanged;

        public event EventHandler DetectorParametersChanged;

        public event EventHandler DefaultStemDetectorChanged;

        public IDictionary<string, IStemDetectorParameters> StemDetectorParameters { get; }

        public string DefaultStemDetectorName
        {
            get => defaultStemDetectorName;
            set => Set(ref defaultStemDetectorName, value, DefaultStemDetectorChanged);
        }

        public bool IsDpcModeAvailable { get; set; }

        public bool IsDpcModeEnabled { get; set; }

        public bool? EdsAcquisitionEnabled { get; set; }

        public double? CameraLength { get; set; } = 0.1;

        public Angle? BeamConvergenceAngle { get; set; } = Angle.FromRadians(0.01);

        public BeamConvergenceAngleRange? BeamConvergenceAngleRange { get; set; } = new BeamConvergenceAngleRange(0.005, 0.03);

        public double? DwellTime
        {
            get => dwellTime;
            set => Set(ref dwellTime, value, DwellTimeChanged);
        }

        public Angle? ScanRotation
        {
            get => scanRotation;
            set => Set(ref scanRotation, value, ScanRotationChanged);
        }

        public double? ScanFieldOfView
        {
            get => scanFieldOfView;
            set
            {
                Set(ref scanFieldOfView, value, ScanFieldOfViewChanged);
                StemMagnificationChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Gets the magnification on a 10 cm wide display.</summary>
        public double? StemMagnification => 0.1 / ScanFieldOfView;

        public IEnumerable<MagnificationModeStem> AvailableMagnificationModeStems { get; } = new[] { MagnificationModeStem.LowMag, MagnificationModeStem.HighMag };

        public MagnificationModeStem? StemMagnificationMode
        {
            get => stemMagnificationMode;
            set => Set(ref stemMagnificationMode, value, StemMagnificationModeChanged);
        }

        public ScanResolution? ScanResolution
        {
            get => scanResolution;
            set => Set(ref scanResolution, value, ScanResolutionChanged);
        }

        public TimeSpan FrameTime => TimeSpan.FromSeconds((DwellTime ?? 0) * (ScanResolution?.Width ?? 0) * (ScanResolution?.Height ?? 0));

        public double? IntensityFocus { get; private set; }

        public double? IntensityLens { get; private set; }

        public double? ObjectiveFocus { get; private set; }

        public bool? AutoFocusFineSearchOnly { get; set; }

        public double? AutoFocusCoarseStep { get; set; }

        public double? AutoFocusFineStep { get; set; }

        public int? AutoFocusNumberOfSteps { get; set; }

        public double? AutoFocusDwellTime { get; set; }

        public override double PixelSize => (ScanFieldOfView ?? 0) / (ScanResolution?.Width ?? 1);

        /// <summary>Gets or sets the dwell-time range of the scan generator, in seconds.</summary>
        public (double Minimum, double Maximum) DwellTimeRange { get; set; } = (1e-7, 1e-3);

        /// <summary>Gets the full-scan field-of-view range of each magnification mode, in meters.</summary>
        public Dictionary<MagnificationModeStem, (double Minimum, double Maximum)> FieldOfViewRanges { get; } = new Dictionary<MagnificationModeStem, (double, double)>
        {
            [MagnificationModeStem.LowMag] = (1e-6, 2e-3),
            [MagnificationModeStem.HighMag] = (1e-9, 2e-5),
        };

        /// <summary>Gets the size of a pixel of the tile layer, in meters.</summary>
        public static double GetPixelSize(ITileLayer tileLayer) => tileLayer.TileHfw.Meters / tileLayer.TilePixelWidth;

        public void GetDwellTimeMinMax(out double minimum, out double maximum) => (minimum, maximum) = DwellTimeRange;

        public double GetMaximumFullScanFieldOfView(MagnificationModeStem mode) => FieldOfViewRanges[mode].Maximum;

        public double GetMinimumFullScanFieldOfView(MagnificationModeStem mode) => FieldOfViewRanges[mode].Minimum;

        public void UnregisterEvents()
        {
            foreach (var detector in StemDetectorParameters.Values)
            {
                detector.PropertyChanged -= OnDetectorPropertyChanged;
            }
        }

        public override void ReadFromMicroscopeState()
        {
            ScanFieldOfView = MicroscopeManager.Hfw;
            ScanRotation = Angle.FromRadians(MicroscopeManager.ScanRotation.RawValue);
            ObjectiveFocus = MicroscopeManager.Focus;
            StemMagnificationMode = MicroscopeManager.StemMagnificationMode;
            CameraLength = MicroscopeManager.CameraLength;
            base.ReadFromMicroscopeState();
        }

        public override void WriteToMicroscopeState()
        {
            base.WriteToMicroscopeState();
            MicroscopeManager.Hfw = ScanFieldOfView ?? MicroscopeManager.Hfw;
            MicroscopeManager.ScanRotation = new Rendario.Types.Angle((ScanRotation ?? Angle.FromRadians(0)).Radians, Rendario.Types.AngleUnit.Radians);
            MicroscopeManager.StemMagnificationMode = StemMagnificationMode ?? MicroscopeManager.StemMagnificationMode;
            MicroscopeManager.CameraLength = CameraLength ?? MicroscopeManager.CameraLength;
        }

        protected override void OnFocusingParametersChanged() => FocussingParametersChanged?.Invoke(this, EventArgs.Empty);

        private void OnDetectorPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) => DetectorParametersChanged?.Invoke(this, EventArgs.Empty);
    }
}
