/*
 * Exposes a STEM tile set's acquisition parameters as bindable properties: optics, dwell time,
 * scan field of view, resolution, focus method, detectors and focus points. Most properties read
 * and write the tile-set model directly. The constructor subscribes to events from the model,
 * microscope, job director, grid detection service and default templates. Handlers mostly re-raise
 * PropertyChanged for dependent properties and call UpdateState, which refreshes command
 * availability, the focus-point overlay and the grid mask list. Child auto-function view models
 * are built once from the model's container, and their Mode changes switch the model's focus
 * method between QUICK_AUTO_FOCUS and DECELERATING. Validation rules registered at the end of
 * construction check values against limits the model reports.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Rendario.Applications.Common.Types;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.TEM.Manager;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.AutoFunctions;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.Helper;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;
using Rendario.Applications.Perseus.Plugin.TEM.ViewModels.AutoFunctions;
using Rendario.SharedObjects;
using Rendario.Types;
using JetBrains.Annotations;
using Maps.Common;
using Maps.Common.Extensions;
using Maps.Common.PerseusBase;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog.Contents;
using Maps.Plugins.Services.AnalyticsService;
using Maps.Plugins.ViewModels;
using Maps.Plugins.Views;
using CondenserMode = Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction.CondenserMode;
using InstrumentMode = Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction.InstrumentMode;
using OmpInstrumentMode = Rendario.Applications.Common.Omp.Interface.InstrumentMode;
using Length = Rendario.Types.Length;
using Angle = Rendario.Applications.Perseus.Base.Types.Angle;
using LinearUnit = Rendario.Types.LinearUnit;
using ScanResolution = Rendario.Applications.Perseus.Base.Types.ScanResolution;
using TimeUnit = Rendario.Types.TimeUnit;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
	public partial class TileSetViewModelStem : TileSetAutoFunctionsViewModel
	{
		private readonly ISystemLockService systemLockService;
		private readonly IDispatcherService dispatcherService;
		private readonly IViewerObjectsService viewerObjectsService;
		private readonly IDialogFactoryService dialogFactoryService;
		private readonly ITemMicroscopeManager microscopeManager;
		private readonly IJobDirector jobDirector;
		private readonly IMicroscope microscope;
		private readonly IGridDetectionService gridDetectionService;
		private readonly ITileSetModelStem tileSetModelStem;
		private readonly IInstrumentConfigurationModel instrumentConfigurationModel;
		private readonly IBackgroundRunnable backgroundTask;
		private readonly IAutoFunctionsDefaultTemplatesModel autoFunctionsDefaultTemplatesModel;
		private readonly ITileSetTemplatesService tileSetTemplatesService;

		/// <summary>
		/// Captions for the three focus-point toggle buttons. Only SetPointsVisibility assigns
		/// them, and only while the focus method is INTERPOLATED, so they stay null until that
		/// method is first active.
		/// </summary>
		private string toggleButtonSetFocus1Content;
		private string toggleButtonSetFocus2Content;
		private string toggleButtonSetFocus3Content;
		/// <summary>
		/// Progress dialog shown while parameters are written to the microscope. It is null when no
		/// dialog is open and is only created or cleared while workLock is held.
		/// </summary>
		private IProgressDialogViewModel<IProgressContentViewModel> workDlg;

		/// <summary>
		/// Fallback values for CameraLength, DwellTime and ScanFieldOfView, returned when the model
		/// holds no value. The setters overwrite them with the last assigned value, which may be
		/// null.
		/// </summary>
		private Length cameraLength = new Length(0, LinearUnit.Meters);
		private Dwell dwellTime = new Dwell(0.0, TimeUnit.Seconds);
		private Length scanFieldOfView = new Length(0, LinearUnit.Meters);

		/// <summary>
		/// Holds one entry per key in the model's StemDetectorParameters. Only
		/// PopulateStemDetectorParameters adds to it, once during construction.
		/// </summary>
		public ObservableCollection<StemDetectorParametersViewModel> StemDetectorParameters { get; } =
			new ObservableCollection<StemDetectorParametersViewModel>();

		/// <summary>
		/// Serialises ShowWriteToMessage and CloseWriteToMessage so at most one progress dialog
		/// exists.
		/// </summary>
		private readonly object workLock = new object();
		/// <summary>
		/// Draws and hides the focus-point interpolation overlay. OnDispose hides it and sets it to
		/// null, after which the null-conditional calls in SetPointsVisibility do nothing.
		/// </summary>
		private Interpolation interpolation = new Interpolation();

		/// <summary>
		/// Wires model and service events, builds child view models, creates commands, calls
		/// UpdateState and registers validation rules last. tileSetModelStem, gridDetectionService
		/// and jobDirector are used without null checks and must be supplied. microscope,
		/// microscopeManager and autoFunctionsDefaultTemplatesModel are checked for null before
		/// subscribing.
		/// </summary>
		public TileSetViewModelStem(ITileSetModelStem tileSetModelStem, ITemMicroscopeManager microscopeManager,
			IMicroscope microscope,
			IServiceLocator serviceFactory, ITileLayer tileLayer, ITileLayerLimits tileLayerLimits,
			IGridDetectionService gridDetectionService, IDispatcherService dispatcherService,
			IViewerObjectsService viewerObjectsService,
			IInstrumentConfigurationModel instrumentConfigurationModel,
			IJobDirector jobDirector,
			ISystemLockService systemLockService,
			IDialogFactoryService dialogFactoryService, ILayersManagerService layersManagerService,
			IWorkflowService workflowService, IBackgroundRunnable backgroundTask,
			IAutoFunctionsDefaultTemplatesModel autoFunctionsDefaultTemplatesModel,
			ITileSetTemplatesService tileSetTemplatesService)
			: base(tileSetModelStem.AutoFunctionsContainer, serviceFactory, microscopeManager, tileLayer,
				tileLayerLimits, workflowService)
		{
			this.tileSetModelStem = tileSetModelStem;
			this.tileSetTemplatesService = tileSetTemplatesService;

			this.microscope = microscope;
			if (microscope != null)
				microscope.InstrumentModeChanged += OnInstrumentModeChanged;
			this.instrumentConfigurationModel = instrumentConfigurationModel;
			this.tileSetModelStem.ScanRotationChanged += OnScanRotationChanged;
			this.tileSetModelStem.OpticsParametersChanged += OnOpticsParametersChanged;
			this.tileSetModelStem.FocussingParametersChanged += OnFocusingParametersChanged;
			this.tileSetModelStem.DwellTimeChanged += OnDwellTimeChanged;
			this.tileSetModelStem.StemMagnificationModeChanged += OnSelectedMagnificationModeChanged;
			this.tileSetModelStem.ScanFieldOfViewChanged += OnScanFieldOfViewChanged;
			this.tileSetModelStem.StemMagnificationChanged += OnStemMagnificationChanged;
			this.tileSetModelStem.ScanResolutionChanged += OnScanResolutionChanged;
			this.tileSetModelStem.DigitalCorrectionEnabledChanged += OnDigitalCorrectionChanged;
			this.tileSetModelStem.DetectorParametersChanged += OnDetectorParametersChanged;
			this.tileSetModelStem.DefaultStemDetectorChanged += OnSelectedDefaultStemDetectorChanged;

			// Snapshot of the model's IsDpcModeAvailable; the property has no setter, so it keeps
			// this value for the view model's lifetime.
			IsDcpModeAvailable = this.tileSetModelStem.IsDpcModeAvailable;

			this.systemLockService = systemLockService;
			this.dispatcherService = dispatcherService;
			this.viewerObjectsService = viewerObjectsService;
			this.dialogFactoryService = dialogFactoryService;
			this.microscopeManager = microscopeManager;
			this.autoFunctionsDefaultTemplatesModel = autoFunctionsDefaultTemplatesModel;
			if (autoFunctionsDefaultTemplatesModel != null)
			{
				autoFunctionsDefaultTemplatesModel.SelectedDefaultAutoFunctionTemplatesChanged +=
					AutoFunctionsDefaultTemplatesModel_OnSelectedTemplatesChanged;
			}

			// The analytics dataset is only hooked when the layer has one; OnDispose repeats the
			// same check before unhooking.
			if (CurrentTileLayer.IsAnalyticsAvailable())
				CurrentTileLayer.GetAnalyticsDataset().IsAcquisitionEnabledChanged += OnIsResolutionSelectionEnabledChanged;
			if (microscopeManager != null)
				microscopeManager.WriteToMicroscope += MicroscopeManager_WriteToMicroscope;
			// PopulateAutoFunctions can switch the model's focus method to QUICK_AUTO_FOCUS. It
			// therefore runs before UpdateState, whose SetPointsVisibility call decides overlay
			// visibility from that method.
			PopulateAutoFunctions();
			PopulateStemDetectorParameters();

			#region gridDetectionService

			// GridMaskSelectionVm must exist before UpdateState, which queues a refresh of its
			// mask list on the dispatcher.
			this.gridDetectionService = gridDetectionService;
			gridDetectionService.GridTileLayersChanged += OnGridTileLayersChanged;
			GridMaskSelectionVm = new GridMaskViewModel(gridDetectionService, layersManagerService);

			#endregion

			this.jobDirector = jobDirector;
			// All three job director notifications funnel into Debounce.
			jobDirector.CurrentJobChanged += JobDirector_CurrentJobChanged;
			jobDirector.QueuedJobsChanged += JobDirector_QueuedJobsChanged;
			jobDirector.StateChanged += JobDirector_StateChanged;

			this.backgroundTask = backgroundTask;

			#region Auto Functions Toolbox

			// Each command takes an execute action and a can-execute delegate. UpdateState raises
			// CanExecuteChanged explicitly for the read command and asks WPF's CommandManager to
			// requery the others.
			AcqParamsFromMicroscopeStateCommand = new MapsCommand(_ => ReadAcqParamsFromMicroscopeState(),
				() => IsFromMicroscopeStateEnabled, nameof(AcqParamsFromMicroscopeStateCommand), false);
			AcqParamsToMicroscopeStateCommand = new MapsCommand(_ => WriteAcqParamsToMicroscopeStateSetValues(),
				() => IsToMicroscopeEnabled, nameof(AcqParamsToMicroscopeStateCommand), false);
			// Z-height update only needs CanEditAcquisitionParameters. The focus-point commands
			// below also need a connected microscope in STEM mode, through CanEditFocusPoint.
			UpdateZHeightCommand = new MapsCommand(_ => UpdateZHeight(), () => CanEditAcquisitionParameters,
				nameof(UpdateZHeightCommand), false);

			// Commands for focus point 1-3
			ToggleFocusPoint1Command = new MapsCommand(_ => ToggleFocusPoint1(), () => CanEditFocusPoint,
				nameof(ToggleFocusPoint1Command), false);
			ToggleFocusPoint2Command = new MapsCommand(_ => ToggleFocusPoint2(), () => CanEditFocusPoint,
				nameof(ToggleFocusPoint2Command), false);
			ToggleFocusPoint3Command = new MapsCommand(_ => ToggleFocusPoint3(), () => CanEditFocusPoint,
				nameof(ToggleFocusPoint3Command), false);

			#endregion

			// Initial refresh of command states, the focus-point overlay and the grid mask list,
			// using the focus method set while populating auto functions.
			UpdateState();

			CreateValidationRules();
		}

		/// <summary>
		/// Writes the current parameters only when the manager's request names STEM mode; requests
		/// for any other mode are ignored.
		/// </summary>
		private void MicroscopeManager_WriteToMicroscope(object sender, EventArgs<OmpInstrumentMode> e)
		{
			if (e.Data == OmpInstrumentMode.STEM)
				WriteAcqParamsToMicroscopeStateSetValues();
		}

		/// <summary>
		/// Each Rules.Add takes a property name, a message factory and a predicate that returns
		/// true when valid; several rules share a name. Every predicate passes while
		/// CanEditAcquisitionParameters is false, so nothing is flagged while editing is disabled.
		/// </summary>
		private void CreateValidationRules()
		{
			Rules.Add("CameraLength", () => Properties.Resources.TileSetViewModelStem_CreateValidationRules_CameraLengthValueNotValid,
				() => !CanEditAcquisitionParameters || CameraLength != null);
			Rules.Add("DwellTime",
				() => Properties.Resources.TileSetViewModelStem_CreateValidationRules_DwellTimeValueNotValid,
				() => !CanEditAcquisitionParameters || DwellTime != null);
			// Dwell range check. Limits are fetched from the model in seconds on every evaluation.
			// Example: with limits 1e-7 s and 1e-4 s, a dwell of 5e-5 s passes and 2e-4 s fails.
			// The check always passes when there is no configuration model or it offers no STEM
			// mode.
			Rules.Add("DwellTime",
				() =>
				{
					tileSetModelStem.GetDwellTimeMinMax(out var minValueInSeconds, out var maxValueInSeconds);
					var minimumDwelltime = new Dwell(minValueInSeconds, TimeUnit.Seconds);
					var maximumDwelltime = new Dwell(maxValueInSeconds, TimeUnit.Seconds);
					return string.Format(Properties.Resources.TileSetViewModelStem_CreateValidationRules_DwellTimeValueNotInValidRange,
						minimumDwelltime.ToString("0.####"), maximumDwelltime.ToString("0.####"));
				},
				() =>
				{
					if (CanEditAcquisitionParameters && instrumentConfigurationModel != null &&
						instrumentConfigurationModel.IsInstrumentModeAvailable(InstrumentMode.STEM))
					{
						tileSetModelStem.GetDwellTimeMinMax(out var minValueInSeconds, out var maxValueInSeconds);
						var minimumDwelltime = new Dwell(minValueInSeconds, TimeUnit.Seconds);
						var maximumDwelltime = new Dwell(maxValueInSeconds, TimeUnit.Seconds);
						return !(DwellTime > maximumDwelltime) && !(DwellTime < minimumDwelltime);
					}
					return true;
				});
			Rules.Add("ScanFieldOfView",
				() => Properties.Resources.TileSetViewModelStem_CreateValidationRules_ScanFieldOfViewValueNotValid,
				() => !CanEditAcquisitionParameters || ScanFieldOfView != null);
			// Zero or any negative field of view fails this rule.
			Rules.Add("ScanFieldOfView",
				() => Properties.Resources.TileSetViewModelStem_CreateValidationRules_ScanFieldOfViewNotPositiveNumber,
				() => !CanEditAcquisitionParameters || ScanFieldOfView.RawValue > 0);
			// The upper and lower bounds depend on SelectedMagnificationMode, whose getter throws
			// if the model has no magnification mode. Example: with a mode maximum of 2e-5 and a
			// field of 3e-5, this rule fails while the minimum rule below passes.
			Rules.Add("ScanFieldOfView",
				() =>
					string.Format(Properties.Resources.TileSetViewModelStem_CreateValidationRules_ScanFieldOfViewValueTooLarge,
						new Length(tileSetModelStem.GetMaximumFullScanFieldOfView(SelectedMagnificationMode)).ToString("0.####")),
				() => !CanEditAcquisitionParameters ||
						instrumentConfigurationModel == null ||
						!instrumentConfigurationModel.IsInstrumentModeAvailable(InstrumentMode.STEM) ||
						ScanFieldOfView.RawValue <= tileSetModelStem.GetMaximumFullScanFieldOfView(SelectedMagnificationMode));
			Rules.Add("ScanFieldOfView",
				() =>
					string.Format(Properties.Resources.TileSetViewModelStem_CreateValidationRules_ScanFieldOfViewValueTooSmall,
						new Length(tileSetModelStem.GetMinimumFullScanFieldOfView(SelectedMagnificationMode)).ToString("0.####")),
				() => !CanEditAcquisitionParameters ||
						instrumentConfigurationModel == null ||
						!instrumentConfigurationModel.IsInstrumentModeAvailable(InstrumentMode.STEM) ||
						ScanFieldOfView.RawValue >= tileSetModelStem.GetMinimumFullScanFieldOfView(SelectedMagnificationMode));
			// Values above 30 fail. A null settling time also fails, because a lifted comparison
			// against null evaluates to false.
			Rules.Add("StageSettlingTime",
				() => Properties.Resources.TileSetViewModelStem_CreateValidationRules_SettlingTimeValueTooLarge,
				() => !CanEditAcquisitionParameters || StageSettlingTime <= 30);
			// The array names further properties tied to this rule. The rule passes when auto
			// eucentric is unused, when a default eucentric template exists for the model's
			// instrument mode, or when a custom template with a non-empty Guid is chosen.
			Rules.Add("AutoEucentricViewModel", new[] { "IsAutoEucentricUsed", "CanEditAcquisitionParameters" },
				() =>
					string.Format(Properties.Resources.TileSetViewModel_CreateValidationRules_NoDefaultAutoEucentricTemplateSelected,
						tileSetModelStem.InstrumentMode.GetEnumDescription()),
				() => !CanEditAcquisitionParameters ||
						!IsAutoEucentricUsed ||
						autoFunctionsDefaultTemplatesModel.IsDefaultAutoEucentricTemplateSelected(tileSetModelStem.InstrumentMode) ||
						AutoEucentricViewModel.SelectedAutoFunctionTemplate.Guid != Guid.Empty);
			Rules.Add("AutoFocusViewModel", new[] { "IsAutoFocusUsed", "CanEditAcquisitionParameters" },
				() =>
					string.Format(Properties.Resources.TileSetViewModel_CreateValidationRules_NoDefaultAutoFocusTemplateSelected,
						tileSetModelStem.InstrumentMode.GetEnumDescription()),
				() => !CanEditAcquisitionParameters ||
						!IsAutoFocusUsed ||
						autoFunctionsDefaultTemplatesModel.IsDefaultAutoFocusTemplateSelected(tileSetModelStem.InstrumentMode) ||
						AutoFocusViewModel.SelectedAutoFunctionTemplate.Guid != Guid.Empty);
			// Passes when no template applies at all, meaning an empty custom Guid and no default;
			// the rule above reports that case instead. Otherwise the used template's
			// magnification mode must match the tile set's, as decided by
			// IsUsedAutoFocusTemplateValid.
			Rules.Add("AutoFocusViewModel", new[] { "IsAutoFocusUsed", "SelectedMagnificationMode", "CanEditAcquisitionParameters" },
				() =>
					string.Format(Properties.Resources.TileSetViewModel_CreateValidationRules_AutoFocusTemplateUsesDifferentProbeMode,
						tileSetModelStem.InstrumentMode.GetEnumDescription()),
				() => !CanEditAcquisitionParameters ||
						!IsAutoFocusUsed ||
						(AutoFocusViewModel.SelectedAutoFunctionTemplate.Guid == Guid.Empty &&
						!autoFunctionsDefaultTemplatesModel.IsDefaultAutoFocusTemplateSelected(tileSetModelStem.InstrumentMode)) ||
						IsUsedAutoFocusTemplateValid(),
				true);
			// These two OptiStem rules check the default auto-focus template selection for the
			// instrument mode, as IsUsedOptiStemTemplateValid also does.
			Rules.Add("OptiStemViewModel", new[] { "IsOptiStemUsed", "CanEditAcquisitionParameters" },
				() =>
					string.Format(Properties.Resources.TileSetViewModel_CreateValidationRules_NoDefaultOptiStemTemplateSelected,
						tileSetModelStem.InstrumentMode.GetEnumDescription()),
				() => !CanEditAcquisitionParameters ||
						!IsOptiStemUsed ||
						autoFunctionsDefaultTemplatesModel.IsDefaultAutoFocusTemplateSelected(tileSetModelStem.InstrumentMode) ||
						OptiStemViewModel.SelectedAutoFunctionTemplate.Guid != Guid.Empty);
			Rules.Add("OptiStemViewModel", new[] { "IsOptiStemUsed", "SelectedMagnificationMode", "CanEditAcquisitionParameters" },
				() =>
					string.Format(Properties.Resources.TileSetViewModel_CreateValidationRules_OptiStemTemplateUsesDifferentProbeMode,
						tileSetModelStem.InstrumentMode.GetEnumDescription()),
				() => !CanEditAcquisitionParameters ||
						!IsOptiStemUsed ||
						(OptiStemViewModel.SelectedAutoFunctionTemplate.Guid == Guid.Empty &&
						!autoFunctionsDefaultTemplatesModel.IsDefaultAutoFocusTemplateSelected(tileSetModelStem.InstrumentMode)) ||
						IsUsedOptiStemTemplateValid(),
				true);
		}

		/// <summary>
		/// Detaches the manager, microscope, template, analytics, grid and job director handlers,
		/// using the same null checks the constructor used. It then hides the overlay, drops the
		/// interpolation object and asks the model to unregister its events before the base
		/// disposal runs.
		/// </summary>
		protected override void OnDispose(bool disposing)
		{
			if (disposing)
			{
				if (microscopeManager != null)
					microscopeManager.WriteToMicroscope -= MicroscopeManager_WriteToMicroscope;
				if (microscope != null)
					microscope.InstrumentModeChanged -= OnInstrumentModeChanged;
				if (autoFunctionsDefaultTemplatesModel != null)
					autoFunctionsDefaultTemplatesModel.SelectedDefaultAutoFunctionTemplatesChanged -=
						AutoFunctionsDefaultTemplatesModel_OnSelectedTemplatesChanged;
				if (CurrentTileLayer.IsAnalyticsAvailable())
					CurrentTileLayer.GetAnalyticsDataset().IsAcquisitionEnabledChanged -= OnIsResolutionSelectionEnabledChanged;
				gridDetectionService.GridTileLayersChanged -= OnGridTileLayersChanged;
				jobDirector.CurrentJobChanged -= JobDirector_CurrentJobChanged;
				jobDirector.QueuedJobsChanged -= JobDirector_QueuedJobsChanged;
				jobDirector.StateChanged -= JobDirector_StateChanged;

				if (interpolation != null)
					interpolation.HideFpInterpolation(viewerObjectsService);

				interpolation = null;
				tileSetModelStem?.UnregisterEvents();
			}
			base.OnDispose(disposing);
		}

		#region AutoFunctions

		/// <summary>
		/// Set by PopulateAutoFunctions when the container holds the matching function, and null
		/// otherwise. The validation rules dereference these only after the IsAutoFocusUsed,
		/// IsAutoEucentricUsed or IsOptiStemUsed checks, which are false when the function is
		/// absent.
		/// </summary>
		[CanBeNull]
		public AutoFunctionViewModelBase AutoFocusViewModel { get; private set; }

		[CanBeNull]
		public AutoFunctionViewModelBase AutoEucentricViewModel { get; private set; }

		/// <summary>
		/// Also stays null when OptiStem is disabled in TemConfiguration, which likewise makes
		/// IsOptiStemUsed false.
		/// </summary>
		[CanBeNull]
		public AutoFunctionViewModelBase OptiStemViewModel { get; private set; }

		#endregion

		#region GridDetection

		public GridMaskViewModel GridMaskSelectionVm { get; private set; }

		#endregion

		/// <summary>
		/// Keys of detectors whose parameters have IsSelected set. The query is re-enumerated on
		/// every access, so the result always reflects the model's current selection.
		/// </summary>
		public IEnumerable<string> SelectedStemDetectorNames =>
			tileSetModelStem.StemDetectorParameters.Where(stemDetector => stemDetector.Value.IsSelected).Select(stemDetector => stemDetector.Key);

		/// <summary>
		/// Enumerates the selection and compares the count with one; selecting no detector or two
		/// detectors both give false.
		/// </summary>
		public bool IsOnlyOneDetectorSelected => SelectedStemDetectorNames.Count() == 1;

		public string SelectedDefaultStemDetector
		{
			get => tileSetModelStem.DefaultStemDetectorName;
			// A null or empty value does not clear the default. If any detector is selected and
			// the current default is not among them, the first selected name in the model's
			// enumeration order becomes the default; otherwise nothing changes. Example: selected
			// {A, B}, default C, value null gives default A.
			set
			{
				if (string.IsNullOrEmpty(value))
				{
					if (SelectedStemDetectorNames.Any() && !SelectedStemDetectorNames.Contains(tileSetModelStem.DefaultStemDetectorName))
						tileSetModelStem.DefaultStemDetectorName = SelectedStemDetectorNames.First();
				}
				else
					tileSetModelStem.DefaultStemDetectorName = value;
			}
		}

		public bool IsDpcModeEnabled
		{
			get => tileSetModelStem.IsDpcModeEnabled;
			// Writes and raises PropertyChanged only when the value actually differs, so
			// re-binding the same value is a no-op.
			set
			{
				if (tileSetModelStem.IsDpcModeEnabled != value)
				{
					tileSetModelStem.IsDpcModeEnabled = value;
					OnPropertyChanged(nameof(IsDpcModeEnabled));
				}
			}
		}

		public bool IsDcpModeAvailable { get; }

		#region General parameters (from GUI)

		public string SelectedTileSetType => InstrumentMode.STEM.ToDisplayString();

		/// <summary>
		/// The horizontal extent comes from the base class's TotalHfw and the vertical one from the
		/// model, converted. The total is re-announced whenever the current tile layer changes.
		/// </summary>
		public SizeLength TotalArea => new SizeLength(TotalHfw,
			tileSetModelStem.TotalVfw.ToRendarioType());

		#endregion

		#region Optics parameters

		public Length CameraLength
		{
			// The model stores metres as a nullable double, and the getter wraps it. Because the
			// model value wins, assigning null leaves the model unchanged and the getter keeps
			// returning the model's length rather than null.
			get
			{
				if (tileSetModelStem == null || tileSetModelStem.CameraLength == null)
					return cameraLength;

				return new Length(tileSetModelStem.CameraLength.Value, LinearUnit.Meters);
			}
			set
			{
				cameraLength = value;
				if (cameraLength != null)
					tileSetModelStem.CameraLength = cameraLength.RawValue;
				OnPropertyChanged(nameof(CameraLength));
			}
		}

		/// <summary>
		/// Converts radians to milliradians: 0.01 rad becomes 10. The value is null when the model
		/// has no angle.
		/// </summary>
		public double? BeamConvergenceAngle => tileSetModelStem.BeamConvergenceAngle?.Radians * 1000;

		/// <summary>
		/// The convergence angle is shown only in NANOPROBE condenser mode.
		/// </summary>
		public Visibility BeamConvergenceAngleVisibility =>
			tileSetModelStem.CondenserMode == CondenserMode.NANOPROBE
				? Visibility.Visible
				: Visibility.Collapsed;

		public BeamConvergenceAngleRange? BeamConvergenceAngleRange => tileSetModelStem.BeamConvergenceAngleRange;

		#endregion

		#region Stage Position

		public Dwell DwellTime
		{
			// Same fallback pattern as CameraLength, with the model storing seconds.
			get
			{
				if (tileSetModelStem == null || tileSetModelStem.DwellTime == null)
					return dwellTime;

				return new Dwell(tileSetModelStem.DwellTime.Value, TimeUnit.Seconds);
			}
			set
			{
				dwellTime = value;
				if (dwellTime != null)
					tileSetModelStem.DwellTime = dwellTime.RawValue;
				OnPropertyChanged(nameof(DwellTime));
			}
		}

		public double StemScanRotation
		{
			// Reports degrees, or 0 when the model has no rotation.
			get => tileSetModelStem.ScanRotation != null ? tileSetModelStem.ScanRotation.Value.Degrees : 0;
			// Values are silently ignored when the configuration offers no STEM mode. No
			// PropertyChanged is raised here; notification relies on OnScanRotationChanged.
			set
			{
				if (!instrumentConfigurationModel.IsInstrumentModeAvailable(InstrumentMode.STEM))
					return;
				var scanRotation = Angle.FromDegrees(value);
				tileSetModelStem.ScanRotation = scanRotation;
			}
		}

		/// <summary>
		/// Gets or sets the Scan Field of View for a single scan frame in a tile set.
		/// </summary>
		public Length ScanFieldOfView
		{
			// Builds the Length from the model's raw value with the single-argument constructor
			// and falls back to the field when the model has none.
			get
			{
				if (tileSetModelStem == null || tileSetModelStem.ScanFieldOfView == null)
					return scanFieldOfView;

				return new Length(tileSetModelStem.ScanFieldOfView.Value);
			}
			// As with CameraLength, assigning null leaves the model's value in place.
			set
			{
				scanFieldOfView = value;
				if (scanFieldOfView != null)
					tileSetModelStem.ScanFieldOfView = scanFieldOfView.RawValue;
				OnPropertyChanged(nameof(ScanFieldOfView));
			}
		}

		public double? StemMagnification => tileSetModelStem?.StemMagnification;

		public IEnumerable<MagnificationModeStem> AvailableMagnificationModes =>
			tileSetModelStem.AvailableMagnificationModeStems;

		public MagnificationModeStem SelectedMagnificationMode
		{
			// Throws when the model has no magnification mode. The field-of-view range rules call
			// this getter too, so they throw in the same state.
			get
			{
				if (tileSetModelStem.StemMagnificationMode == null)
					throw new InvalidOperationException(Properties.Resources.TileSetViewModelStem_SelectedMagnificationMode_StemMagnificationModeRequired);
				return tileSetModelStem.StemMagnificationMode.Value;
			}
			set => tileSetModelStem.StemMagnificationMode = value;
		}

		public TimeSpan FrameTime => tileSetModelStem.FrameTime;

		public uint? SelectedSpotSize
		{
			get => tileSetModelStem.SpotSize;
			set => tileSetModelStem.SpotSize = value;
		}
		public IEnumerable<uint> AvailableSpotSizes => tileSetModelStem.AvailableSpotSizes;

		public double? IntensityFocus => tileSetModelStem?.IntensityFocus;

		public double? IntensityLens => tileSetModelStem?.IntensityLens;

		public double? ObjectiveFocus => tileSetModelStem?.ObjectiveFocus;

		public double? ObjectiveExcitation => tileSetModelStem?.ObjectiveExcitation;

		public Length StageZ
		{
			// Unlike the other length properties there is no fallback field. A missing model value
			// yields null, and assigning null clears the model's Z.
			get
			{
				if (tileSetModelStem != null && tileSetModelStem.StageZ.HasValue)
					return new Length(tileSetModelStem.StageZ.Value, LinearUnit.Meters);

				return null;
			}
			set
			{
				tileSetModelStem.StageZ = value?.RawValue;
				OnPropertyChanged(nameof(StageZ));
			}
		}

		public int? StageSettlingTime
		{
			get => tileSetModelStem.StageSettlingTime;
			set
			{
				tileSetModelStem.StageSettlingTime = value;
				OnPropertyChanged(nameof(StageSettlingTime));
			}
		}

		public bool? AutoFocusIncludeCoarseSearch
		{
			// Uses lifted negation of the model's fine-search-only flag in both directions: true
			// and false swap, and null stays null.
			get => tileSetModelStem != null ? !tileSetModelStem.AutoFocusFineSearchOnly : default(bool?);
			set
			{
				tileSetModelStem.AutoFocusFineSearchOnly = !value;
				OnPropertyChanged(nameof(AutoFocusIncludeCoarseSearch));
			}
		}

		public IEnumerable<FocusMethod> AvailableFocusMethods => tileSetModelStem.AvailableFocusMethods;

		public bool IsFocusOrOptiStemUsed => IsAutoFocusUsed || IsOptiStemUsed;

		public bool IsAutoFocusUsed => IsAutoFunctionUsed(AutoFunctionType.AutoFocus);

		public bool IsAutoEucentricUsed => IsAutoFunctionUsed(AutoFunctionType.AutoEucentric);

		/// <summary>
		/// OptiStem counts as used only when it is enabled in TemConfiguration and also active in
		/// the container.
		/// </summary>
		public bool IsOptiStemUsed => TemConfiguration.Current.EnableOptiStem && IsAutoFunctionUsed(AutoFunctionType.OptiStem);

		/// <summary>
		/// A function counts as used when its mode is anything other than Deactivated. A null
		/// function list means none is used.
		/// </summary>
		private bool IsAutoFunctionUsed(AutoFunctionType autoFunctionType)
		{
			return tileSetModelStem.AutoFunctionsContainer.AutoFunctions != null &&
					tileSetModelStem.AutoFunctionsContainer.AutoFunctions.Any(
					function =>
						function.Definition.Type == autoFunctionType && function.Settings.Mode != AutoFunctionModeType.Deactivated);
		}

		public string SelectedFocusMethod
		{
			get => tileSetModelStem.FocusMethod.ToString();
			// A parsable name is stored and announced. An unparsable value, such as an empty
			// string, resets the method to NONE unless the model is in QUICK_AUTO_FOCUS, which is
			// kept; that branch raises no PropertyChanged. Example: "INTERPOLATED" stores
			// INTERPOLATED, while "" under DECELERATING gives NONE.
			set
			{
				FocusMethod newFocusMethod;
				if (Enum.TryParse(value, out newFocusMethod))
				{
					tileSetModelStem.FocusMethod = newFocusMethod;
					OnPropertyChanged(nameof(SelectedFocusMethod));
				}
				else if(tileSetModelStem.FocusMethod != FocusMethod.QUICK_AUTO_FOCUS)
				{
					tileSetModelStem.FocusMethod = FocusMethod.NONE;
				}
			}
		}

		public string FocusMethodTooltip => IsAutoFocusUsed
			? Properties.Resources.TileSetViewModel_FocusMethodToolTip_FocusWillBeDeterminedByAutoFocusFunction
			: Properties.Resources.TileSetViewModel_FocusMethodToolTip_FocusMethodDefaultToolTip;

		//disabled if focusMethod is none
		public bool FocusingParametersEnabled =>
			tileSetModelStem.FocusMethod != FocusMethod.NONE;

		//disabled in case of focus method none
		public bool StageZParameterEnabled =>
			tileSetModelStem.FocusMethod != FocusMethod.NONE;

		#endregion

		#region Resolution

		/// <summary>
		/// The model's pixel size is taken as metres; it changes with field of view and resolution,
		/// whose handlers re-announce it.
		/// </summary>
		public Length TilePixelSize => new Length(tileSetModelStem.PixelSize, LinearUnit.Meters);

		public ScanResolutionDisplay Resolution
		{
			get
			{
				// Throws when the model has no scan resolution; the setter passes through the
				// wrapped resolution.
				if (tileSetModelStem.ScanResolution == null)
					throw new InvalidOperationException(Properties.Resources.TileSetViewModel_Resolution_ResolutionRequired);
				return new ScanResolutionDisplay(tileSetModelStem.ScanResolution.Value);
			}
			set => tileSetModelStem.ScanResolution = value.Resolution;
		}

		/// <summary>
		/// Resolution stays editable unless the layer has an analytics dataset with acquisition
		/// enabled. The tooltip flag below is its exact negation.
		/// </summary>
		public bool IsResolutionSelectionEnabled =>
			!CurrentTileLayer.IsAnalyticsAvailable() ||
			!CurrentTileLayer.GetAnalyticsDataset().IsAcquisitionEnabled;

		public bool IsResolutionSelectionDisabledTooltipVisible =>
			CurrentTileLayer.IsAnalyticsAvailable() &&
			CurrentTileLayer.GetAnalyticsDataset().IsAcquisitionEnabled;

		public IEnumerable<ScanResolutionDisplay> AvailableResolutions =>
			tileSetModelStem.AvailableResolutions.Select(res => new ScanResolutionDisplay(res));

		#endregion

		#region Acq Param Functions

		public ICommand AcqParamsFromMicroscopeStateCommand { get; }
		private void ReadAcqParamsFromMicroscopeState()
		{
			tileSetModelStem.ReadFromMicroscopeState();
		}

		public ICommand AcqParamsToMicroscopeStateCommand { get; }
		/// <summary>
		/// Creates and shows the progress dialog only if none is open, so repeated calls keep the
		/// first one. ShowDialog is called while workLock is held.
		/// </summary>
		private void ShowWriteToMessage()
		{
			lock (workLock)
			{
				if (workDlg == null)
				{
					workDlg = dialogFactoryService.CreateProgressDialog(Properties.Resources.TileSetViewModel_ShowWriteToMessage_DialogTitle_PleaseWait,
						Properties.Resources.TileSetViewModel_ShowWriteToMessage_DialogMsg_WritingAcqParamsToMicroscope);
					workDlg.IsCancelVisible = false;
					workDlg.ShowDialog();
				}
			}
		}

		/// <summary>
		/// Closes the dialog and clears the reference, so the next ShowWriteToMessage creates a
		/// fresh one; calling it with no dialog open does nothing.
		/// </summary>
		private void CloseWriteToMessage()
		{
			lock (workLock)
			{
				if (workDlg != null)
				{
					workDlg.Close();
					workDlg = null;
				}
			}
		}

		#endregion

		#region Image Adornments

		public bool ImageCorrectionEnabled
		{
			// Throws when the model has no digital-correction flag.
			get
			{
				if (tileSetModelStem.DigitalCorrectionEnabled == null)
					throw new InvalidOperationException(Properties.Resources.TileSetViewModelStem_ImageCorrectionEnabled_DigitalCorrectionEnabledRequired);
				return tileSetModelStem.DigitalCorrectionEnabled.Value;
			}
			// Writes only on change and raises no PropertyChanged itself;
			// OnDigitalCorrectionChanged handles the notification.
			set
			{
				if (tileSetModelStem.DigitalCorrectionEnabled != value)
					tileSetModelStem.DigitalCorrectionEnabled = value;
			}
		}

		#endregion

		#region Interpolated autofocus functions

		/// <summary>
		/// Command to toggle the setting of focus point one
		/// </summary>
		public ICommand ToggleFocusPoint1Command { get; }

		/// <summary>
		/// Command to toggle the setting of focus point two
		/// </summary>
		public ICommand ToggleFocusPoint2Command { get; }

		/// <summary>
		/// Command to toggle the setting of focus point three
		/// </summary>
		public ICommand ToggleFocusPoint3Command { get; }

		/// <summary>
		/// Command to update the Z height of the tile set.
		/// </summary>
		public ICommand UpdateZHeightCommand { get; }

		/// <summary>
		/// When the focus method is INTERPOLATED, rebuilds the overlay from the stored points and
		/// updates the captions. Otherwise it only hides the overlay, leaving the captions as they
		/// were.
		/// </summary>
		private void SetPointsVisibility()
		{
			if (InterpolatedFocusOptionsVisible)
			{
				var data = CreateTemFocusInterpolationPositionData();
				interpolation?.ShowFpInterpolation(viewerObjectsService, data, CurrentTileLayer);

				ToggleButtonSetFocus1Content = FocusPoint1Set ? "Delete Focus 1" : "Set Focus 1";
				ToggleButtonSetFocus2Content = FocusPoint2Set ? "Delete Focus 2" : "Set Focus 2";
				ToggleButtonSetFocus3Content = FocusPoint3Set ? "Delete Focus 3" : "Set Focus 3";
			}
			else
			{
				interpolation?.HideFpInterpolation(viewerObjectsService);
			}
		}

		public string ToggleButtonSetFocus1Content
		{
			get => toggleButtonSetFocus1Content;
			private set
			{
				toggleButtonSetFocus1Content = value;
				OnPropertyChanged(nameof(ToggleButtonSetFocus1Content));
			}
		}

		/// <summary>
		/// Slot 0 is the first of three. An existing point is removed; otherwise the current stage
		/// position is stored. The overlay and captions then refresh. The second and third toggles
		/// work the same way on slots 1 and 2.
		/// </summary>
		private void ToggleFocusPoint1()
		{
			if (tileSetModelStem.GetFocusPoint(0) != null)
				tileSetModelStem.RemoveFocusPoint(0);
			else
				tileSetModelStem.StoreFocusPointAtCurrentStagePosition(0);

			SetPointsVisibility();
		}

		public string ToggleButtonSetFocus2Content
		{
			get => toggleButtonSetFocus2Content;
			private set
			{
				toggleButtonSetFocus2Content = value;
				OnPropertyChanged(nameof(ToggleButtonSetFocus2Content));
			}
		}

		private void ToggleFocusPoint2()
		{
			if (tileSetModelStem.GetFocusPoint(1) != null)
				tileSetModelStem.RemoveFocusPoint(1);
			else
				tileSetModelStem.StoreFocusPointAtCurrentStagePosition(1);

			SetPointsVisibility();
		}

		private void UpdateZHeight()
		{
			tileSetModelStem.UpdateZHeight();
		}

		public string ToggleButtonSetFocus3Content
		{
			get => toggleButtonSetFocus3Content;
			private set
			{
				toggleButtonSetFocus3Content = value;
				OnPropertyChanged(nameof(ToggleButtonSetFocus3Content));
			}
		}

		private void ToggleFocusPoint3()
		{
			if (tileSetModelStem.GetFocusPoint(2) != null)
				tileSetModelStem.RemoveFocusPoint(2);
			else
				tileSetModelStem.StoreFocusPointAtCurrentStagePosition(2);

			SetPointsVisibility();
		}

		/// <summary>
		/// Each stored point fills its matching position. Empty slots leave that position at the
		/// default of a new TemFocusInterpolationData.
		/// </summary>
		private TemFocusInterpolationData CreateTemFocusInterpolationPositionData()
		{
			var data = new TemFocusInterpolationData();
			if (tileSetModelStem.GetFocusPoint(0) != null)
				data.Point1Position = tileSetModelStem.GetFocusPoint(0).Value.Position;

			if (tileSetModelStem.GetFocusPoint(1) != null)
				data.Point2Position = tileSetModelStem.GetFocusPoint(1).Value.Position;

			if (tileSetModelStem.GetFocusPoint(2) != null)
				data.Point3Position = tileSetModelStem.GetFocusPoint(2).Value.Position;

			return data;
		}

		/// <summary>
		/// A point counts as set only if the slot holds a value and that value has a position. A
		/// stored point with a null position reads as unset, so its caption offers Set again.
		/// </summary>
		public bool FocusPoint1Set
		{
			get
			{
				var focusPoint1 = tileSetModelStem.GetFocusPoint(0);
				if (focusPoint1 == null)
					return false;

				return focusPoint1.Value.Position != null;
			}
		}

		public bool FocusPoint2Set
		{
			get
			{
				var focusPoint2 = tileSetModelStem.GetFocusPoint(1);
				if (focusPoint2 == null)
					return false;

				return focusPoint2.Value.Position != null;
			}
		}

		public bool FocusPoint3Set
		{
			get
			{
				var focusPoint3 = tileSetModelStem.GetFocusPoint(2);
				if (focusPoint3 == null)
					return false;

				return focusPoint3.Value.Position != null;
			}
		}

		public bool InterpolatedFocusOptionsVisible =>
			tileSetModelStem.FocusMethod == FocusMethod.INTERPOLATED;

		#endregion

		/// <summary>
		/// Tile layer changes can alter the total area and the tile count, so both are refreshed
		/// after the base handling.
		/// </summary>
		protected override void OnCurrentTileLayerPropertyChanged(string propertyName)
		{
			base.OnCurrentTileLayerPropertyChanged(propertyName);

			OnPropertyChanged(nameof(TotalArea));
			UpdateTileCount();
		}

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

		#region StemModel events

		/// <summary>
		/// Spot size, camera length and convergence angle come from the same optics group, so any
		/// optics change refreshes all of them, including the nanoprobe visibility.
		/// </summary>
		private void OnOpticsParametersChanged(object sender, EventArgs e)
		{
			OnPropertyChanged(nameof(SelectedSpotSize));
			OnPropertyChanged(nameof(CameraLength));
			OnPropertyChanged(nameof(BeamConvergenceAngle));
			OnPropertyChanged(nameof(BeamConvergenceAngleRange));
			OnPropertyChanged(nameof(BeamConvergenceAngleVisibility));
		}

		/// <summary>
		/// A focusing change may switch the focus method, so the enabled flags, the overlay and the
		/// captions are recomputed as well.
		/// </summary>
		private void OnFocusingParametersChanged(object sender, EventArgs e)
		{
			OnPropertyChanged(nameof(IntensityLens));
			OnPropertyChanged(nameof(ObjectiveExcitation));
			OnPropertyChanged(nameof(IntensityFocus));
			OnPropertyChanged(nameof(ObjectiveFocus));
			OnPropertyChanged(nameof(StageZ));
			OnPropertyChanged(nameof(InterpolatedFocusOptionsVisible));
			OnPropertyChanged(nameof(FocusingParametersEnabled));
			OnPropertyChanged(nameof(StageZParameterEnabled));
			SetPointsVisibility();
		}

		private void OnScanRotationChanged(object sender, EventArgs eventArgs)
		{
			OnPropertyChanged(nameof(StemScanRotation));
		}

		private void OnDwellTimeChanged(object sender, EventArgs e)
		{
			OnPropertyChanged(nameof(DwellTime));
			OnPropertyChanged(nameof(FrameTime));
		}

		/// <summary>
		/// ScanFieldOfView is re-announced because its range rules depend on the selected mode.
		/// </summary>
		private void OnSelectedMagnificationModeChanged(object sender, EventArgs e)
		{
			OnPropertyChanged(nameof(SelectedMagnificationMode));
			OnPropertyChanged(nameof(ScanFieldOfView));
		}

		private void OnScanFieldOfViewChanged(object sender, EventArgs e)
		{
			OnPropertyChanged(nameof(ScanFieldOfView));
			OnPropertyChanged(nameof(TilePixelSize));
		}

		private void OnStemMagnificationChanged(object sender, EventArgs e)
		{
			OnPropertyChanged(nameof(StemMagnification));
		}

		/// <summary>
		/// Pixel size, overlap in pixels and frame time all derive from the resolution; UpdateState
		/// then refreshes the commands.
		/// </summary>
		private void OnScanResolutionChanged(object sender, EventArgs e)
		{
			OnPropertyChanged(nameof(Resolution));
			OnPropertyChanged(nameof(TilePixelSize));
			OnPropertyChanged(nameof(OverlapHorizontalPixels));
			OnPropertyChanged(nameof(OverlapVerticalPixels));
			OnPropertyChanged(nameof(FrameTime));

			UpdateState();
		}

		/// <summary>
		/// Toggling analytics acquisition locks or unlocks resolution selection, so every property
		/// that depends on resolution is re-announced, along with dwell time.
		/// </summary>
		private void OnIsResolutionSelectionEnabledChanged(object sender, EventArgs e)
		{
			OnPropertyChanged(nameof(Resolution));
			OnPropertyChanged(nameof(TilePixelSize));
			OnPropertyChanged(nameof(OverlapHorizontalPixels));
			OnPropertyChanged(nameof(OverlapVerticalPixels));
			OnPropertyChanged(nameof(DwellTime));
			OnPropertyChanged(nameof(FrameTime));
			OnPropertyChanged(nameof(IsResolutionSelectionEnabled));
			OnPropertyChanged(nameof(IsResolutionSelectionDisabledTooltipVisible));

			UpdateState();
		}

		/// <summary>
		/// Digital correction affects the field of view and the values derived from it.
		/// </summary>
		private void OnDigitalCorrectionChanged(object sender, EventArgs e)
		{
			OnPropertyChanged(nameof(ImageCorrectionEnabled));
			OnPropertyChanged(nameof(ScanFieldOfView));
			OnPropertyChanged(nameof(TilePixelSize));
			OnPropertyChanged(nameof(OverlapHorizontalPixels));
			OnPropertyChanged(nameof(OverlapVerticalPixels));

			UpdateState();
		}

		private void OnInstrumentModeChanged(object sender, EventArgs e)
		{
			UpdateState();
		}

		private void OnGridTileLayersChanged(object sender, EventArgs e) => UpdateState();

		#endregion

		#region AutoFunctions

		/// <summary>
		/// The default template selection feeds the validation rules, so the usage flags are
		/// re-announced.
		/// </summary>
		private void AutoFunctionsDefaultTemplatesModel_OnSelectedTemplatesChanged(object sender, EventArgs e)
		{
			OnPropertyChanged(nameof(IsAutoFocusUsed));
			OnPropertyChanged(nameof(IsAutoEucentricUsed));
			OnPropertyChanged(nameof(IsOptiStemUsed));
			OnPropertyChanged(nameof(IsFocusOrOptiStemUsed));
		}

		/// <summary>
		/// Every acquisition-parameter command needs a connected microscope in STEM mode and an
		/// editable tile set.
		/// </summary>
		private bool CanExecuteAcqParamsCommand =>
			instrumentConfigurationModel.IsConnected && IsEditable &&
			instrumentConfigurationModel.InstrumentMode == InstrumentMode.STEM;

		private bool IsFromMicroscopeStateEnabled => CanExecuteAcqParamsCommand && CanEditAcquisitionParameters;

		private bool CanEditFocusPoint => CanExecuteAcqParamsCommand && CanEditAcquisitionParameters;

		/// <summary>
		/// Writing also requires the system to be unlocked and no acquisition job to be running,
		/// but unlike reading it does not require CanEditAcquisitionParameters.
		/// </summary>
		private bool IsToMicroscopeEnabled =>
			CanExecuteAcqParamsCommand &&
			!systemLockService.IsLocked &&
			!BackgroundTask.IsAcquisitionJobRunning(jobDirector);

		/// <summary>
		/// Being sealed, it cannot be overridden further, which matters because the constructor
		/// calls it. The command requery and grid-mask refresh are queued on the dispatcher, while
		/// SetPointsVisibility runs synchronously.
		/// </summary>
		protected sealed override void UpdateState()
		{
			base.UpdateState();
			dispatcherService?.BeginInvoke(CommandManager.InvalidateRequerySuggested);
			SetPointsVisibility();

			dispatcherService.BeginInvoke(() =>
				GridMaskSelectionVm.UpdateGridMaskList(CurrentTileLayer, tileSetModelStem, CanEditAcquisitionParameters));

			((MapsCommand)AcqParamsFromMicroscopeStateCommand).RaiseCanExecuteChanged();
		}

		/// <summary>
		/// Builds one child view model per function in the container, looking up its view by
		/// view-model type and subscribing to its template and Mode changes. An active focus or
		/// OptiStem function forces QUICK_AUTO_FOCUS. If the container holds two functions of one
		/// type, the later one replaces the property, but both stay in ListOfAutoFunctionVMs.
		/// </summary>
		private void PopulateAutoFunctions()
		{

			if (tileSetModelStem.AutoFunctionsContainer.AutoFunctions == null) return;

			foreach (IAutoFunction function in tileSetModelStem.AutoFunctionsContainer.AutoFunctions)
			{
				AutoFunctionViewModelBase vm;
				System.Windows.Controls.Control controlView;
				switch (function.Definition.Type)
				{
					case AutoFunctionType.AutoFocus:
						controlView = viewLookupService.GetView(typeof(AutoFocusViewModelStem));
						vm = new AutoFocusViewModelStem(function, tileSetModelStem, instrumentConfigurationModel,
							this, controlView, eventAggregator, tileSetTemplatesService);
						vm.SelectedAutoFunctionTemplateChanged += OnAutoFocusCustomTemplateChanged;
						function.Settings.PropertyChanged += OnAutoFocusSettingsPropertyChanged;
						AutoFocusViewModel = vm;
						if (IsAutoFocusUsed)
						{
							tileSetModelStem.FocusMethod = FocusMethod.QUICK_AUTO_FOCUS;
						}
						break;

					case AutoFunctionType.AutoEucentric:
						controlView = viewLookupService.GetView(typeof(AutoEucentricViewModelStem));
						vm = new AutoEucentricViewModelStem(function, tileSetModelStem, this, controlView, eventAggregator, tileSetTemplatesService);
						vm.SelectedAutoFunctionTemplateChanged += OnAutoEucentricCustomTemplateChanged;
						function.Settings.PropertyChanged += OnAutoEucentricSettingsPropertyChanged;
						AutoEucentricViewModel = vm;
						break;

					case AutoFunctionType.OptiStem:
						// A disabled OptiStem entry is skipped entirely, so it gets no view model,
						// no subscriptions and no list entry.
						if (!TemConfiguration.Current.EnableOptiStem)
							continue;
						controlView = viewLookupService.GetView(typeof(OptiStemViewModel));
						vm = new OptiStemViewModel(function, tileSetModelStem, instrumentConfigurationModel,
							this, controlView, eventAggregator, tileSetTemplatesService);
						vm.SelectedAutoFunctionTemplateChanged += OnOptiStemCustomTemplateChanged;
						function.Settings.PropertyChanged += OnOptiStemSettingsPropertyChanged;
						OptiStemViewModel = vm;
						if (IsOptiStemUsed)
						{
							tileSetModelStem.FocusMethod = FocusMethod.QUICK_AUTO_FOCUS;
						}
						break;

					// Any function type other than the three handled here throws, stopping the
					// rest of the population.
					default:
						throw new InvalidOperationException(string.Format(
							Properties.Resources.TileSetViewModel_PopulateAutoFunctions_UnknownAutoFunctionRequested, function.Definition.DisplayName));
				}
				ListOfAutoFunctionVMs.Add(vm);
			}
		}

		/// <summary>
		/// Wraps each detector's name and parameters; a null dictionary leaves the collection
		/// empty.
		/// </summary>
		private void PopulateStemDetectorParameters()
		{
			if (tileSetModelStem.StemDetectorParameters == null) return;
			foreach (var stemDetectorParameterKvp in tileSetModelStem.StemDetectorParameters)
			{
				var stemDetectorViewModel = new StemDetectorParametersViewModel(stemDetectorParameterKvp.Key, stemDetectorParameterKvp.Value);
				StemDetectorParameters.Add(stemDetectorViewModel);
			}
		}

		/// <summary>
		/// Only Mode changes matter, because only the mode decides whether OptiStem forces the
		/// focus method.
		/// </summary>
		private void OnOptiStemSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
		{
			if (args.PropertyName != nameof(IAutoFunctionSettings.Mode))
			{
				return;
			}

			UpdateFocusMethod();
		}

		/// <summary>
		/// Eucentric mode changes only affect the usage flag, not the focus method.
		/// </summary>
		private void OnAutoEucentricSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
		{
			if (args.PropertyName != nameof(IAutoFunctionSettings.Mode))
			{
				return;
			}

			OnPropertyChanged(nameof(IsAutoEucentricUsed));
		}

		private void OnAutoFocusSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
		{
			if (args.PropertyName != nameof(IAutoFunctionSettings.Mode))
			{
				return;
			}

			UpdateFocusMethod();
		}

		/// <summary>
		/// Any active focus or OptiStem function selects QUICK_AUTO_FOCUS. Otherwise the method
		/// becomes DECELERATING, replacing any earlier choice, including INTERPOLATED or NONE.
		/// Example: turning auto focus off while OptiStem is deactivated gives DECELERATING.
		/// </summary>
		private void UpdateFocusMethod()
		{
			tileSetModelStem.FocusMethod =
				IsFocusOrOptiStemUsed ? FocusMethod.QUICK_AUTO_FOCUS : FocusMethod.DECELERATING;

			OnPropertyChanged(nameof(IsAutoFocusUsed));
			OnPropertyChanged(nameof(IsOptiStemUsed));
			OnPropertyChanged(nameof(IsFocusOrOptiStemUsed));
			OnPropertyChanged(nameof(SelectedFocusMethod));
			OnPropertyChanged(nameof(FocusMethodTooltip));
			OnPropertyChanged(nameof(StageZParameterEnabled));
		}

		/// <summary>
		/// A custom template that is not the current default is looked up in StemTemplates, and its
		/// magnification mode must equal the tile set's; an unknown Guid or non-STEM parameters
		/// count as invalid. With no custom template, or one equal to the default, the default
		/// parameters for the instrument mode are compared instead, and a missing default is also
		/// invalid.
		/// </summary>
		private bool IsUsedAutoFocusTemplateValid()
		{
			if (AutoFocusViewModel.SelectedAutoFunctionTemplate.Guid != Guid.Empty)
			{
				if (!(autoFunctionsDefaultTemplatesModel.IsDefaultAutoFocusTemplateSelected(tileSetModelStem.InstrumentMode) &&
					  AutoFocusViewModel.SelectedAutoFunctionTemplate.Guid ==
					  autoFunctionsDefaultTemplatesModel.SelectedTemplatesStem.AutoFocusTemplateSettings.Guid))
				{
					var workflowFocusParameters = autoFunctionsDefaultTemplatesModel.StemTemplates
						.Find(x => x.Guid == AutoFocusViewModel.SelectedAutoFunctionTemplate.Guid)?.AcquisitionParameters as AcquisitionParametersStem;
					if (workflowFocusParameters != null)
					{
						return workflowFocusParameters.StemMagnificationMode == tileSetModelStem.StemMagnificationMode;
					}

					return false;
				}
			}

			var autoFocusTemplate = autoFunctionsDefaultTemplatesModel.GetSelectedAutoFocusTemplateParametersForMode(tileSetModelStem.InstrumentMode) as IAcquisitionParametersStem;
			if (autoFocusTemplate != null)
			{
				return tileSetModelStem.StemMagnificationMode == autoFocusTemplate.StemMagnificationMode;
			}

			return false;
		}

		/// <summary>
		/// Same decision as IsUsedAutoFocusTemplateValid, keyed on OptiStemViewModel's selection
		/// and compared against the default auto-focus template.
		/// </summary>
		private bool IsUsedOptiStemTemplateValid()
		{
			if (OptiStemViewModel.SelectedAutoFunctionTemplate.Guid != Guid.Empty)
			{
				if (!(autoFunctionsDefaultTemplatesModel.IsDefaultAutoFocusTemplateSelected(tileSetModelStem.InstrumentMode) &&
					  OptiStemViewModel.SelectedAutoFunctionTemplate.Guid ==
					  autoFunctionsDefaultTemplatesModel.SelectedTemplatesStem.AutoFocusTemplateSettings.Guid))
				{
					var workflowFocusParameters = autoFunctionsDefaultTemplatesModel.StemTemplates
						.Find(x => x.Guid == OptiStemViewModel.SelectedAutoFunctionTemplate.Guid)?.AcquisitionParameters as AcquisitionParametersStem;
					if (workflowFocusParameters != null)
					{
						return workflowFocusParameters.StemMagnificationMode == tileSetModelStem.StemMagnificationMode;
					}

					return false;
				}
			}

			var autoFocusTemplate = autoFunctionsDefaultTemplatesModel.GetSelectedAutoFocusTemplateParametersForMode(tileSetModelStem.InstrumentMode) as IAcquisitionParametersStem;
			if (autoFocusTemplate != null)
			{
				return tileSetModelStem.StemMagnificationMode == autoFocusTemplate.StemMagnificationMode;
			}

			return false;
		}

		/// <summary>
		/// Stores the child's chosen template in the model's container settings, then UpdateState
		/// refreshes commands and overlays. The auto-focus and OptiStem handlers below do the same
		/// for their own slots.
		/// </summary>
		private void OnAutoEucentricCustomTemplateChanged(object sender, AutoFunctionTemplateChangedEventArgs e)
		{
			tileSetModelStem.AutoFunctionsContainer.AutoFunctionTemplatesSettings.AutoEucentricTemplateSettings =
				e.AutoFunctionTemplateSettings;
			UpdateState();
		}

		private void OnAutoFocusCustomTemplateChanged(object sender, AutoFunctionTemplateChangedEventArgs e)
		{
			tileSetModelStem.AutoFunctionsContainer.AutoFunctionTemplatesSettings.AutoFocusTemplateSettings =
				e.AutoFunctionTemplateSettings;
			UpdateState();
		}

		private void OnOptiStemCustomTemplateChanged(object sender, AutoFunctionTemplateChangedEventArgs e)
		{
			tileSetModelStem.AutoFunctionsContainer.AutoFunctionTemplatesSettings.OptiStemTemplateSettings =
				e.AutoFunctionTemplateSettings;
			UpdateState();
		}

		#endregion

		#region StemDetectors

		/// <summary>
		/// Selection changes can invalidate the default detector and the single-selection flag, so
		/// both are re-announced with the names.
		/// </summary>
		private void OnDetectorParametersChanged(object sender, EventArgs e)
		{
			OnPropertyChanged(nameof(SelectedStemDetectorNames));
			OnPropertyChanged(nameof(SelectedDefaultStemDetector));
			OnPropertyChanged(nameof(IsOnlyOneDetectorSelected));
		}

		private void OnSelectedDefaultStemDetectorChanged(object sender, EventArgs e)
		{
			OnPropertyChanged(nameof(SelectedDefaultStemDetector));
		}

		#endregion StemDetectors
	}
}
