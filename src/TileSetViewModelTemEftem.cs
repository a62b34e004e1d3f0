/*
 * Backs the settings panel of an energy-filtered TEM tile set: its properties read and write an
 * ITileSetModelTem, and that model's change events become property-change notifications for the
 * view. The constructor subscribes to the model, microscope, grid detection, job director, lock
 * and template services, builds the auto-function child view models, then calls UpdateState and
 * registers validation rules; Dispose removes most of those subscriptions. UpdateState decides
 * whether the instrument is connected, in the tile set's mode and free of locks and acquisition
 * jobs, and posts the resulting CanExecute flags through the dispatcher. Focus points 0 to 2 are
 * toggled on the model and drawn in the viewer while the focus method is Interpolated.
 */
using Rendario.Applications.AutoFunctions.Datamodel;
using Rendario.Applications.Common.Omp.Interface;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.TEM.Manager;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.AutoFunctions;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;
using Rendario.Applications.Perseus.Plugin.TEM.ViewModels.AutoFunctions;
using Rendario.Applications.Perseus.Plugin.TEM.ViewModels.Properties;
using Rendario.Types;
using InstrumentMode = Rendario.Applications.Common.Omp.Interface.InstrumentMode;
using Length = Rendario.Types.Length;
using Maps.Common.Extensions;
using Maps.Common.PerseusBase;
using Maps.Plugins.DataTypes;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Services;
using Maps.Plugins.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Linq.Expressions;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.Helper;
using Maps.Plugins.Interfaces.Services.DialogFactoryService;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog.Contents;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    public partial class TileSetViewModelTemEftem : TileSetAutoFunctionsViewModel
    {
        /// <summary>
        /// Upper defocus bound of +0.01 m (10 mm); it is the Max of defocusLimits, which the
        /// Defocus validation rule checks against.
        /// </summary>
        private static readonly Length LengthMax = new Length(+0.01, LinearUnit.Meters);
        /// <summary>
        /// Lower defocus bound of -0.01 m, so a valid defocus lies in the closed range -0.01 m to
        /// +0.01 m.
        /// </summary>
        private static readonly Length LengthMin = new Length(-0.01, LinearUnit.Meters);
        private readonly ISystemLockService systemLockService;
        private readonly IDispatcherService dispatcherService;
        private readonly IViewerObjectsService viewerObjectsService;
        private readonly IDialogFactoryService dialogFactoryService;
        private readonly IJobDirector jobDirector;
        private readonly Manager.MicroscopeAbstraction.IMicroscope microscope;
        private readonly IGridDetectionService gridDetectionService;
        private readonly ITileSetModelTem tileSetModel;
        /// <summary>
        /// Fallback returned by SelectedCamera when no entry in AvailableCameras is selected; it is
        /// built once from the model's camera at construction and is not refreshed afterwards.
        /// </summary>
        private readonly CameraViewModel unavailableCamera;
        private readonly IInstrumentConfigurationModel instrumentConfigurationModel;
        private readonly IBackgroundRunnable backgroundTask;
        private readonly ITemMicroscopeManager microscopeManager;
        private readonly IAutoFunctionsDefaultTemplatesModel autoFunctionsDefaultTemplatesModel;
        private readonly ITileSetTemplatesService tileSetTemplatesService;

        /// <summary>
        /// Label text for the first focus-point toggle button, set by SetPointsVisibility to either
        /// "Set Focus 1" or "Delete Focus 1".
        /// </summary>
        private string toggleButtonSetFocus1Content;
        private string toggleButtonSetFocus2Content;
        private string toggleButtonSetFocus3Content;
        /// <summary>
        /// Progress dialog shown while parameters are written to the microscope; null means no
        /// dialog is open, and it is only read or changed under workLock.
        /// </summary>
        private IProgressDialogViewModel<IProgressContentViewModel> workDlg;
        /// <summary>
        /// Closed range for Defocus, used by its validation rule and formatted into that rule's
        /// error message.
        /// </summary>
        private readonly Limits<Length> defocusLimits = new Limits<Length>
        {
            Max = LengthMax,
            Min = LengthMin
        };
        /// <summary>
        /// Exposure time held here and returned when the model has no exposure time; it starts at 0
        /// s and is replaced by every assignment to ExposureTime.
        /// </summary>
        private Dwell exposureTime = new Dwell(0, TimeUnit.Seconds);

        /// <summary>
        /// Guards workDlg so that ShowWriteToMessage and CloseWriteToMessage running on different
        /// threads cannot open two dialogs or close one twice.
        /// </summary>
        private readonly object workLock = new object();

        /// <summary>
        /// Draws the focus-interpolation points in the viewer; Dispose sets it to null, after which
        /// every ?. call on it does nothing.
        /// </summary>
        private Interpolation interpolation = new Interpolation();

        /// <summary>
        /// Wires the view model to its model and services. Order matters: every field read by
        /// UpdateState (configuration model, lock service, job director, grid mask view model) is
        /// assigned before UpdateState is called, and the rules are added last.
        /// gridDetectionService, jobDirector and systemLockService are dereferenced without a null
        /// check, so they must be non-null; microscope, microscopeManager and the templates model
        /// may be null.
        /// </summary>
        public TileSetViewModelTemEftem(
            ITileSetModelTem tileSetModel,
            ITemMicroscopeManager microscopeManager,
            Manager.MicroscopeAbstraction.IMicroscope microscope,
            IServiceLocator serviceFactory,
            ITileLayer tileLayer,
            ITileLayerLimits tileLayerLimits,
            IGridDetectionService gridDetectionService,
            IDispatcherService dispatcherService,
            IViewerObjectsService viewerObjectsService,
            IInstrumentConfigurationModel instrumentConfigurationModel,
            Maps.Common.PerseusBase.IJobDirector jobDirector,
            ISystemLockService systemLockService,
            IDialogFactoryService dialogFactoryService,
            ILayersManagerService layersManagerService,
            IBackgroundRunnable backgroundTask,
            IWorkflowService workflowService,
            IAutoFunctionsDefaultTemplatesModel autoFunctionsDefaultTemplatesModel,
            ITileSetTemplatesService tileSetTemplatesService) :
            base(tileSetModel.AutoFunctionsContainer, serviceFactory, microscopeManager, tileLayer, tileLayerLimits, workflowService)
        {
            this.tileSetModel = tileSetModel;
            this.tileSetTemplatesService = tileSetTemplatesService;
            // The camera list is sorted by name once here; later changes to the model's camera set
            // do not rebuild it.
            AvailableCameras = CameraViewModelFactory.Create(tileSetModel.AvailableCameras)
                .OrderBy(vm => vm.CameraName).ToArray();

            unavailableCamera = CameraViewModelFactory.Create(tileSetModel.Camera);

            this.tileSetModel.CameraChanged += OnCameraChanged;
            this.tileSetModel.MagnificationChanged += OnMagnificationChanged;
            this.tileSetModel.ResolutionChanged += OnResolutionChanged;
            this.tileSetModel.ExposureTimeChanged += OnExposureTimeChanged;
            this.tileSetModel.OpticsParametersChanged += OnOpticsParametersChanged;
            this.tileSetModel.FocusingParametersChanged += OnFocusingParametersChanged;
            this.tileSetModel.DigitalCorrectionEnabledChanged += OnDigitalCorrectionChanged;

            this.microscope = microscope;
            // The instrument-mode subscription is skipped when no microscope is supplied, so mode
            // changes then only reach UpdateState through the other events.
            if (microscope != null)
            {
                microscope.InstrumentModeChanged += OnInstrumentModeChanged;
            }

            this.instrumentConfigurationModel = instrumentConfigurationModel;

            this.systemLockService = systemLockService;

            this.dispatcherService = dispatcherService;

            this.viewerObjectsService = viewerObjectsService;

            this.dialogFactoryService = dialogFactoryService;

            this.autoFunctionsDefaultTemplatesModel = autoFunctionsDefaultTemplatesModel;

            if (autoFunctionsDefaultTemplatesModel != null)
            {
                autoFunctionsDefaultTemplatesModel.SelectedDefaultAutoFunctionTemplatesChanged += AutoFunctionsDefaultTemplatesModel_OnSelectedTemplatesChanged;
            }

            this.microscopeManager = microscopeManager;
            if (microscopeManager != null)
            {
                microscopeManager.WriteToMicroscope += MicroscopeManager_WriteToMicroscope;
            }

            // Needs tileSetModel already assigned; it may set the model's FocusMethod to AutoFocus
            // before any focus-related state is computed.
            PopulateAutoFunctions();

            this.gridDetectionService = gridDetectionService;
            // Grid layer changes and lock changes both go through OnStateChanged, which simply
            // recomputes UpdateState.
            gridDetectionService.GridTileLayersChanged += OnStateChanged;

            GridMaskSelectionVm = new GridMaskViewModel(gridDetectionService, layersManagerService);

            this.jobDirector = jobDirector;
            // Job changes are routed through Debounce rather than calling UpdateState directly.
            jobDirector.CurrentJobChanged += JobDirector_CurrentJobChanged;
            jobDirector.QueuedJobsChanged += JobDirector_QueuedJobsChanged;
            jobDirector.StateChanged += JobDirector_StateChanged;

            this.backgroundTask = backgroundTask;
            this.systemLockService.IsLockedChanged += OnStateChanged;

            AcqParamsFromMicroscopeStateCommand = new RelayCommand(param => ReadAcqParamsFromMicroscopeState());
            AcqParamsToMicroscopeStateCommand = new RelayCommand(param => WriteAcqParamsToMicroscopeState());
            ToggleFocusPoint1Command = new RelayCommand(param => ToggleFocusPoint1());
            ToggleFocusPoint2Command = new RelayCommand(param => ToggleFocusPoint2());
            ToggleFocusPoint3Command = new RelayCommand(param => ToggleFocusPoint3());
            UpdateZHeightCommand = new RelayCommand(param => UpdateZHeight());

            // UpdateState is sealed in this class, so this call from the constructor cannot reach
            // an override in a subclass.
            UpdateState();

            CreateValidationRules();
        }

        /// <summary>
        /// Writes the acquisition parameters only when the manager asks for the Eftem mode;
        /// requests for every other instrument mode are ignored here.
        /// </summary>
        private void MicroscopeManager_WriteToMicroscope(object sender, EventArgs<InstrumentMode> e)
        {
            if (e.Data == InstrumentMode.Eftem)
            {
                WriteAcqParamsToMicroscopeState();
            }
        }

        public RelayCommand AcqParamsFromMicroscopeStateCommand { get; }

        public RelayCommand AcqParamsToMicroscopeStateCommand { get; }

        public RelayCommand ToggleFocusPoint1Command { get; }

        public RelayCommand ToggleFocusPoint2Command { get; }

        public RelayCommand ToggleFocusPoint3Command { get; }

        public RelayCommand UpdateZHeightCommand { get; }

        public GridMaskViewModel GridMaskSelectionVm { get; }

        /// <summary>
        /// Display text of the tile set's instrument mode, not the microscope's current mode.
        /// </summary>
        public string SelectedTileSetType => tileSetModel.InstrumentMode.ToDisplayString();

        public CameraViewModel[] AvailableCameras { get; }

        public IEnumerable<MagnificationTem> AvailableMagnifications => tileSetModel.AvailableMagnifications;

        public IEnumerable<ProbeModeTem> AvailableProbeModes => tileSetModel.AvailableProbeModes;

        public IEnumerable<FocusMethod> AvailableFocusMethods => tileSetModel.AvailableFocusMethods;

        public IEnumerable<uint> AvailableSpotSizes => tileSetModel.AvailableSpotSizes;

        /// <summary>
        /// Focus fields are editable for every focus method except Manual.
        /// </summary>
        public bool FocusingParametersEnabled => tileSetModel.FocusMethod != FocusMethod.Manual;

        /// <summary>
        /// Stage Z is editable for Measure and Interpolated, and for AutoFocus unless the autofocus
        /// adjustment uses Defocus; Manual always disables it. Example: AutoFocus with adjustment
        /// method Defocus gives false.
        /// </summary>
        public bool StageZParameterEnabled =>
            tileSetModel.FocusMethod == FocusMethod.Measure ||
            tileSetModel.FocusMethod == FocusMethod.Interpolated ||
            (tileSetModel.FocusMethod == FocusMethod.AutoFocus && tileSetModel.AutoFocusFocusMethod !=
             FocusAdjustmentMethod.Defocus);

        /// <summary>
        /// A focus point counts as set only when it exists and also has a position; the three
        /// properties check indices 0, 1 and 2.
        /// </summary>
        public bool FocusPoint1Set => tileSetModel.GetFocusPoint(0)?.Position != null;

        public bool FocusPoint2Set => tileSetModel.GetFocusPoint(1)?.Position != null;

        public bool FocusPoint3Set => tileSetModel.GetFocusPoint(2)?.Position != null;

        public bool InterpolatedFocusOptionsVisible => tileSetModel.FocusMethod == FocusMethod.Interpolated;

        public AutoFunctionViewModelBase AutoFocusViewModel { get; private set; }

        public AutoFunctionViewModelBase AutoEucentricViewModel { get; private set; }

        /// <summary>
        /// Combines the base class's total horizontal field width with the model's total vertical
        /// field width converted to the Rendario type.
        /// </summary>
        public SizeLength TotalArea =>
            new Rendario.Types.SizeLength(TotalHfw, tileSetModel.TotalVfw.ToRendarioType());

        public CameraViewModel SelectedCamera
        {
            // Returns the single selected camera; SingleOrDefault throws if more than one camera
            // view model is marked selected, and falls back to unavailableCamera when none is.
            get => AvailableCameras.SingleOrDefault(vm => vm.IsSelected) ?? unavailableCamera;
            // Only the camera model is changed here; the view is refreshed later when the model
            // raises CameraChanged.
            set => tileSetModel.Camera = GetCameraModel(value);
        }

        /// <summary>
        /// Matches by camera name; Single throws if no available camera, or more than one, has that
        /// name.
        /// </summary>
        private ICameraModel GetCameraModel(CameraViewModel cameraViewModel)
        {
            return tileSetModel.AvailableCameras.Single(m => m.CameraName == cameraViewModel.CameraName);
        }

        public uint? SelectedSpotSize
        {
            get => tileSetModel.SpotSize;
            set => tileSetModel.SpotSize = value;
        }

        public MagnificationTem Magnification
        {
            // Both the magnification value and its mode must be present, otherwise the getter
            // throws with a resource message.
            get
            {
                if (tileSetModel.Magnification == null)
                {
                    throw new InvalidOperationException(Resources
                        .TileSetViewModelTemEftem_Magnification_MagnificationRequired);
                }

                if (tileSetModel.MagnificationMode == null)
                {
                    throw new InvalidOperationException(Resources
                        .TileSetViewModelTemEftem_Magnification_MagnificationModeRequired);
                }

                // Looks up the available entry matching the model's mode and value, so the view
                // gets the same instance that appears in AvailableMagnifications.
                var magnification = tileSetModel.AvailableMagnifications.FirstOrDefault(temMag =>
                    temMag.Equals(tileSetModel.MagnificationMode.Value, tileSetModel.Magnification.Value));

                // When no available entry matches, a new MagnificationTem with -1 as its first
                // argument is built from the model's value and mode, so the getter still returns a
                // non-null object.
                return magnification ?? new MagnificationTem(-1, tileSetModel.Magnification.Value, tileSetModel.MagnificationMode.Value);
            }
            // The setter passes mode and value separately to the model, which raises
            // MagnificationChanged for the view to re-read.
            set => tileSetModel.SetMagnification(value.MagnificationMode, value.MagnificationValue);
        }

        public ProbeModeTem? SelectedProbeMode
        {
            get => tileSetModel.ProbeMode;
            set => tileSetModel.ProbeMode = value;
        }

        public Length TilePixelSize
        {
            // The model's pixel size is taken to be in meters.
            get => new Length(tileSetModel.PixelSize, LinearUnit.Meters);
        }

        public double? Intensity => tileSetModel.Intensity;

        /// <summary>
        /// Intensity is shown only in the Intensity condenser mode, and illuminated area only in
        /// Spot mode; any other mode hides both.
        /// </summary>
        public Visibility IntensityVisibility =>
            (tileSetModel.CondenserMode == Manager.MicroscopeAbstraction.CondenserMode.Intensity) ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Null when the model has no illuminated area, otherwise that raw value in meters.
        /// </summary>
        public Length IlluminatedArea => tileSetModel.IlluminatedArea == null
            ? null
            : new Length(tileSetModel.IlluminatedArea.Value, LinearUnit.Meters);

        public Visibility IlluminatedAreaVisibility =>
            (tileSetModel.CondenserMode == Manager.MicroscopeAbstraction.CondenserMode.Spot) ? Visibility.Visible : Visibility.Collapsed;

        public Dwell ExposureTime
        {
            // Falls back to the locally held exposure time when the model (or its exposure time)
            // is null, so a previously typed value stays visible.
            get => tileSetModel?.ExposureTime == null
                ? exposureTime
                : new Dwell(tileSetModel.ExposureTime.Value, TimeUnit.Seconds);
            set
            {
                // The value is kept locally even when null; only a non-null value is written to
                // the model, as its raw value.
                exposureTime = value;
                if (exposureTime != null)
                {
                    tileSetModel.ExposureTime = exposureTime.RawValue;
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Wraps the model's resolution for display; throws when the model has no resolution.
        /// </summary>
        public ScanResolutionDisplay Resolution
        {
            get
            {
                if (tileSetModel.Resolution == null)
                {
                    throw new InvalidOperationException(Resources
                        .TileSetViewModel_Resolution_ResolutionRequired);
                }

                return new ScanResolutionDisplay(tileSetModel.Resolution.Value);
            }
            // Only the underlying resolution goes back to the model.
            set => tileSetModel.Resolution = value.Resolution;
        }


        /// <summary>
        /// Built anew on every read, so the items are new wrapper objects each time.
        /// </summary>
        public IEnumerable<ScanResolutionDisplay> AvailableResolutions => tileSetModel.AvailableResolutions.Select(
            res => new ScanResolutionDisplay(res));


        /// <summary>
        /// True when any auto function of type Focus has a mode other than Off; a null
        /// auto-function list yields false through the == true comparison.
        /// </summary>
        public bool IsAutoFocusUsed =>
            tileSetModel.AutoFunctionsContainer.AutoFunctions?.Any(
                function => function.Definition.Type == AutoFunctionType.Focus &&
                            function.Settings.Mode != AutoFunctionMode.Off) == true;

        /// <summary>
        /// Same test as IsAutoFocusUsed, for the Eucentric auto function.
        /// </summary>
        public bool IsAutoEucentricUsed =>
            tileSetModel.AutoFunctionsContainer.AutoFunctions?.Any(
                function => function.Definition.Type == AutoFunctionType.Eucentric &&
                            function.Settings.Mode != AutoFunctionMode.Off) == true;

        /// <summary>
        /// The focus method is exchanged as its enum name so the view can bind a string.
        /// </summary>
        public string SelectedFocusMethod
        {
            get => tileSetModel.FocusMethod.ToString();
            set
            {
                // A name that parses becomes the new focus method.
                if (Enum.TryParse(value, out FocusMethod result))
                {
                    tileSetModel.FocusMethod = result;
                }
                else
                {
                    // An unparsable name leaves AutoFocus in place and turns any other method into
                    // Manual. Example: "xyz" with current method Measure gives Manual; with
                    // AutoFocus it stays AutoFocus.
                    if (tileSetModel.FocusMethod != FocusMethod.AutoFocus)
                    {
                        tileSetModel.FocusMethod = FocusMethod.Manual;
                    }
                }
            }
        }

        /// <summary>
        /// The tooltip depends only on whether an autofocus auto function is active, not on the
        /// selected focus method.
        /// </summary>
        public string FocusMethodTooltip => IsAutoFocusUsed
            ? Resources
                .TileSetViewModel_FocusMethodToolTip_FocusWillBeDeterminedByAutoFocusFunction
            : Resources
                .TileSetViewModel_FocusMethodToolTip_FocusMethodDefaultToolTip;

        public double? Focus => tileSetModel?.Focus;

        public double? ObjectiveExcitation => tileSetModel?.ObjectiveExcitation;

        /// <summary>
        /// Defocus is stored in the model as a raw value and shown as a Length in meters.
        /// </summary>
        public Length Defocus
        {
            get => tileSetModel?.Defocus == null
                ? null
                : new Length(tileSetModel.Defocus.Value, LinearUnit.Meters);
            set
            {
                // Clearing the field writes 0 to the model rather than null, whereas StageZ below
                // passes null through.
                tileSetModel.Defocus = value != null ? value.RawValue : 0;
                OnPropertyChanged();
            }
        }

        public Length StageZ
        {
            get => tileSetModel?.StageZ == null
                ? null
                : new Length(tileSetModel.StageZ.Value, LinearUnit.Meters);
            set
            {
                // A null length clears the model's stage Z.
                tileSetModel.StageZ = value?.RawValue;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Checked by the validation rule in CreateValidationRules, which requires a non-null value
        /// no larger than 30 while parameters are editable.
        /// </summary>
        public int? StageSettlingTime
        {
            get => tileSetModel.StageSettlingTime;
            set
            {
                tileSetModel.StageSettlingTime = value;
                OnPropertyChanged();
            }
        }

        public bool ImageCorrectionEnabled
        {
            get
            {
                // Digital correction must be known; a null value in the model makes the getter
                // throw.
                if (tileSetModel.DigitalCorrectionEnabled == null)
                {
                    throw new InvalidOperationException(Resources
                        .TileSetViewModelTemEftem_ImageCorrectionEnabled_DigitalCorrectionEnabledRequired);
                }

                return tileSetModel.DigitalCorrectionEnabled.Value;
            }
            set
            {
                // The model is written only when the value actually differs.
                if (tileSetModel.DigitalCorrectionEnabled != value)
                {
                    tileSetModel.DigitalCorrectionEnabled = value;
                }
            }
        }

        /// <summary>
        /// Each label setter is private and raises PropertyChanged; SetPointsVisibility is the only
        /// code here that sets them.
        /// </summary>
        public string ToggleButtonSetFocus1Content
        {
            get => toggleButtonSetFocus1Content;
            private set
            {
                toggleButtonSetFocus1Content = value;
                OnPropertyChanged();
            }
        }

        public string ToggleButtonSetFocus2Content
        {
            get => toggleButtonSetFocus2Content;
            private set
            {
                toggleButtonSetFocus2Content = value;
                OnPropertyChanged();
            }
        }

        public string ToggleButtonSetFocus3Content
        {
            get => toggleButtonSetFocus3Content;
            private set
            {
                toggleButtonSetFocus3Content = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This view model gives null for both pixel-size bounds.
        /// </summary>
        public override Length PixelSizeMax => null;
        public override Length PixelSizeMin => null;

        protected override void OnCurrentTileLayerPropertyChanged(string propertyName)
        {
            base.OnCurrentTileLayerPropertyChanged(propertyName);
            // Rows, columns, tile width and either overlap all change the total covered area, so
            // TotalArea is re-announced for each of them.
            if (propertyName.Equals("Rows") || propertyName.Equals("Columns")
                                            || propertyName.Equals("TileHfw")
                                            || propertyName.Equals("OverlapVertical")
                                            || propertyName.Equals("OverlapHorizontal"))
            {
                OnPropertyChanged(nameof(TotalArea));
            }
        }

        /// <summary>
        /// All three job-director events go to Debounce; none updates state directly.
        /// </summary>
        private void JobDirector_StateChanged(object sender, EventArgs e)
        {
            Debounce();
        }

        private void JobDirector_QueuedJobsChanged(object sender, EventArgs e)
        {
            Debounce();
        }

        private void JobDirector_CurrentJobChanged(object sender, CurrentJobChangedEventArgs e)
        {
            Debounce();
        }

        /// <summary>
        /// A camera change can alter the magnification and resolution lists, pixel size and field
        /// widths, so all of those are re-announced.
        /// </summary>
        private void OnCameraChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(SelectedCamera));
            OnPropertyChanged(nameof(Magnification));
            OnPropertyChanged(nameof(TilePixelSize));
            OnPropertyChanged(nameof(TileHfw));
            OnPropertyChanged(nameof(TotalArea));
            OnPropertyChanged(nameof(AvailableResolutions));
            OnPropertyChanged(nameof(AvailableMagnifications));
        }

        private void OnMagnificationChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(Magnification));
            OnPropertyChanged(nameof(TilePixelSize));
        }

        /// <summary>
        /// Resolution affects pixel size and the overlaps expressed in pixels, and state is
        /// recomputed as well.
        /// </summary>
        private void OnResolutionChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(Resolution));
            OnPropertyChanged(nameof(TilePixelSize));
            OnPropertyChanged(nameof(OverlapHorizontalPixels));
            OnPropertyChanged(nameof(OverlapVerticalPixels));
            UpdateState();
        }

        private void OnExposureTimeChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(ExposureTime));
        }

        /// <summary>
        /// Spot size, intensity, illuminated area, probe mode and the two visibilities all derive
        /// from the optics parameters.
        /// </summary>
        private void OnOpticsParametersChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(SelectedSpotSize));
            OnPropertyChanged(nameof(Intensity));
            OnPropertyChanged(nameof(IntensityVisibility));
            OnPropertyChanged(nameof(IlluminatedArea));
            OnPropertyChanged(nameof(IlluminatedAreaVisibility));
            OnPropertyChanged(nameof(SelectedProbeMode));
        }

        /// <summary>
        /// After the focus values are re-announced, the focus-point display is redrawn because the
        /// focus method may have switched to or from Interpolated.
        /// </summary>
        private void OnFocusingParametersChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(ObjectiveExcitation));
            OnPropertyChanged(nameof(Focus));
            OnPropertyChanged(nameof(Defocus));
            OnPropertyChanged(nameof(StageZ));
            OnPropertyChanged(nameof(InterpolatedFocusOptionsVisible));
            OnPropertyChanged(nameof(FocusingParametersEnabled));
            OnPropertyChanged(nameof(StageZParameterEnabled));
            SetPointsVisibility();
        }

        private void OnInstrumentModeChanged(object sender, EventArgs e)
        {
            UpdateState();
        }

        private void OnStateChanged(object sender, EventArgs e) => UpdateState();

        /// <summary>
        /// Digital correction changes tile width, pixel size and pixel overlaps, so these are
        /// re-announced together.
        /// </summary>
        private void OnDigitalCorrectionChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(ImageCorrectionEnabled));
            OnPropertyChanged(nameof(TileHfw));
            OnPropertyChanged(nameof(TilePixelSize));
            OnPropertyChanged(nameof(OverlapHorizontalPixels));
            OnPropertyChanged(nameof(OverlapVerticalPixels));
        }

        /// <summary>
        /// Changing the default templates re-announces the usage flags, which the template
        /// validation rules list as dependencies.
        /// </summary>
        private void AutoFunctionsDefaultTemplatesModel_OnSelectedTemplatesChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(IsAutoFocusUsed));
            OnPropertyChanged(nameof(IsAutoEucentricUsed));
        }

        /// <summary>
        /// Computes availability flags in layers: connectivity needs a connected instrument and an
        /// editable tile set; mode adds that the instrument's mode equals the tile set's mode; the
        /// from-microscope and focus-point commands also need CanEditAcquisitionParameters, while
        /// the to-microscope command instead needs no system lock and no running acquisition job.
        /// </summary>
        protected sealed override void UpdateState()
        {
            base.UpdateState();

            var canEditAcquisitionConnectivity = instrumentConfigurationModel.IsConnected &&
                                                 IsEditable;

            var canEditAcquisitionMode = canEditAcquisitionConnectivity &&
                                         instrumentConfigurationModel.InstrumentMode ==
                                         tileSetModel.InstrumentMode;

            var fromMicroscopeStateEnabled =
                canEditAcquisitionMode && CanEditAcquisitionParameters;

            var toMicroscopeStateEnabled =
                canEditAcquisitionMode &&
                !systemLockService.IsLocked &&
                !BackgroundTask.IsAcquisitionJobRunning(jobDirector);

            var canEditFocusPoints = canEditAcquisitionMode && CanEditAcquisitionParameters;

            // The flags are captured as locals and applied on the dispatcher asynchronously; when
            // dispatcherService is null no command state is updated.
            dispatcherService?.BeginInvoke(() =>
                AcqParamsFromMicroscopeStateCommand.SetCanExecute(fromMicroscopeStateEnabled));
            dispatcherService?.BeginInvoke(() =>
                AcqParamsToMicroscopeStateCommand.SetCanExecute(toMicroscopeStateEnabled));

            dispatcherService?.BeginInvoke(() => ToggleFocusPoint1Command.SetCanExecute(canEditFocusPoints));
            dispatcherService?.BeginInvoke(() => ToggleFocusPoint2Command.SetCanExecute(canEditFocusPoints));
            dispatcherService?.BeginInvoke(() => ToggleFocusPoint3Command.SetCanExecute(canEditFocusPoints));
            dispatcherService?.BeginInvoke(() => UpdateZHeightCommand.SetCanExecute(CanEditAcquisitionParameters));

            // Runs on the calling thread, unlike the command updates above.
            SetPointsVisibility();

            dispatcherService?.BeginInvoke(() =>
                GridMaskSelectionVm.UpdateGridMaskList(CurrentTileLayer, tileSetModel, CanEditAcquisitionParameters));
        }

        /// <summary>
        /// Detaches from the external sources that outlive this view model, mirroring the
        /// constructor's null checks, then hides the interpolation drawing before nulling it so
        /// later calls through interpolation do nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (microscopeManager != null)
            {
                microscopeManager.WriteToMicroscope -= MicroscopeManager_WriteToMicroscope;
            }

            if (microscope != null)
            {
                microscope.InstrumentModeChanged -= OnInstrumentModeChanged;
            }

            if (autoFunctionsDefaultTemplatesModel != null)
            {
                autoFunctionsDefaultTemplatesModel.SelectedDefaultAutoFunctionTemplatesChanged -= AutoFunctionsDefaultTemplatesModel_OnSelectedTemplatesChanged;
            }

            gridDetectionService.GridTileLayersChanged -= OnStateChanged;
            jobDirector.CurrentJobChanged -= JobDirector_CurrentJobChanged;
            jobDirector.QueuedJobsChanged -= JobDirector_QueuedJobsChanged;
            jobDirector.StateChanged -= JobDirector_StateChanged;
            systemLockService.IsLockedChanged -= OnStateChanged;

            interpolation?.HideFpInterpolation(viewerObjectsService);

            interpolation = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Registers the validation rules. Each rule passes automatically while acquisition
        /// parameters are not editable, so errors appear only when the user can act on them.
        /// </summary>
        private void CreateValidationRules()
        {
            Rules.Add(nameof(Defocus),
                () => string.Format(Resources
                    .TileSetViewModelTemEftem_CreateValidationRules_DefocusValueNotInValidRange,
                    defocusLimits),
                () =>
                {
                    // Defocus is checked only when the focus method is not Manual; a null defocus
                    // then fails. Example: -0.02 m is below -0.01 m and fails.
                    if (CanEditAcquisitionParameters && FocusingParametersEnabled)
                    {
                        return Defocus != null && Defocus >= defocusLimits.Min &&
                               Defocus <= defocusLimits.Max;
                    }

                    return true;
                });

            Rules.Add(
                nameof(StageSettlingTime),
                () => Resources.TileSetViewModelTemEftem_CreateValidationRules_SettlingTimeValueTooLarge,
                () =>
                {
                    if (CanEditAcquisitionParameters)
                    {
                        // A missing settling time fails, as does any value above 30.
                        return StageSettlingTime != null && StageSettlingTime <= 30;
                    }

                    return true;
                });

            // The list names the properties whose change re-evaluates this rule; the message
            // includes the description of the tile set's instrument mode.
            Rules.Add(
                nameof(AutoEucentricViewModel),
                new[] { nameof(IsAutoEucentricUsed), nameof(CanEditAcquisitionParameters) },
                () => string.Format(
                    Resources.TileSetViewModel_CreateValidationRules_NoDefaultAutoEucentricTemplateSelected,
                    tileSetModel.InstrumentMode.GetEnumDescription()),
                () => !CanEditAcquisitionParameters || !IsAutoEucentricUsed || autoFunctionsDefaultTemplatesModel
                          .IsDefaultAutoEucentricTemplateSelected(tileSetModel.InstrumentMode)
            );

            // Fails when autofocus is in use but no default autofocus template is selected for
            // this instrument mode.
            Rules.Add(
                nameof(AutoFocusViewModel),
                new[] { nameof(IsAutoFocusUsed), nameof(CanEditAcquisitionParameters) },
                () => string.Format(
                    Resources.TileSetViewModel_CreateValidationRules_NoDefaultAutoFocusTemplateSelected,
                    tileSetModel.InstrumentMode.GetEnumDescription()),
                () => !CanEditAcquisitionParameters || !IsAutoFocusUsed ||
                      autoFunctionsDefaultTemplatesModel.IsDefaultAutoFocusTemplateSelected(tileSetModel
                          .InstrumentMode)
            );

            // A second rule on AutoFocusViewModel: once a default autofocus template exists, its
            // probe mode must match the tile set's. It passes when no template is selected,
            // leaving that case to the previous rule, and is also re-evaluated on model property
            // changes.
            Rules.Add(
                nameof(AutoFocusViewModel),
                new[] { nameof(IsAutoFocusUsed), nameof(SelectedProbeMode), nameof(CanEditAcquisitionParameters) },
                () => string.Format(
                    Resources.TileSetViewModel_CreateValidationRules_AutoFocusTemplateUsesDifferentProbeMode,
                    tileSetModel.InstrumentMode.GetEnumDescription()),
                () => !CanEditAcquisitionParameters || !IsAutoFocusUsed ||
                      !autoFunctionsDefaultTemplatesModel.IsDefaultAutoFocusTemplateSelected(
                          tileSetModel.InstrumentMode) ||
                      IsDefaultAutoFocusTemplateValid(),
                evaluateWhenModelPropertyChanges: true);
        }

        private void ReadAcqParamsFromMicroscopeState()
        {
            tileSetModel.ReadFromMicroscopeState();
        }

        /// <summary>
        /// Opens at most one progress dialog: a dialog that is already open makes the call return,
        /// and the dialog offers no cancel button.
        /// </summary>
        private void ShowWriteToMessage()
        {
            lock (workLock)
            {
                if (workDlg != null)
                {
                    return;
                }
                workDlg = dialogFactoryService.CreateProgressDialog(
                    Resources.TileSetViewModel_ShowWriteToMessage_DialogTitle_PleaseWait,
                    Resources.TileSetViewModel_ShowWriteToMessage_DialogMsg_WritingAcqParamsToMicroscope);
                workDlg.IsCancelVisible = false;
                workDlg.ShowDialog();
            }
        }

        /// <summary>
        /// Closes and forgets the dialog; calling it with no dialog open does nothing.
        /// </summary>
        private void CloseWriteToMessage()
        {
            lock (workLock)
            {
                if (workDlg == null)
                {
                    return;
                }
                workDlg.Close();
                workDlg = null;
            }
        }

        /// <summary>
        /// When the focus method is Interpolated, passes the current focus point positions to the
        /// viewer for the current tile layer and updates the three button labels; otherwise it
        /// removes the interpolation drawing.
        /// </summary>
        private void SetPointsVisibility()
        {
            if (InterpolatedFocusOptionsVisible)
            {
                var fpParams = CreateTemFocusInterpolationPositionData();

                interpolation?.ShowFpInterpolation(viewerObjectsService, fpParams, CurrentTileLayer);
                ToggleButtonSetFocus1Content =
                    FocusPoint1Set ? "Delete Focus 1" : "Set Focus 1";

                ToggleButtonSetFocus2Content =
                    FocusPoint2Set ? "Delete Focus 2" : "Set Focus 2";

                ToggleButtonSetFocus3Content =
                    FocusPoint3Set ? "Delete Focus 3" : "Set Focus 3";
            }
            else
            {
                interpolation?.HideFpInterpolation(viewerObjectsService);
            }
        }

        /// <summary>
        /// Toggles focus point 0: an existing point is removed, a missing one is stored at the
        /// current stage position, then the display and labels are refreshed.
        /// </summary>
        private void ToggleFocusPoint1()
        {
            if (tileSetModel.GetFocusPoint(0) != null)
            {
                tileSetModel.RemoveFocusPoint(0);
            }
            else
            {
                tileSetModel.StoreFocusPointAtCurrentStagePosition(0);
            }

            SetPointsVisibility();
        }

        /// <summary>
        /// Same toggle for focus point index 1.
        /// </summary>
        private void ToggleFocusPoint2()
        {
            if (tileSetModel.GetFocusPoint(1) != null)
            {
                tileSetModel.RemoveFocusPoint(1);
            }
            else
            {
                tileSetModel.StoreFocusPointAtCurrentStagePosition(1);
            }

            SetPointsVisibility();
        }

        /// <summary>
        /// Same toggle for focus point index 2.
        /// </summary>
        private void ToggleFocusPoint3()
        {
            if (tileSetModel.GetFocusPoint(2) != null)
            {
                tileSetModel.RemoveFocusPoint(2);
            }
            else
            {
                tileSetModel.StoreFocusPointAtCurrentStagePosition(2);
            }

            SetPointsVisibility();
        }

        private void UpdateZHeight()
        {
            tileSetModel.UpdateZHeight();
        }

        /// <summary>
        /// Collects the positions of focus points 0 to 2; a missing point leaves its position
        /// property at its default.
        /// </summary>
        private TemFocusInterpolationData CreateTemFocusInterpolationPositionData()
        {
            var temData = new TemFocusInterpolationData();

            if (tileSetModel.GetFocusPoint(0) != null)
            {
                temData.Point1Position = tileSetModel.GetFocusPoint(0)?.Position;
            }

            if (tileSetModel.GetFocusPoint(1) != null)
            {
                temData.Point2Position = tileSetModel.GetFocusPoint(1)?.Position;
            }

            if (tileSetModel.GetFocusPoint(2) != null)
            {
                temData.Point3Position = tileSetModel.GetFocusPoint(2)?.Position;
            }

            return temData;
        }

        /// <summary>
        /// Builds one child view model per auto function in the model, each with its view from the
        /// lookup service; a null list leaves none created.
        /// </summary>
        private void PopulateAutoFunctions()
        {
            if (tileSetModel.AutoFunctionsContainer.AutoFunctions == null)
            {
                return;
            }

            foreach (var autoFunction in tileSetModel.AutoFunctionsContainer.AutoFunctions)
            {
                AutoFunctionViewModelBase autoFunctionVm;
                Control control;
                switch (autoFunction.Definition.Type)
                {
                    case AutoFunctionType.Focus:
                        // Besides the child view model, the template-changed and settings-changed
                        // events are wired so mode changes reach IsAutoFocusUsed and the focus
                        // method.
                        control = viewLookupService.GetView(typeof(AutoFocusViewModelTem));
                        autoFunctionVm = new AutoFocusViewModelTem(autoFunction, tileSetModel, this, control, eventAggregator, tileSetTemplatesService);
                        ((AutoFocusViewModelTem)autoFunctionVm).SelectedAutoFunctionTemplateChanged += OnAutoFocusCustomTemplateChanged;
                        autoFunction.Settings.PropertyChanged += OnAutoFocusSettingsPropertyChanged;

                        AutoFocusViewModel = autoFunctionVm;

                        // An autofocus function that is already on forces the model's focus method
                        // to AutoFocus at construction.
                        if (IsAutoFocusUsed)
                        {
                            tileSetModel.FocusMethod = FocusMethod.AutoFocus;
                        }
                        break;
                    case AutoFunctionType.Eucentric:
                        control = viewLookupService.GetView(typeof(AutoEucentricViewModelTem));
                        autoFunctionVm = new AutoEucentricViewModelTem(autoFunction, tileSetModel, this, control, eventAggregator, tileSetTemplatesService);
                        ((AutoEucentricViewModelTem)autoFunctionVm).SelectedAutoFunctionTemplateChanged += OnAutoEucentricCustomTemplateChanged;
                        autoFunction.Settings.PropertyChanged += OnAutoEucentricSettingsPropertyChanged;

                        AutoEucentricViewModel = autoFunctionVm;

                        break;
                    // Any type other than Focus or Eucentric throws, naming the function's display
                    // name.
                    default:
                        throw new InvalidOperationException(string.Format(
                            Resources.TileSetViewModel_PopulateAutoFunctions_UnknownAutoFunctionRequested,
                            autoFunction.Definition.DisplayName));
                }

                // Every created child view model is added to the base class's list in the model's
                // order.
                ListOfAutoFunctionVMs.Add(autoFunctionVm);
            }
        }

        private void OnAutoEucentricSettingsPropertyChanged(object sender,
            System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Only changes to the Mode setting matter; all other settings are ignored.
            if (args.PropertyName != "Mode")
            {
                return;
            }

            OnPropertyChanged(nameof(IsAutoEucentricUsed));
        }

        private void OnAutoFocusSettingsPropertyChanged(object sender,
            System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName != "Mode")
            {
                return;
            }

            // Switching autofocus on selects AutoFocus; switching it off selects Measure, not the
            // method used before.
            tileSetModel.FocusMethod = IsAutoFocusUsed ? FocusMethod.AutoFocus : FocusMethod.Measure;

            OnPropertyChanged(nameof(IsAutoFocusUsed));
            OnPropertyChanged(nameof(SelectedFocusMethod));
            OnPropertyChanged(nameof(FocusMethodTooltip));
            OnPropertyChanged(nameof(Defocus));
            OnPropertyChanged(nameof(StageZParameterEnabled));
        }

        /// <summary>
        /// Reads the default autofocus template parameters for the tile set's mode; a template that
        /// is missing or not IAcquisitionParametersTemEftem makes the check fail, otherwise the
        /// probe modes must be equal.
        /// </summary>
        private bool IsDefaultAutoFocusTemplateValid()
        {
            var defaultAutoFocusTemplate =
                autoFunctionsDefaultTemplatesModel.GetSelectedAutoFocusTemplateParametersForMode(tileSetModel
                        .InstrumentMode) as
                    IAcquisitionParametersTemEftem;

            return defaultAutoFocusTemplate != null &&
                   tileSetModel.ProbeMode == defaultAutoFocusTemplate.ProbeMode;
        }

        /// <summary>
        /// Stores the template settings chosen in the child view model back into the model's
        /// auto-function container.
        /// </summary>
        private void OnAutoEucentricCustomTemplateChanged(object o, AutoFunctionTemplateChangedEventArgs e)
        {
            tileSetModel.AutoFunctionsContainer.AutoFunctionTemplatesSettings.AutoEucentricTemplateSettings =
                e.AutoFunctionTemplateSettings;
        }

        private void OnAutoFocusCustomTemplateChanged(object o, AutoFunctionTemplateChangedEventArgs e)
        {
            tileSetModel.AutoFunctionsContainer.AutoFunctionTemplatesSettings.AutoFocusTemplateSettings =
                e.AutoFunctionTemplateSettings;
        }
    }
}
