/*
 * Presents one tile set's acquisition settings to a WPF view. Most properties read and write the
 * tile set model directly, turning raw doubles into Length or Dwell values or matching stored
 * values against the model's lists. The constructor subscribes to events from the model,
 * microscope, managers and services, builds the auto-function child view-models and commands, then
 * calls UpdateState and registers the validation rules. Model events become PropertyChanged
 * notifications for the affected bindings. UpdateState is the shared refresh path: it re-queries
 * command availability, redraws or hides the focus-point interpolation overlay and queues a grid
 * mask list refresh on the dispatcher.
 */
using Rendario.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Rendario.Applications.AutoFunctions.Datamodel;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.TEM.HealthMonitoring;
using Rendario.Applications.Perseus.Plugin.TEM.Manager;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.AutoFunctions;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.Helper;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;
using Rendario.Applications.Perseus.Plugin.TEM.ViewModels.AutoFunctions;
using Rendario.Applications.Perseus.Plugin.TEM.ViewModels.Properties;
using Maps.Common;
using Maps.Common.Extensions;
using Maps.Common.PerseusBase;
using Maps.LoggingService;
using Maps.Plugins.DataTypes;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageBox;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog.Contents;
using Maps.Plugins.ViewModels;
using ProbeModeTem = Rendario.Applications.Perseus.Plugin.TEM.Manager.ProbeModeTem;
using OmpInstrumentMode = Rendario.Applications.Common.Omp.Interface.InstrumentMode;
using Length = Rendario.Types.Length;

#pragma warning disable CS1591
namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    public abstract partial class TileSetViewModelTemEftemBase : TileSetAutoFunctionsViewModel
    {
        /// <summary>
        /// Backing model for almost every property here; getters read it on each call, so values
        /// are never cached in this class except exposureTime.
        /// </summary>
        protected readonly ITileSetModelTemEftem tileSetModel;
        protected readonly ITileSetTemplatesService tileSetTemplatesService;
        protected readonly IInstrumentConfigurationModel instrumentConfigurationModel;
        protected readonly IBackgroundRunnable backgroundTask;
        /// <summary>
        /// The new modifier hides an inherited member of the same name with the
        /// ITemMicroscopeManager-typed reference assigned in the constructor, so code in this class
        /// reads this field.
        /// </summary>
        protected new readonly ITemMicroscopeManager microscopeManager;
        protected readonly Manager.AutoFunctions.IAutoFunctionsDefaultTemplatesModel autoFunctionsDefaultTemplatesModel;
        protected readonly ISystemLockService systemLockService;
        protected readonly IDispatcherService dispatcherService;
        protected readonly IViewerObjectsService viewerObjectsService;
        protected readonly IDialogFactoryService dialogFactoryService;

        private readonly IJobDirector jobDirector;
        private readonly IMicroscope microscope;
        private readonly IGridDetectionService gridDetectionService;
        /// <summary>
        /// Bounds of plus and minus 0.01 m for Defocus, checked inclusively by the Defocus
        /// validation rule and formatted into its message.
        /// </summary>
        private static readonly Length LengthMax = new Length(0.01, LinearUnit.Meters);
        private static readonly Length LengthMin = new Length(-0.01, LinearUnit.Meters);
        private readonly Limits<Length> defocusLimits = new Limits<Length>() { Max = LengthMax, Min = LengthMin };
        /// <summary>
        /// Fallback that SelectedCamera returns when no entry of AvailableCameras reports
        /// IsSelected; it is built once from the model's camera at construction.
        /// </summary>
        private readonly CameraViewModel unavailableCamera;
        /// <summary>
        /// Captions for the three focus-point toggle buttons; they are only changed by
        /// SetPointsVisibility while interpolated focus is active.
        /// </summary>
        private string toggleButtonSetFocus1Content;
        private string toggleButtonSetFocus2Content;
        private string toggleButtonSetFocus3Content;

        /// <summary>
        /// Progress dialog opened by ShowWriteToMessage, or null when none is open; it is only read
        /// or changed under workLock, so at most one such dialog exists at a time.
        /// </summary>
        private IProgressDialogViewModel<IProgressContentViewModel> workDlg;
        /// <summary>
        /// Returned by ExposureTime while the model holds no exposure time, and also keeps the last
        /// value assigned through the setter, including null; it starts at 0 seconds.
        /// </summary>
        private Dwell exposureTime = new Dwell(0, TimeUnit.Seconds);
        private readonly object workLock = new object();

        /// <summary>
        /// Draws or hides the focus-point interpolation overlay; OnDispose sets it to null, and
        /// every use goes through ?. so later calls do nothing.
        /// </summary>
        private Interpolation interpolation = new Interpolation();

        /// <summary>
        /// The gridDetectionService, jobDirector and systemLockService arguments are used without
        /// null checks and must be supplied, while microscope, microscopeManager and
        /// autoFunctionsDefaultTemplatesModel may be null and are then just not subscribed to.
        /// </summary>
        protected TileSetViewModelTemEftemBase(ITileSetModelTemEftem tileSetModel, ITemMicroscopeManager microscopeManager, IMicroscope microscope,
            IServiceLocator serviceFactory,
            ITileLayer tileLayer,
            ITileLayerLimits tileLayerLimits,
            IGridDetectionService gridDetectionService,
            IDispatcherService dispatcherService,
            IViewerObjectsService viewerObjectsService,
            IInstrumentConfigurationModel instrumentConfigurationModel,
            IJobDirector jobDirector,
            ISystemLockService systemLockService,
            IDialogFactoryService dialogFactoryService,
            ILayersManagerService layersManagerService,
            IBackgroundRunnable backgroundTask, IWorkflowService workflowService,
            Manager.AutoFunctions.IAutoFunctionsDefaultTemplatesModel autoFunctionsDefaultTemplatesModel,
            ITileSetTemplatesService tileSetTemplatesService)
            : base(tileSetModel.AutoFunctionsContainer, serviceFactory, microscopeManager, tileLayer, tileLayerLimits,
                workflowService: workflowService)
        {
            this.tileSetModel = tileSetModel;
            this.tileSetTemplatesService = tileSetTemplatesService;
            // Cameras are sorted by name once here and not rebuilt; SelectedCamera uses
            // SingleOrDefault, which throws if more than one of these view-models reports
            // IsSelected.
            AvailableCameras = CameraViewModelFactory.Create(tileSetModel.AvailableCameras)
                .OrderBy(vm => vm.CameraName).ToArray();
            unavailableCamera = CameraViewModelFactory.Create(tileSetModel.Camera);

            // Each model event handler raises PropertyChanged for the view properties derived from
            // that part of the model, so bindings re-read them.
            this.tileSetModel.CameraChanged += OnCameraChanged;
            this.tileSetModel.MagnificationChanged += OnMagnificationChanged;
            this.tileSetModel.ResolutionChanged += OnResolutionChanged;
            this.tileSetModel.ExposureTimeChanged += OnExposureTimeChanged;
            this.tileSetModel.OpticsParametersChanged += OnOpticsParametersChanged;
            this.tileSetModel.FocusingParametersChanged += OnFocusingParametersChanged;
            this.tileSetModel.DigitalCorrectionEnabledChanged += OnDigitalCorrectionChanged;
            this.microscope = microscope;
            if (microscope != null)
            {
                // An instrument mode change on the microscope leads to a full UpdateState.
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
                // A change of the default template selection re-notifies IsAutoFocusUsed and
                // IsAutoEucentricUsed, which the auto-function validation rules depend on.
                autoFunctionsDefaultTemplatesModel.SelectedDefaultAutoFunctionTemplatesChanged += AutoFunctionsDefaultTemplatesModel_OnSelectedTemplatesChanged;
            }

            this.microscopeManager = microscopeManager;
            if (microscopeManager != null)
            {
                // The manager asks for the current parameters to be written;
                // MicroscopeManager_WriteToMicroscope only acts for the CryoImaging mode.
                microscopeManager.WriteToMicroscope += MicroscopeManager_WriteToMicroscope;
            }

            // Builds AutoFocusViewModel and AutoEucentricViewModel and may switch the model's
            // focus method to SharpnessMetric; it can throw for an unknown auto-function type,
            // which aborts construction.
            PopulateAutoFunctions();

            this.gridDetectionService = gridDetectionService;
            // Grid tile layer changes share OnStateChanged with the lock service and simply rerun
            // UpdateState.
            gridDetectionService.GridTileLayersChanged += OnStateChanged;
            // Created before UpdateState runs, because UpdateState queues a call on
            // GridMaskSelectionVm.
            GridMaskSelectionVm = new GridMaskViewModel(gridDetectionService, layersManagerService);

            this.jobDirector = jobDirector;

            // add handlers for updating job queue
            jobDirector.CurrentJobChanged += JobDirector_CurrentJobChanged;
            // All three job director events go through Debounce.
            jobDirector.QueuedJobsChanged += JobDirector_QueuedJobsChanged;
            jobDirector.StateChanged += JobDirector_StateChanged;

            this.backgroundTask = backgroundTask;

            // Lock changes matter because IsToMicroscopeEnabled requires the system to be
            // unlocked.
            this.systemLockService.IsLockedChanged += OnStateChanged;

            // Each MapsCommand pairs an action with a CanExecute predicate evaluated on demand;
            // the last argument is the command's name string.
            AcqParamsFromMicroscopeStateCommand = new MapsCommand(
                _ => ReadAcqParamsFromMicroscopeState(),
                () => IsFromMicroscopeStateEnabled, "AcqParamsFromMicroscopeStateCommand");
            AcqParamsToMicroscopeStateCommand = new MapsCommand(
                _ => WriteAcqParamsToMicroscopeState(),
                () => IsToMicroscopeEnabled, "AcqParamsToMicroscopeStateCommand");

            // All three focus-point commands share the same CanEditFocusPoint predicate, which is
            // identical to IsFromMicroscopeStateEnabled.
            ToggleFocusPoint1Command = new MapsCommand(_ => ToggleFocusPoint1(), () => CanEditFocusPoint, "ToggleFocusPoint1Command");
            ToggleFocusPoint2Command = new MapsCommand(_ => ToggleFocusPoint2(), () => CanEditFocusPoint, "ToggleFocusPoint2Command");
            ToggleFocusPoint3Command = new MapsCommand(_ => ToggleFocusPoint3(), () => CanEditFocusPoint, "ToggleFocusPoint3Command");

            // Enabled whenever acquisition parameters can be edited, without the connection or
            // instrument mode checks the other commands add.
            UpdateZHeightCommand = new MapsCommand(_ => UpdateZHeight(), () => CanEditAcquisitionParameters, "UpdateZHeightCommand");

            // Runs only after every field, GridMaskSelectionVm and the commands exist, since
            // UpdateState touches all of them and casts AcqParamsFromMicroscopeStateCommand.
            UpdateState();

            // Registered last; the rule predicates are lambdas evaluated later and read
            // AutoFocusViewModel and AutoEucentricViewModel, which PopulateAutoFunctions set only
            // if the model had those auto functions.
            CreateValidationRules();
        }

        /// <summary>
        /// Any instrument mode other than CryoImaging in the event data is ignored.
        /// </summary>
        private void MicroscopeManager_WriteToMicroscope(object sender, EventArgs<OmpInstrumentMode> e)
        {
            if (e.Data == OmpInstrumentMode.CryoImaging)
            {
                WriteAcqParamsToMicroscopeState();
            }
        }

        /// <summary>
        /// Command to read the acqusition parameter settings from the microscope
        /// </summary>
        public ICommand AcqParamsFromMicroscopeStateCommand { get; }

        /// <summary>
        /// Command to write the acqusition parameter settings to the microscope
        /// </summary>
        public ICommand AcqParamsToMicroscopeStateCommand { get; }

        /// <summary>
        /// Command to set or delete FocusPoint 1 
        /// </summary>
        public ICommand ToggleFocusPoint1Command { get; }

        /// <summary>
        /// Command to set or delete FocusPoint 2 
        /// </summary>
        public ICommand ToggleFocusPoint2Command { get; }

        /// <summary>
        /// Command to set or detele FocusPoint 3 
        /// </summary>
        public ICommand ToggleFocusPoint3Command { get; }

        /// <summary>
        /// Asks the model to update its Z height; see the command's construction for when it is
        /// enabled.
        /// </summary>
        public ICommand UpdateZHeightCommand { get; }

        /// <summary>
        /// The view-model for selecting grid masks to apply
        /// </summary>
        public GridMaskViewModel GridMaskSelectionVm { get; }


        #region Scan Setup

        /// <summary>
        /// Display text of the model's instrument mode; nothing here re-notifies it when that mode
        /// changes.
        /// </summary>
        public string SelectedTileSetType
        {
            get { return tileSetModel.InstrumentMode.ToDisplayString(); }
        }

        public CameraViewModel[] AvailableCameras { get; }


        /// <summary>
        /// The Available collections pass straight through from the model; OnCameraChanged
        /// re-notifies AvailableMagnifications and AvailableResolutions because they depend on the
        /// camera.
        /// </summary>
        public IEnumerable<MagnificationTem> AvailableMagnifications
        {
            get { return tileSetModel.AvailableMagnifications; }
        }

        public IEnumerable<ProbeModeTem> AvailableProbeModes
        {
            get { return tileSetModel.AvailableProbeModes; }
        }

        public IList<IAperture> AvailableC2Values
        {
            get { return tileSetModel.AvailableC2Values; }
        }

        public IEnumerable<FocusMethod> AvailableFocusMethods
        {
            get
            {
                return tileSetModel.AvailableFocusMethods;
            }
        }

        /// <summary>
        /// Gets the available spot sizes for the microscope
        /// </summary>
        public IEnumerable<uint> AvailableSpotSizes => tileSetModel.AvailableSpotSizes;

        /// <summary>
        /// Gets a value indicating whether you are allowed to edit focusing parameters
        /// </summary>
        public bool FocusingParametersEnabled => tileSetModel.FocusMethod != FocusMethod.Unspecified;

        /// <summary>
        /// Gets or sets the selected C2 value
        /// </summary>
        public IAperture SelectedC2Value
        {
            // A null stored diameter maps to the aperture whose diameter equals 0. For example,
            // with apertures of diameters 0 and 70, a null selection returns the 0 entry, a stored
            // 70 returns the 70 entry, and a stored value matching neither returns null.
            get
            {
                if (!tileSetModel.SelectedC2Diameter.HasValue)
                {
                    return AvailableC2Values.FirstOrDefault(x => x.Diameter.Equals(0));
                }
                return AvailableC2Values.FirstOrDefault(x => x.Diameter.Equals(tileSetModel.SelectedC2Diameter.Value));
            }
            set
            {
                // The setter dereferences value, so assigning null throws a
                // NullReferenceException.
                tileSetModel.SelectedC2Diameter = value.Diameter;
            }
        }

        public bool StageZParameterEnabled
        {
            // Stage Z is editable for both StageZ focus methods, and for SharpnessMetric only when
            // the auto-focus adjustment method is not Defocus.
            get { return tileSetModel.FocusMethod == FocusMethod.FixedFocusAndStageZ || tileSetModel.FocusMethod == FocusMethod.InterpolatedFocusAndStageZ || (tileSetModel.FocusMethod == FocusMethod.SharpnessMetric && tileSetModel.AutoFocusFocusMethod != FocusAdjustmentMethod.Defocus); }
        }

        public bool FocusPoint1Set
        {
            get
            {
                // A focus point counts as set only if the model returns an entry for index 0 and
                // that entry's Position is not null; indexes 0, 1 and 2 are focus points 1, 2 and
                // 3.
                var focusPoint1 = tileSetModel.GetFocusPoint(0);
                return focusPoint1 != null && focusPoint1.Value.Position != null;
            }
        }
        public bool FocusPoint2Set
        {
            get
            {
                var focusPoint2 = tileSetModel.GetFocusPoint(1);
                return focusPoint2 != null && focusPoint2.Value.Position != null;
            }
        }
        public bool FocusPoint3Set
        {
            get
            {
                var focusPoint3 = tileSetModel.GetFocusPoint(2);
                return focusPoint3 != null && focusPoint3.Value.Position != null;
            }
        }
        /// <summary>
        /// Also decides in SetPointsVisibility whether the interpolation overlay is drawn and the
        /// button captions are updated.
        /// </summary>
        public bool InterpolatedFocusOptionsVisible
        {
            get { return tileSetModel.FocusMethod == FocusMethod.InterpolatedFocusAndStageZ; }
        }

        /// <summary>
        /// Gets or sets the auto focus view model.
        /// </summary>
        public AutoFunctionViewModelBase AutoFocusViewModel { get; private set; }

        /// <summary>
        /// Gets or sets the auto eucentric view model.
        /// </summary>
        public AutoFunctionViewModelBase AutoEucentricViewModel { get; private set; }

        /// <summary>
        /// Gets the total area of all imaged tiles.
        /// </summary>
        public SizeLength TotalArea
        {
            // Width comes from the inherited TotalHfw and height from the model's TotalVfw
            // converted with ToRendarioType; OnCurrentTileLayerPropertyChanged re-notifies it when
            // the grid geometry changes.
            get { return new SizeLength(TotalHfw, tileSetModel.TotalVfw.ToRendarioType()); }
        }

        public CameraViewModel SelectedCamera
        {
            get
            {
                // If no camera view-model is selected, the camera captured at construction is
                // shown instead of null.
                return AvailableCameras.SingleOrDefault(vm => vm.IsSelected) ?? unavailableCamera;
            }
            set
            {
                // Maps the chosen view-model back to its model by camera name.
                tileSetModel.Camera = GetCameraModel(value);
            }
        }

        private ICameraModel GetCameraModel(CameraViewModel cameraViewModel)
        {
            // Single throws when no model camera, or more than one, has that name, and a null
            // argument throws as well.
            return tileSetModel.AvailableCameras.Single(m => m.CameraName == cameraViewModel.CameraName);
        }

        public uint? SelectedSpotSize
        {
            get { return tileSetModel.SpotSize; }
            set { tileSetModel.SpotSize = value; }
        }

        public MagnificationTem Magnification
        {
            get
            {
                // Both a magnification value and a magnification mode are required; the value is
                // checked first, so with both missing the message is about the magnification.
                if (tileSetModel.Magnification == null)
                {
                    throw new InvalidOperationException(
                        Resources.TileSetViewModelTemEftem_Magnification_MagnificationRequired);
                }
                if (tileSetModel.MagnificationMode == null)
                {
                    throw new InvalidOperationException(
                        Resources.TileSetViewModelTemEftem_Magnification_MagnificationModeRequired);
                }
                // The stored value and mode are matched against the available list; when no entry
                // matches, a new MagnificationTem is built with -1 as its first argument, so once
                // both are present the getter does not return null.
                return tileSetModel.AvailableMagnifications
                    .FirstOrDefault(temMag => temMag.Equals(tileSetModel.MagnificationMode.Value, tileSetModel.Magnification.Value))
                        ?? new MagnificationTem(-1, tileSetModel.Magnification.Value, tileSetModel.MagnificationMode.Value);
            }
            // A null value throws here because its members are read directly.
            set { tileSetModel.SetMagnification(value.MagnificationMode, value.MagnificationValue); }
        }

        /// <summary>
        /// Gets or sets the selected probe mode.
        /// </summary>
        public ProbeModeTem? SelectedProbeMode
        {
            get { return tileSetModel.ProbeMode; }
            set { tileSetModel.ProbeMode = value; }
        }

        public Length TilePixelSize
        {
            // The model's pixel size is a raw double read as meters.
            get { return new Length(tileSetModel.PixelSize, LinearUnit.Meters); }
        }

        public double? Intensity
        {
            get { return tileSetModel.Intensity; }
        }

        public Visibility IntensityVisibility
        {
            get
            {
                // Intensity is visible only in SpotSize condenser mode and IlluminatedArea only in
                // IlluminatedArea mode, so any other condenser mode hides both.
                return tileSetModel.CondenserMode == CondenserMode.SpotSize
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }
        }

        public Length IlluminatedArea
        {
            get
            {
                // A null area maps to a null Length; otherwise the raw value is read as meters.
                if (tileSetModel.IlluminatedArea == null)
                {
                    return null;
                }
                return new Length(tileSetModel.IlluminatedArea.Value, LinearUnit.Meters);
            }
        }

        public Visibility IlluminatedAreaVisibility
        {
            get
            {
                return tileSetModel.CondenserMode == CondenserMode.IlluminatedArea
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }
        }

        public Dwell ExposureTime
        {
            get
            {
                // The null-conditional also covers a null model; the cached exposureTime is
                // returned whenever the model has no value.
                if (tileSetModel?.ExposureTime == null)
                {
                    return exposureTime;
                }
                return new Dwell(tileSetModel.ExposureTime.Value, TimeUnit.Seconds);
            }
            set
            {
                // A null assignment is cached but not forwarded, so the getter still returns the
                // model's previous value. For example, if the model holds 0.5, setting null leaves
                // ExposureTime at 0.5 s.
                exposureTime = value;
                if (exposureTime != null)
                {
                    tileSetModel.ExposureTime = exposureTime.RawValue;
                }
                // Raised here even when the model also raises ExposureTimeChanged, which
                // OnExposureTimeChanged turns into the same notification.
                OnPropertyChanged("ExposureTime");
            }
        }

        /// <summary>
        /// Gets or sets the scan resolution.
        /// </summary>
        public ScanResolutionDisplay Resolution
        {
            get
            {
                // Throws rather than returning null when the model has no resolution.
                if (tileSetModel.Resolution == null)
                {
                    throw new InvalidOperationException(
                        Resources.TileSetViewModel_Resolution_ResolutionRequired);
                }
                return new ScanResolutionDisplay(tileSetModel.Resolution.Value);
            }
            // A null value throws here because its Resolution is read directly.
            set { tileSetModel.Resolution = value.Resolution; }
        }

        /// <summary>
        /// Builds new display wrappers on every read.
        /// </summary>
        public IEnumerable<ScanResolutionDisplay> AvailableResolutions =>
            tileSetModel.AvailableResolutions.Select(res => new ScanResolutionDisplay(res));

        public bool IsAutoFocusUsed
        {
            get
            {
                // True when any auto function of type AutoFocus has a mode other than Unused; a
                // null auto-function list gives false.
                return tileSetModel.AutoFunctionsContainer.AutoFunctions != null && tileSetModel.AutoFunctionsContainer.AutoFunctions.Any(function => function.Definition.Type == AutoFunctionType.AutoFocus && function.Settings.Mode != AutoFunctionMode.Unused);
            }
        }

        public bool IsAutoEucentricUsed
        {
            get
            {
                // Same test as IsAutoFocusUsed but for AutoEucentric entries.
                return tileSetModel.AutoFunctionsContainer.AutoFunctions != null && tileSetModel.AutoFunctionsContainer.AutoFunctions.Any(function => function.Definition.Type == AutoFunctionType.AutoEucentric && function.Settings.Mode != AutoFunctionMode.Unused);
            }
        }

        public string SelectedFocusMethod
        {
            get { return tileSetModel.FocusMethod.ToString(); }
            set
            {
                FocusMethod newFocusMethod;
                // A string that does not parse, such as null, resets the method to Unspecified
                // unless the current method is SharpnessMetric, which is kept; a parsed value is
                // stored as is.
                if (!Enum.TryParse(value, out newFocusMethod))
                {
                    //if not set from parsing fall back on default 
                    if (tileSetModel.FocusMethod != FocusMethod.SharpnessMetric)
                    {
                        tileSetModel.FocusMethod = FocusMethod.Unspecified;
                    }
                    return;
                }
                tileSetModel.FocusMethod = newFocusMethod;
            }
        }

        public string FocusMethodTooltip
        {
            get
            {
                // The tooltip switches to the auto-focus text whenever any auto-focus function is
                // in use.
                if (!IsAutoFocusUsed)
                {
                    return Resources.TileSetViewModel_FocusMethodToolTip_FocusMethodDefaultToolTip;
                }
                return Resources.TileSetViewModel_FocusMethodToolTip_FocusWillBeDeterminedByAutoFocusFunction;
            }
        }

        /// <summary>
        /// Read-only pass-throughs that yield null when the model reference is null.
        /// </summary>
        public double? Focus => tileSetModel?.Focus;

        public double? ObjectiveExcitation => tileSetModel?.ObjectiveExcitation;

        public Length Defocus
        {
            get
            {
                // A null model or a null defocus both give a null Length, which fails the Defocus
                // validation rule while it applies.
                if (tileSetModel?.Defocus == null)
                {
                    return null;
                }
                return new Length(tileSetModel.Defocus.Value, LinearUnit.Meters);
            }
            set
            {
                // A null assignment stores 0 rather than null; for example, clearing the field
                // sets the model's defocus to 0 m, which then displays as 0.
                tileSetModel.Defocus = value != null ? value.RawValue : 0;
                OnPropertyChanged("Defocus");
            }
        }

        public Length StageZ
        {
            get
            {
                if (tileSetModel?.StageZ == null)
                {
                    return null;
                }
                return new Length(tileSetModel.StageZ.Value, LinearUnit.Meters);
            }
            set
            {
                // Unlike Defocus, a null Length is stored as null.
                tileSetModel.StageZ = value?.RawValue;
                OnPropertyChanged("StageZ");
            }
        }

        public int? StageSettlingTime
        {
            // The validation rule rejects null or values above 30 while parameters are editable.
            get { return tileSetModel.StageSettlingTime; }
            set
            {
                tileSetModel.StageSettlingTime = value;
                OnPropertyChanged("StageSettlingTime");
            }
        }

        public bool ImageCorrectionEnabled
        {
            get
            {
                // Throws when the model holds no value, so the model must be initialised before
                // this is bound.
                if (tileSetModel.DigitalCorrectionEnabled == null)
                {
                    throw new InvalidOperationException(
                        Resources.TileSetViewModelTemEftem_ImageCorrectionEnabled_DigitalCorrectionEnabledRequired);
                }
                return tileSetModel.DigitalCorrectionEnabled.Value;
            }
            set
            {
                // The model is written only when the value differs, including the case where the
                // stored value is null.
                if (tileSetModel.DigitalCorrectionEnabled != value)
                {
                    tileSetModel.DigitalCorrectionEnabled = value;
                }
            }
        }

        public bool TilingCorrectionEnabled
        {
            get
            {
                // Same pattern as ImageCorrectionEnabled, but the exception carries no message.
                if (tileSetModel.TilingCorrectionEnabled == null)
                {
                    throw new InvalidOperationException();
                }
                return tileSetModel.TilingCorrectionEnabled.Value;
            }
            set
            {
                if (tileSetModel.TilingCorrectionEnabled != value)
                {
                    tileSetModel.TilingCorrectionEnabled = value;
                }
            }
        }

        public string ToggleButtonSetFocus1Content
        {
            get => toggleButtonSetFocus1Content;
            // Private setter: only SetPointsVisibility changes it, and it raises PropertyChanged
            // itself.
            private set { toggleButtonSetFocus1Content = value; OnPropertyChanged("ToggleButtonSetFocus1Content"); }
        }

        public string ToggleButtonSetFocus2Content
        {
            get => toggleButtonSetFocus2Content;
            private set { toggleButtonSetFocus2Content = value; OnPropertyChanged("ToggleButtonSetFocus2Content"); }
        }


        public string ToggleButtonSetFocus3Content
        {
            get => toggleButtonSetFocus3Content;
            private set { toggleButtonSetFocus3Content = value; OnPropertyChanged("ToggleButtonSetFocus3Content"); }
        }

        #endregion

        private bool CanExecuteAcqParamsCommand
        {
            get
            {
                // Shared base condition for the acquisition commands: the instrument is connected,
                // the view is editable, and the configured instrument mode is TEM or EFTEM.
                return instrumentConfigurationModel.IsConnected
                       && IsEditable
                       && (instrumentConfigurationModel.InstrumentMode == InstrumentMode.TEM
                           || instrumentConfigurationModel.InstrumentMode == InstrumentMode.EFTEM);
            }
        }

        /// <summary>
        /// Reading parameters and editing focus points also need CanEditAcquisitionParameters.
        /// </summary>
        private bool IsFromMicroscopeStateEnabled => CanExecuteAcqParamsCommand && this.CanEditAcquisitionParameters;
        private bool CanEditFocusPoint => CanExecuteAcqParamsCommand && this.CanEditAcquisitionParameters;

        /// <summary>
        /// Writing to the microscope instead needs the system to be unlocked and no acquisition job
        /// to be running.
        /// </summary>
        private bool IsToMicroscopeEnabled =>
            CanExecuteAcqParamsCommand
            && !systemLockService.IsLocked
            && !BackgroundTask.IsAcquisitionJobRunning(jobDirector);

        /// <summary>
        /// Both pixel size bounds are null for this tile set type.
        /// </summary>
        public override Length PixelSizeMax => null;

        public override Length PixelSizeMin => null;

        protected override void OnCurrentTileLayerPropertyChanged(string propertyName)
        {
            base.OnCurrentTileLayerPropertyChanged(propertyName);

            // A change of rows, columns, tile HFW or either overlap re-notifies TotalArea and
            // recounts tiles; other names only reach the base handler, and a null name throws
            // here.
            if (propertyName.Equals("Rows") || propertyName.Equals("Columns") || propertyName.Equals("TileHfw") || propertyName.Equals("OverlapVertical") || propertyName.Equals("OverlapHorizontal"))
            {
                OnPropertyChanged("TotalArea");
                UpdateTileCount();
            }
        }

        private void JobDirector_StateChanged(object sender, EventArgs e)
        {
            // Each job director event only calls Debounce; this class does no further work on
            // them.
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

        private void OnCameraChanged(object sender, EventArgs e)
        {
            // A camera change alters the magnification list, resolutions and pixel size, so every
            // property derived from them is re-notified.
            OnPropertyChanged("SelectedCamera");
            OnPropertyChanged("Magnification");
            OnPropertyChanged("TilePixelSize");
            OnPropertyChanged("TileHfw");
            OnPropertyChanged("TotalArea");
            OnPropertyChanged("AvailableResolutions");
            OnPropertyChanged("AvailableMagnifications");
        }

        private void OnMagnificationChanged(object sender, EventArgs e)
        {
            // Pixel size depends on magnification, so it is refreshed together with it.
            OnPropertyChanged("Magnification");
            OnPropertyChanged("TilePixelSize");
        }

        private void OnResolutionChanged(object sender, EventArgs e)
        {
            // Overlap in pixels depends on resolution; UpdateState also runs because command and
            // grid mask state may depend on it.
            OnPropertyChanged("Resolution");
            OnPropertyChanged("TilePixelSize");
            OnPropertyChanged("OverlapHorizontalPixels");
            OnPropertyChanged("OverlapVerticalPixels");
            UpdateState();
        }

        private void OnExposureTimeChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("ExposureTime");
        }

        private void OnOpticsParametersChanged(object sender, EventArgs e)
        {
            // Optics changes re-notify each optics property and both visibility switches, because
            // a condenser mode change moves Intensity and IlluminatedArea between visible and
            // collapsed.
            OnPropertyChanged("SelectedSpotSize");
            OnPropertyChanged("Intensity");
            OnPropertyChanged("IntensityVisibility");
            OnPropertyChanged("IlluminatedArea");
            OnPropertyChanged("IlluminatedAreaVisibility");
            OnPropertyChanged("SelectedProbeMode");
            OnPropertyChanged("SelectedC2Value");
        }

        private void OnFocusingParametersChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("ObjectiveExcitation");
            OnPropertyChanged("Focus");
            OnPropertyChanged("Defocus");
            OnPropertyChanged("StageZ");
            OnPropertyChanged("InterpolatedFocusOptionsVisible");
            OnPropertyChanged("FocusingParametersEnabled");
            OnPropertyChanged("StageZParameterEnabled");
            // A focus method change can switch interpolated focus on or off, so the overlay and
            // button captions are redone.
            SetPointsVisibility();
        }

        private void OnInstrumentModeChanged(object sender, EventArgs e)
        {
            UpdateState();
        }

        /// <summary>
        /// Shared by the grid detection and lock service subscriptions.
        /// </summary>
        private void OnStateChanged(object sender, EventArgs e) => UpdateState();

        private void OnDigitalCorrectionChanged(object sender, EventArgs e)
        {
            // Digital correction changes the effective tile field width and pixel size, so those
            // and the pixel overlaps are re-notified.
            OnPropertyChanged("ImageCorrectionEnabled");
            OnPropertyChanged("TileHfw");
            OnPropertyChanged("TilePixelSize");
            OnPropertyChanged("OverlapHorizontalPixels");
            OnPropertyChanged("OverlapVerticalPixels");
        }

        private void AutoFunctionsDefaultTemplatesModel_OnSelectedTemplatesChanged(object sender, EventArgs e)
        {
            // The default template selection feeds IsAutoFocusUsed and IsAutoEucentricUsed, so
            // their dependent rules are re-evaluated.
            OnPropertyChanged("IsAutoFocusUsed");
            OnPropertyChanged("IsAutoEucentricUsed");
        }

        protected sealed override void UpdateState()
        {
            // The base refresh runs first; the requery is queued on the dispatcher so WPF
            // re-evaluates every command's CanExecute.
            base.UpdateState();
            dispatcherService?.BeginInvoke(CommandManager.InvalidateRequerySuggested);
            SetPointsVisibility();
            // The lambda reads CurrentTileLayer and CanEditAcquisitionParameters when the
            // dispatcher runs it, not when it is queued, and is skipped when dispatcherService is
            // null.
            this.dispatcherService?.BeginInvoke(() => GridMaskSelectionVm.UpdateGridMaskList(this.CurrentTileLayer, this.tileSetModel, this.CanEditAcquisitionParameters));
            
            ((MapsCommand)AcqParamsFromMicroscopeStateCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Detaches the handlers registered on the microscope, manager, template model, grid
        /// detection, job director and lock service, hides the overlay and drops the interpolation,
        /// then lets the base dispose.
        /// </summary>
        protected override void OnDispose(bool disposing)
        {
            if (disposing)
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
            }
            base.OnDispose(disposing);
        }

        private void CreateValidationRules()
        {
            // While parameters are editable and a focus method is set, Defocus must be non-null
            // and within ±0.01 m inclusive; for example 0.005 m passes and 0.02 m fails. Otherwise
            // the rule passes.
            Rules.Add("Defocus", () => string.Format(Resources.TileSetViewModelTemEftem_CreateValidationRules_DefocusValueNotInValidRange, defocusLimits),
                () =>
                {
                    if (CanEditAcquisitionParameters && FocusingParametersEnabled)
                    {
                        return Defocus != null && Defocus >= defocusLimits.Min && Defocus <= defocusLimits.Max;
                    }
                    return true;
                });
            // While parameters are editable, a null settling time or one above 30 fails; 30 itself
            // passes.
            Rules.Add("StageSettlingTime", () => Resources.TileSetViewModelTemEftem_CreateValidationRules_SettlingTimeValueTooLarge,
                () =>
                {
                    if (CanEditAcquisitionParameters)
                    {
                        return StageSettlingTime != null && StageSettlingTime <= 30;
                    }
                    return true;
                });
            // The array lists properties that re-trigger this rule. It passes when editing is off,
            // auto-eucentric is unused, a default template is selected for the instrument mode, or
            // the custom template's Guid differs from Guid.Empty.
            Rules.Add("AutoEucentricViewModel", new[] { "IsAutoEucentricUsed", "CanEditAcquisitionParameters" }, () => string.Format(Resources.TileSetViewModel_CreateValidationRules_NoDefaultAutoEucentricTemplateSelected, tileSetModel.InstrumentMode.GetEnumDescription()),
                () =>
                {
                    return !CanEditAcquisitionParameters || !IsAutoEucentricUsed || autoFunctionsDefaultTemplatesModel.IsDefaultAutoEucentricTemplateSelected(tileSetModel.InstrumentMode) || AutoEucentricViewModel.SelectedAutoFunctionTemplate.Guid != Guid.Empty;
                });
            // Same structure as the auto-eucentric rule, applied to the auto-focus template.
            Rules.Add("AutoFocusViewModel", new[] { "IsAutoFocusUsed", "CanEditAcquisitionParameters" }, () => string.Format(Resources.TileSetViewModel_CreateValidationRules_NoDefaultAutoFocusTemplateSelected, tileSetModel.InstrumentMode.GetEnumDescription()),
                () =>
                {
                    return !CanEditAcquisitionParameters || !IsAutoFocusUsed || autoFunctionsDefaultTemplatesModel.IsDefaultAutoFocusTemplateSelected(tileSetModel.InstrumentMode) || AutoFocusViewModel.SelectedAutoFunctionTemplate.Guid != Guid.Empty;
                });
            // A second rule on the same AutoFocusViewModel key checks whether the chosen
            // auto-focus template matches the current probe mode and magnification mode; it runs
            // on every validation pass because of checkValidationEveryTime.
            Rules.Add("AutoFocusViewModel", new[] { "IsAutoFocusUsed", "SelectedProbeMode", "Magnification", "CanEditAcquisitionParameters" }, () => string.Format(Resources.TileSetViewModel_CreateValidationRules_AutoFocusTemplateUsesDifferentProbeMode, tileSetModel.InstrumentMode.GetEnumDescription()),
                () =>
                {
                    if (CanEditAcquisitionParameters)
                    {
                        if (IsAutoFocusUsed)
                        {
                            // The match is only checked when some template is chosen; with none
                            // chosen the earlier rule reports the problem and this one passes.
                            if ((AutoFocusViewModel.SelectedAutoFunctionTemplate.Guid != Guid.Empty ||
                                autoFunctionsDefaultTemplatesModel.IsDefaultAutoFocusTemplateSelected(tileSetModel.InstrumentMode)) && !IsDefaultAutoFocusTemplateValid())
                            {
                                return false;
                            }
                        }
                    }
                    return true;
                }, checkValidationEveryTime: true);
        }

        private void ReadAcqParamsFromMicroscopeState()
        {
            // Copies the microscope's current state into the model; the model's change events then
            // refresh the bindings.
            tileSetModel.ReadFromMicroscopeState();
        }

        private void ShowWriteToMessage()
        {
            // Locking makes the check-and-create atomic, so concurrent calls open at most one
            // dialog.
            lock (workLock)
            {
                if (workDlg != null)
                {
                    return;
                }
                workDlg = dialogFactoryService.CreateProgressDialog(
                    Resources.TileSetViewModel_ShowWriteToMessage_DialogTitle_PleaseWait,
                    Resources.TileSetViewModel_ShowWriteToMessage_DialogMsg_WritingAcqParamsToMicroscope);
                // The write cannot be cancelled, so the cancel button is hidden.
                workDlg.IsCancelVisible = false;
                workDlg.ShowDialog();
            }
        }

        private void CloseWriteToMessage()
        {
            // Closing is idempotent: when no dialog is open the call returns without effect.
            lock (workLock)
            {
                if (workDlg == null)
                {
                    return;
                }
                workDlg.Close();
                // Cleared so a later ShowWriteToMessage can open a new dialog.
                workDlg = null;
            }
        }

        private void SetPointsVisibility()
        {
            // Only with interpolated focus are the overlay drawn and the captions updated;
            // otherwise the overlay is hidden and the captions keep their last text.
            if (InterpolatedFocusOptionsVisible)
            {
                TemFocusInterpolationData data = CreateTemFocusInterpolationPositionData();
                interpolation?.ShowFpInterpolation(viewerObjectsService, data, CurrentTileLayer);
                // Each caption offers deleting a set point and setting a missing one.
                ToggleButtonSetFocus1Content = FocusPoint1Set ? "Delete Focus 1" : "Set Focus 1";
                ToggleButtonSetFocus2Content = FocusPoint2Set ? "Delete Focus 2" : "Set Focus 2";
                ToggleButtonSetFocus3Content = FocusPoint3Set ? "Delete Focus 3" : "Set Focus 3";
                return;
            }
            interpolation?.HideFpInterpolation(viewerObjectsService);
        }

        private void ToggleFocusPoint1()
        {
            // Toggling removes an existing entry at index 0 or stores one at the current stage
            // position, then refreshes the overlay and captions.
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

        private void ToggleFocusPoint2()
        {
            // Same toggle for index 1.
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

        private void ToggleFocusPoint3()
        {
            // Same toggle for index 2.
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
            // Enabled through UpdateZHeightCommand; the model performs the update.
            tileSetModel.UpdateZHeight();
        }

        private TemFocusInterpolationData CreateTemFocusInterpolationPositionData()
        {
            // Positions are copied only for points the model returns; missing points leave the
            // data object's defaults.
            TemFocusInterpolationData data = new TemFocusInterpolationData();

            if (tileSetModel.GetFocusPoint(0) != null)
            {
                data.Point1Position = tileSetModel.GetFocusPoint(0).Value.Position;
            }
            if (tileSetModel.GetFocusPoint(1) != null)
            {
                data.Point2Position = tileSetModel.GetFocusPoint(1).Value.Position;
            }

            if (tileSetModel.GetFocusPoint(2) != null)
            {
                data.Point3Position = tileSetModel.GetFocusPoint(2).Value.Position;
            }
            return data;
        }

        private void PopulateAutoFunctions()
        {
            // With no auto functions nothing is built, and AutoFocusViewModel and
            // AutoEucentricViewModel stay null.
            if (tileSetModel.AutoFunctionsContainer.AutoFunctions == null)
            {
                return;
            }
            foreach (var autoFunction in tileSetModel.AutoFunctionsContainer.AutoFunctions)
            {
                AutoFunctionViewModelBase viewModel;
                System.Windows.Controls.Control view;

                switch (autoFunction.Definition.Type)
                {
                    case AutoFunctionType.AutoFocus:
                        // The view is resolved through the inherited view lookup service and
                        // handed to the new view-model.
                        view = viewLookupService.GetView(typeof(AutoFocusViewModelTem));

                        viewModel = new AutoFocusViewModelTem(autoFunction,
                                                           tileSetModel,
                                                           this,
                                                           view, eventAggregator, tileSetTemplatesService);
                        ((AutoFocusViewModelTem)viewModel).SelectedAutoFunctionTemplateChanged += OnAutoFocusCustomTemplateChanged;
                        // Mode changes on these settings drive the focus method through
                        // OnAutoFocusSettingsPropertyChanged.
                        autoFunction.Settings.PropertyChanged += OnAutoFocusSettingsPropertyChanged;
                        // If the list held several AutoFocus entries, the last one would become
                        // AutoFocusViewModel, while each one is added to ListOfAutoFunctionVMs.
                        AutoFocusViewModel = viewModel;

                        if (IsAutoFocusUsed)
                        {
                            // An auto-focus function that is already in use forces the
                            // SharpnessMetric focus method at construction.
                            tileSetModel.FocusMethod = FocusMethod.SharpnessMetric;
                        }

                        ListOfAutoFunctionVMs.Add(viewModel);
                        break;
                    case AutoFunctionType.AutoEucentric:
                        view = viewLookupService.GetView(typeof(AutoEucentricViewModelTem));

                        viewModel = new AutoEucentricViewModelTem(autoFunction,
                                                        tileSetModel,
                                                        this,
                                                        view, eventAggregator, tileSetTemplatesService);
                        ((AutoEucentricViewModelTem)viewModel).SelectedAutoFunctionTemplateChanged += OnAutoEucentricCustomTemplateChanged;
                        // Mode changes here only re-notify IsAutoEucentricUsed; the focus method
                        // is left alone.
                        autoFunction.Settings.PropertyChanged += OnAutoEucentricSettingsPropertyChanged;
                        AutoEucentricViewModel = viewModel;

                        ListOfAutoFunctionVMs.Add(viewModel);
                        break;
                    // Autofocus3D entries are accepted but get no view-model.
                    case AutoFunctionType.Autofocus3D:
                        break;
                    default:
                        // Any other type throws and stops the whole loop.
                        throw new InvalidOperationException(String.Format(Resources.TileSetViewModel_PopulateAutoFunctions_UnknownAutoFunctionRequested, autoFunction.Definition.DisplayName));
                }
            }
        }

        private void OnAutoEucentricSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Only a change of the settings' Mode matters; all other settings changes are ignored.
            if (args.PropertyName != nameof(AutoFunctionSettings.Mode))
            {
                return;
            }
            OnPropertyChanged("IsAutoEucentricUsed");
        }

        private void OnAutoFocusSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName != nameof(AutoFunctionSettings.Mode))
            {
                return;
            }
            // The focus method follows the auto-focus mode: in use selects SharpnessMetric, unused
            // selects FixedFocusAndStageZ, replacing whatever the user chose.
            tileSetModel.FocusMethod = IsAutoFocusUsed ? FocusMethod.SharpnessMetric : FocusMethod.FixedFocusAndStageZ;
            OnPropertyChanged("IsAutoFocusUsed");
            OnPropertyChanged("SelectedFocusMethod");
            OnPropertyChanged("FocusMethodTooltip");
            OnPropertyChanged("Defocus");
            OnPropertyChanged("StageZParameterEnabled");
        }

        /// <summary>
        /// Checks if all the parameters for selected default auto focus template are still valid. This will only happen if you change 
        /// the probe mode or the magnification after starting the TileSet View.
        /// </summary>
        /// <returns>True for all needed parameters are valid and false if the parameters aren't valid for the current selected magnification.</returns>
        private bool IsDefaultAutoFocusTemplateValid()
        {
            // With a custom template whose Guid differs from Guid.Empty and that is not the
            // current default, the template is found by Guid and its modes compared; otherwise,
            // including when that Guid equals the default's, the default template's parameters are
            // compared instead.
            if (AutoFocusViewModel.SelectedAutoFunctionTemplate.Guid != Guid.Empty)
            {
                //selected Auto Focus function is a default template
                if (!autoFunctionsDefaultTemplatesModel.IsDefaultAutoFocusTemplateSelected(tileSetModel.InstrumentMode) ||
                    AutoFocusViewModel.SelectedAutoFunctionTemplate.Guid !=
                    autoFunctionsDefaultTemplatesModel.GetSelectedTemplatesForMode(tileSetModel.InstrumentMode)
                        .AutoFocusTemplateSettings.Guid)
                {
                    //selected default Auto Focus function was changed afterwards
                    var selectedTemplate =
                        autoFunctionsDefaultTemplatesModel.GetAllTemplatesForMode(tileSetModel.InstrumentMode)
                            .Find(x => x.Guid == AutoFocusViewModel.SelectedAutoFunctionTemplate.Guid);
                    // A Guid not among the mode's templates counts as invalid.
                    if (selectedTemplate == null)
                    {
                        return false;
                    }
                    // Valid only when the template's parameters are IAcquisitionParametersTemEftem
                    // and both the magnification mode and the probe mode equal the model's; a
                    // template with other parameter types fails.
                    if (selectedTemplate.AcquisitionParameters is IAcquisitionParametersTemEftem parameters && parameters.MagnificationMode == tileSetModel.MagnificationMode
                        && parameters.ProbeMode == tileSetModel.ProbeMode)
                    {
                        return true;
                    }
                    return false;
                }
            }
            // The default template passes only with IAcquisitionParametersTemEftem parameters
            // whose magnification and probe modes equal the model's, so changing either mode after
            // selecting the template makes this return false.
            if (autoFunctionsDefaultTemplatesModel.GetSelectedAutoFocusTemplateParametersForMode(tileSetModel.InstrumentMode) is IAcquisitionParametersTemEftem parametersTemEftem
                     && tileSetModel.MagnificationMode == parametersTemEftem.MagnificationMode && tileSetModel.ProbeMode == parametersTemEftem.ProbeMode)
            {
                return true;
            }
            return false;
        }

        private void OnAutoEucentricCustomTemplateChanged(object o, AutoFunctionTemplateChangedEventArgs e)
        {
            // The chosen template settings are stored in the model's container, and UpdateState
            // refreshes command state and the overlay.
            tileSetModel.AutoFunctionsContainer.AutoFunctionTemplatesSettings.AutoEucentricTemplateSettings = e.AutoFunctionTemplateSettings;
            UpdateState();
        }

        private void OnAutoFocusCustomTemplateChanged(object o, AutoFunctionTemplateChangedEventArgs e)
        {
            // Same as the auto-eucentric handler, for the auto-focus template.
            tileSetModel.AutoFunctionsContainer.AutoFunctionTemplatesSettings.AutoFocusTemplateSettings = e.AutoFunctionTemplateSettings;
            UpdateState();
        }
    }
}
