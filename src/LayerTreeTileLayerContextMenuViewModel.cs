/*
 * Backs the layer-tree context menu for a tile layer with commands that push grid settings to the
 * microscope, pull microscope settings into the grid, save a tiling correction, start
 * magnification alignment and queue iDPC processing, each paired with a bindable Can* flag.
 * UpdateState recomputes every flag from the microscope connection, the system lock, the job
 * director state and the current selection, and reruns whenever a subscribed service reports a
 * change. Command actions re-read selectionService.CurrentLayer when they execute, so they act on
 * the layer that is current at click time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.TEM.Manager;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;
using Rendario.Applications.Perseus.Plugin.TEM.ViewModels.Properties;
using Maps.Common.PerseusBase;
using Maps.LoggingService;
using Maps.Plugins.DataTypes;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using MessageDialog = Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.ViewModels;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    public class LayerTreeTileLayerContextMenuViewModel : ViewModelBase
    {
        private readonly IMicroscopeManager microscopeManager;
        private readonly IMicroscope microscope;
        private readonly ISelectionService selectionService;
        private readonly IDispatcherService dispatcherService;
        private readonly ISystemLockService systemLockService;
        private readonly IDialogService dialogService;
        private readonly IAcquisitionJobDirector jobDirector;
        private readonly ITemTileLayerManager tileLayerManager;
        private readonly ITilingCorrectionsService tilingCorrectionsService;
        private readonly IStitchingService stitchingService;
        private readonly IIdpcProcessingService idpcProcessingService;
        private readonly MagnificationAlignmentEngine magnificationAlignmentEngine;
        private readonly RegistrationQualityChecker registrationQualityChecker;
        /// <summary>
        /// Backing fields for the Can* and TilingCorrectionsEnabled properties; in this class they
        /// are written only through UpdateState.
        /// </summary>
        private bool canApplyGridSettingsToMicroscope;
        private bool canApplyMicroscopeSettingsToGrid;
        private bool canAlignMagnification;
        private bool canSaveAsTilingCorrection;
        private bool tilingCorrectionsEnabled;
        private bool canProcessIdpcImage;

        /// <summary>
        /// layersManagerService is not stored; it is used only to subscribe to the tile-layer reset
        /// and resize events.
        /// </summary>
        public LayerTreeTileLayerContextMenuViewModel(IMicroscopeManager microscopeManager, IMicroscope microscope, ITemTileLayerManager tileLayerManager,
            MagnificationAlignmentEngine magnificationAlignmentEngine, ISelectionService selectionService, IDispatcherService dispatcherService,
            ISystemLockService systemLockService, IAcquisitionJobDirector jobDirector, IDialogService dialogService,
            ILayersManagerService layersManagerService, ITilingCorrectionsService tilingCorrectionsService, IStitchingService stitchingService,
            IIdpcProcessingService idpcProcessingService)
        {
            this.microscopeManager = microscopeManager;
            this.microscope = microscope;
            this.tileLayerManager = tileLayerManager;
            this.selectionService = selectionService;
            this.dispatcherService = dispatcherService;
            this.systemLockService = systemLockService;
            this.jobDirector = jobDirector;
            this.dialogService = dialogService;
            this.tilingCorrectionsService = tilingCorrectionsService;
            this.stitchingService = stitchingService;
            this.idpcProcessingService = idpcProcessingService;

            // All of these events funnel into EventHandlerUpdateState, so a change in selection,
            // lock, connection, instrument mode, job state or tile layer shape recomputes every
            // flag at once.
            this.selectionService.CurrentLayerChanged += EventHandlerUpdateState;
            this.selectionService.SelectedLayersChanged += EventHandlerUpdateState;
            this.systemLockService.IsLockedChanged += EventHandlerUpdateState;
            this.microscope.IsConnectedChanged += EventHandlerUpdateState;
            this.microscope.InstrumentModeChanged += EventHandlerUpdateState;
            this.jobDirector.StateChanged += EventHandlerUpdateState;

            layersManagerService.TileLayerReset += EventHandlerUpdateState;
            layersManagerService.TileLayerResized += EventHandlerUpdateState;
            this.magnificationAlignmentEngine = magnificationAlignmentEngine;
            // The engine's busy event goes to a separate handler that calls UpdateState directly
            // rather than through the dispatcher.
            this.magnificationAlignmentEngine.IsMagnificationAlignmentBusyChanged += MagnificationAlignmentEngineOnIsMagnificationAlignmentBusyChanged;

            ApplyGridSettingsToMicroscopeCommand = new MapsCommand((_) => ApplyGridSettingsToMicroscope(), nameof(ApplyGridSettingsToMicroscopeCommand));
            ApplyMicroscopeSettingsToGridCommand = new MapsCommand((_) => ApplyMicroscopeSettingsToGrid(), nameof(ApplyMicroscopeSettingsToGridCommand));
            // Only the save, alignment and iDPC commands get a can-execute predicate; the two
            // apply commands are created without one.
            SaveAsTilingCorrectionCommand = new MapsCommand((_) => SaveAsTilingCorrection(), (_) => CanSaveAsTilingCorrection, nameof(SaveAsTilingCorrectionCommand));
            MagnificationAlignmentCommand = new MapsCommand((_) => magnificationAlignmentEngine.MagnificationAlign(), CanMagnificationAlign, nameof(MagnificationAlignmentCommand));
            ProcessIdpcImageCommand = new MapsCommand((_) => ProcessIdpcImage(), (_) => CanProcessIdpcImage, nameof(ProcessIdpcImageCommand));
            // The checker lives as long as this view model and is reset at the start of each save.
            registrationQualityChecker = new RegistrationQualityChecker();

            // Must run after the commands exist, because the CanAlignMagnification setter calls
            // MagnificationAlignmentCommand.RaiseCanExecuteChanged.
            UpdateState();
        }

        private void MagnificationAlignmentEngineOnIsMagnificationAlignmentBusyChanged(object sender, EventArgs e)
        {
            UpdateState();
        }

        /// <summary>
        /// Queues the recompute on the dispatcher with BeginInvoke instead of running it on the
        /// thread that raised the event.
        /// </summary>
        private void EventHandlerUpdateState(object sender, EventArgs e)
        {
            dispatcherService.BeginInvoke(UpdateState);

        }

        /// <summary>
        /// Recomputes all six flags from scratch. canServe needs a connected microscope, no system
        /// lock and an idle job director (JobState.None). When the current layer is not a tile
        /// layer, tileLayer is null and layerIsTileLayer is false, so the &amp;&amp; chains
        /// short-circuit before tileLayer is dereferenced in the first, second and fourth flags. An
        /// exception is logged, and flags not yet assigned keep their previous values.
        /// </summary>
        private void UpdateState()
        {
            try
            {
                bool canServe = microscope.IsConnected && !systemLockService.IsLocked && (jobDirector.State == JobState.None);
                bool layerIsTileLayer = (selectionService.CurrentLayer is ITileLayer);
                ITileLayer tileLayer = selectionService.CurrentLayer as ITileLayer;
                bool layerOwnedByPlugin = layerIsTileLayer && (tileLayerManager.CanServe(tileLayer));
                bool layerAllowsChanges = layerIsTileLayer && (selectionService.CurrentLayer.Permissions.HasFlag(LayerPermission.Modify));


                CanApplyGridSettingsToMicroscope = canServe && layerOwnedByPlugin && layerAllowsChanges;
                // Microscope settings may be pulled into the grid only while the layer has no
                // acquired tiles; pushing grid settings to the microscope has no such restriction.
                CanApplyMicroscopeSettingsToGrid = canServe && layerOwnedByPlugin && !tileLayer.HasAcquiredTiles && layerAllowsChanges;
                // Combines the engine's own check of connection, busy state and selection with the
                // current layer's Modify permission; the setter also refreshes
                // MagnificationAlignmentCommand.
                CanAlignMagnification = magnificationAlignmentEngine.CanMagnificationAlign() && layerAllowsChanges;
                // Saving a correction ignores canServe: it needs only a plugin-owned layer with
                // acquired tiles, not a connected or idle microscope.
                CanSaveAsTilingCorrection = layerOwnedByPlugin && tileLayer.HasAcquiredTiles;
                TilingCorrectionsEnabled = !tileLayerManager.IsStemTileLayer(tileLayer);
                CanProcessIdpcImage = idpcProcessingService.CanProcessIdpc(tileLayer);
            }
            catch (Exception exception)
            {
                Log.Error(this, String.Format(Resources.LayerTreeTileLayerContextMenuViewModel_ExceptionCaughtIn, "UpdateState"), exception);
            }
        }

        /// <summary>
        /// Each of these setters raises property-changed on every assignment, even when the value
        /// is unchanged.
        /// </summary>
        public bool CanApplyGridSettingsToMicroscope
        {
            get { return canApplyGridSettingsToMicroscope; }
            set
            {
                canApplyGridSettingsToMicroscope = value;
                OnPropertyChanged(() => CanApplyGridSettingsToMicroscope);
            }
        }

        public bool CanApplyMicroscopeSettingsToGrid
        {
            get { return canApplyMicroscopeSettingsToGrid; }
            set
            {
                canApplyMicroscopeSettingsToGrid = value;
                OnPropertyChanged(() => CanApplyMicroscopeSettingsToGrid);
            }
        }

        public bool CanAlignMagnification
        {
            get { return canAlignMagnification; }
            set
            {
                canAlignMagnification = value;
                OnPropertyChanged(() => CanAlignMagnification);
                MagnificationAlignmentCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Failures are logged and shown as an unexpected-error dialog rather than thrown out of
        /// the command.
        /// </summary>
        private void ApplyGridSettingsToMicroscope()
        {
            try
            {
                ITileLayer tileLayer = selectionService.CurrentLayer as ITileLayer;
                microscopeManager.ApplyTileSetDefinition(this, tileLayer);
            }
            catch (Exception exception)
            {
                Log.Error(this, String.Format(Resources.LayerTreeTileLayerContextMenuViewModel_ExceptionCaughtIn, "ApplyGridSettingsToMicroscope"), exception);
                dialogService.ShowUnexpectedError(Resources.LayerTreeTileLayerContextMenuViewModel_ApplyGridSettingsToMicroscope_UnableToApplyGridSettings, exception);
            }
        }

        private void ApplyMicroscopeSettingsToGrid()
        {
            try
            {
                ITileLayer tileLayer = selectionService.CurrentLayer as ITileLayer;
                microscopeManager.ApplyMicroscopeSettings(tileLayer);
            }
            catch (Exception exception)
            {
                Log.Error(this, String.Format(Resources.LayerTreeTileLayerContextMenuViewModel_ExceptionCaughtIn, "ApplyMicroscopeSettingsToGrid"), exception);
                dialogService.ShowUnexpectedError(Resources.LayerTreeTileLayerContextMenuViewModel_ApplyMicroscopeSettingsToGrid_UnableToApplyMicroscopeSettings, exception);
            }
        }

        public IMapsCommand ApplyGridSettingsToMicroscopeCommand { get; }

        public IMapsCommand ApplyMicroscopeSettingsToGridCommand { get; }

        public IMapsCommand SaveAsTilingCorrectionCommand { get; }

        public IMapsCommand MagnificationAlignmentCommand { get; }
        public IMapsCommand ProcessIdpcImageCommand { get; }

        public bool CanSaveAsTilingCorrection
        {
            get { return canSaveAsTilingCorrection; }
            set
            {
                canSaveAsTilingCorrection = value;
                OnPropertyChanged(() => CanSaveAsTilingCorrection);
            }
        }

        public bool TilingCorrectionsEnabled
        {
            get { return tilingCorrectionsEnabled; }
            set
            {
                tilingCorrectionsEnabled = value;
                OnPropertyChanged(() => TilingCorrectionsEnabled);
            }
        }

        public bool CanProcessIdpcImage
        {
            get { return canProcessIdpcImage; }
            set
            {
                canProcessIdpcImage = value;
                OnPropertyChanged(() => CanProcessIdpcImage);
            }
        }

        private void SaveAsTilingCorrection()
        {
            registrationQualityChecker.Reset();

            ITileLayer tileLayer = selectionService.CurrentLayer as ITileLayer;
            (ITemAcquisitionParameters parameters, InstrumentMode mode) = tileLayerManager.GetTileLayerParametersWithMode(tileLayer);

            // CreateCorrectionKey throws NotSupportedException for STEM or any mode other than TEM
            // and EFTEM, so that happens before any metric is read or any dialog appears.
            TilingCorrectionKey key = CreateCorrectionKey(mode, parameters);

            Angle scanRotationOffset = stitchingService.GetScanRotationOffset(tileLayer);
            double hfwCorrection = stitchingService.GetHfwCorrection(tileLayer);
            double maxErrorMargin = stitchingService.GetMaxErrorMargin(tileLayer);

            int failedRegistrations = stitchingService.GetInvalidRegistrationCount(tileLayer);
            int validRegistrations = stitchingService.GetValidRegistrationCount(tileLayer);
            double averageRelativePositionDiffSize = stitchingService.GetAverageRelativePositionDiffSize(tileLayer);

            // When the acquisition parameters record a tiling correction that was already used,
            // the measured values are combined with it. For example, a measured HFW correction of
            // 1.02 with a used scale of 0.98 gives 1.02 × 0.98 = 0.9996, and the used angle is
            // added to the scan rotation offset. Both Scale and Angle must be present; otherwise
            // the raw measurements are kept.
            if (parameters is IAcquisitionParametersTemEftem eftemParameters)
            {
                if (eftemParameters.UsedTilingCorrection?.Scale != null && eftemParameters.UsedTilingCorrection?.Angle != null)
                {
                    hfwCorrection *= eftemParameters.UsedTilingCorrection.Scale.Value;
                    scanRotationOffset += eftemParameters.UsedTilingCorrection.Angle.Value;
                }
            }

            // Validity is checked before the quality checks, so an invalid tile set gets only the
            // explanatory message and never the correction dialog.
            if (!IsTileSetValidForCorrection(tileLayer, failedRegistrations, validRegistrations))
            {
                CorrectionCannotBeSavedDialog();
                return;
            }

            // Runs each quality check in turn on the reset checker and takes the combined result,
            // which is shown in the confirmation dialog and stored with the correction.
            RegistrationQuality registrationQuality = registrationQualityChecker
                .CheckInvalidRegistrationCount(failedRegistrations)
                .CheckTileSetOverlapSize(tileLayer)
                .CheckTileSetDimensions(tileLayer)
                .CheckCorrectionErrorMargin(tileLayer, maxErrorMargin)
                .CheckTilingErrorSize(tileLayer, averageRelativePositionDiffSize)
                .GetResult();


            // Cancelling here stores nothing.
            bool doCorrection = CreateTilingCorrectionDialog(hfwCorrection, scanRotationOffset, registrationQuality);

            if (!doCorrection)
            {
                return;
            }

            // Defaults to true so a key with no stored correction is added without asking; an
            // existing correction is replaced only if the user agrees.
            bool canAddCorrection = true;

            TilingCorrection tilingCorrection = tilingCorrectionsService.GetCorrection(key);
            if (tilingCorrection != null)
            {
                canAddCorrection = CanOverWriteDialog(tilingCorrection);
            }

            if (canAddCorrection)
            {
                tilingCorrectionsService.AddCorrection(key, hfwCorrection, scanRotationOffset, registrationQuality);
            }
        }

        /// <summary>
        /// Shows the proposed scale and angle with the quality result in an OK/Cancel dialog; only
        /// OK counts as consent.
        /// </summary>
        private bool CreateTilingCorrectionDialog(double scale, Angle angle, RegistrationQuality registrationQuality)
        {
            var dialogViewModel = new CreateTilingCorrectionDialogViewModel(scale, angle, registrationQuality);
            MessageDialog.Result result = dialogService.ShowCustomContentDialog("Create Tiling Correction",
                dialogViewModel, MessageDialog.ButtonPreset.OK_Cancel);

            return result == MessageDialog.Result.OK;
        }

        /// <summary>
        /// The expected registration count is the number of adjacent tile pairs, Columns × (Rows −
        /// 1) plus Rows × (Columns − 1), so 3 columns by 2 rows give 3×1 + 2×2 = 7. The set is
        /// rejected if either overlap is not positive, it is a single tile, every expected
        /// registration failed, none succeeded, or not all tiles are acquired.
        /// </summary>
        private bool IsTileSetValidForCorrection(ITileLayer tileLayer, int failedRegistrations, int validRegistrations)
        {
            uint numberOfExpectedRegistrations = (tileLayer.Columns * (tileLayer.Rows - 1)) + (tileLayer.Rows * (tileLayer.Columns - 1));
            if (tileLayer.HorizontalOverlap <= 0 || tileLayer.VerticalOverlap <= 0 || (tileLayer.Columns == 1 && tileLayer.Rows == 1) ||
                failedRegistrations == numberOfExpectedRegistrations || validRegistrations == 0 ||
                !tileLayer.AllTilesAreAcquired)
            {
                return false;
            }

            return true;
        }

        private void CorrectionCannotBeSavedDialog()
        {
            dialogService.ShowMessage("Tiling correction cannot be saved",
                "Tiling correction for this tile set is not available. " +
                "The tile set must have successfully registered tile overlaps, and valid stitching profile selected.");
        }

        /// <summary>
        /// Returns true only when the user answers YES.
        /// </summary>
        private bool CanOverWriteDialog(TilingCorrection correction)
        {
            MessageDialog.Result result = dialogService.ShowMessage("Correction already exists",
                "Correction for this mode and magnification already exists. Do you wish to overwrite it?",
                MessageDialog.ButtonPreset.YES_NO);

            return result == MessageDialog.Result.YES;
        }

        /// <summary>
        /// TEM and EFTEM share one branch, and both read the parameters as
        /// IAcquisitionParametersTemEftem. Magnification is rounded half away from zero, so 2450.5
        /// becomes 2451 and 2449.4 becomes 2449, and nearby magnifications share a key. The Mi
        /// magnification mode maps to the Low range and every other mode to High.
        /// </summary>
        private TilingCorrectionKey CreateCorrectionKey(InstrumentMode mode, ITemAcquisitionParameters parameters)
        {
            switch (mode)
            {
                case InstrumentMode.TEM:
                case InstrumentMode.EFTEM:
                    {
                        var eftemParameters = parameters as IAcquisitionParametersTemEftem;
                        string camera = eftemParameters.CameraName;
                        ProbeModeTem probeMode = eftemParameters.ProbeMode.Value;
                        int roundedMagnification = (int)Math.Round(eftemParameters.Magnification.Value, MidpointRounding.AwayFromZero);
                        MagnificationRange magRange = eftemParameters.MagnificationMode == MagnificationModeTem.Mi
                            ? MagnificationRange.Low
                            : MagnificationRange.High;

                        return new TilingCorrectionKey(mode, camera, roundedMagnification, probeMode, magRange);
                    }

                case InstrumentMode.STEM:
                    throw new NotSupportedException($"STEM mode is not supported.");
                default:
                    throw new NotSupportedException($"{mode} mode is not supported.");

            }
        }

        /// <summary>
        /// Serves as the can-execute predicate of MagnificationAlignmentCommand. It first requires
        /// the cached CanAlignMagnification flag, then a non-empty selection in which every layer
        /// is a tile layer the manager can align. A single non-tile layer or a single refusal
        /// disables the command.
        /// </summary>
        private bool CanMagnificationAlign()
        {
            if (!CanAlignMagnification)
            {
                return false;
            }

            IList<ILayer> layers = selectionService.SelectedLayers;

            if (layers.Count == 0)
            {
                return false;
            }

            foreach (ILayer layer in layers)
            {
                if (!(layer is ITileLayer tileLayer))
                {
                    return false;
                }

                if (!tileLayerManager.CanAlign(AlignmentType.Magnification, tileLayer))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks CanProcessIdpc again at execution instead of relying on the cached flag, and
        /// explains the STEM and DPC requirement if that check fails. If a channel named exactly
        /// "iDPC" already exists, the user is asked to confirm replacing it. Only an explicit NO
        /// cancels; any other result queues the job.
        /// </summary>
        private void ProcessIdpcImage()
        {
            ITileLayer tileLayer = selectionService.CurrentLayer as ITileLayer;

            if (!idpcProcessingService.CanProcessIdpc(tileLayer))
            {
                dialogService.ShowMessage("Processing iDPC ",
                    "iDPC Processing job cannot be queued for " + tileLayer.DisplayName + "." + Environment.NewLine +
                    "iDPC Processing is only allowed for STEM tile sets acquired with DPC mode enabled.");
            }
            else
            {
                if (tileLayer.ChannelDefinitions.Any(channel => channel.DisplayName == "iDPC"))
                {
                    MessageDialog.Result result = dialogService.ShowMessage("Processing iDPC ",
                    "Processing iDPC on " + tileLayer.DisplayName + " tile layer will replace the current iDPC image." + Environment.NewLine +
                    "Do you want to queue iDPC processing job?",
                    messageButtons: MessageDialog.ButtonPreset.YES_NO,
                    dialogIcon: MessageDialog.DialogIcon.Question);

                    if (result == MessageDialog.Result.NO)
                    {
                        return;
                    }
                }

                idpcProcessingService.QueueIdpcProcessing(tileLayer);
            }
        }
    }
}
