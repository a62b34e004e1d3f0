/*
 * Takes one image from the connected microscope in its current instrument mode (Tem, Eftem or
 * Stem) and adds it to the project as a snapshot. A caller checks CanTakeSnapshot first.
 * TakeSnapshotWithoutStageMove then marks a snapshot as in progress under a lock, shows a progress
 * dialog, and hands InternalSnapshot to the background runner with DoneTakingSnapshot as the
 * second callback. DoneTakingSnapshot closes the dialog and clears the flag. InternalSnapshot may
 * open closed column valves once the user confirms, then builds mode-specific acquisition
 * parameters, checks field-of-view calibration, grabs the image and records it with stage
 * position, Hfw and rotation. Separately, a layer-added handler stores metadata for new snapshot
 * layers that have none yet.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Rendario.Applications.Perseus.Interfaces;
using Rendario.Applications.Perseus.Plugin.TEM.Manager;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.Helper;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;
using Rendario.Applications.Perseus.Plugin.TEM.ViewModels.Properties;
using Maps.Common.PerseusBase;
using Maps.Common.Services.Metadata.Interfaces;
using Maps.LoggingService;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.Interfaces.Services.DialogFactoryService;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog.Contents;
using Rendario.Applications.Perseus.Base.Types;
using Maps.Common.Extensions;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    [ExcludeFromCodeCoverage]
    public class SnapshotAcquisitionEngine
    {
        private readonly IMicroscopeManager microscopeManager;
        private readonly IMicroscope microscope;
        private readonly TemAppSettings temAppSettings;
        private readonly IImageDataService imageDataService;
        private readonly IDialogService dialogService;
        private readonly ISystemLockService systemLockService;
        private readonly IDialogFactoryService dialogFactoryService;
        private readonly IAcquisitionJobDirector jobDirector;
        private readonly IMetadataService metadataService;
        /// <summary>
        /// Receives InternalSnapshot as the work and DoneTakingSnapshot as the follow-up callback
        /// in TakeSnapshotWithoutStageMove.
        /// </summary>
        private readonly IBackgroundRunnable backgroundTask;

        /// <summary>
        /// Blocks overlapping snapshots. It is set only by CheckAndPutInProgress and cleared only
        /// by DoneTakingSnapshot, both under snapshotProgressLock.
        /// </summary>
        private bool snapshotInProgress;
        /// <summary>
        /// Identity object passed to every GrabImage call from this engine; no C# lock statement in
        /// this class uses it.
        /// </summary>
        private readonly object instrumentLockKey = new object();
        /// <summary>
        /// Serialises the test-and-set of snapshotInProgress and the creation and disposal of the
        /// dialog, which run on the calling thread and in the completion callback.
        /// </summary>
        private readonly object snapshotProgressLock = new object();
        /// <summary>
        /// Created in ShowSnapshotMessage and disposed in DoneTakingSnapshot. At most one exists at
        /// a time, because the in-progress flag stops a second start.
        /// </summary>
        private IProgressDialogViewModel<IProgressContentViewModel> snapshotWorkingDialog;

        /// <summary>
        /// The watcher itself is not stored; only its LayerAdded event is subscribed. Nothing in
        /// this class removes that subscription.
        /// </summary>
        public SnapshotAcquisitionEngine(IMicroscopeManager microscopeManager, IMicroscope microscope, IImageDataService imageDataService,
            IDialogService dialogService, TemAppSettings temAppSettings, ISystemLockService systemLockService, 
            IDialogFactoryService dialogFactoryService, IAcquisitionJobDirector jobDirector, IProjectWatcher projectWatcher, 
            IMetadataService metadataService, IBackgroundRunnable backgroundTask)
        {
            this.microscopeManager = microscopeManager;
            this.microscope = microscope;
            this.imageDataService = imageDataService;
            this.dialogService = dialogService;
            this.temAppSettings = temAppSettings;
            this.systemLockService = systemLockService;
            this.dialogFactoryService = dialogFactoryService;
            this.jobDirector = jobDirector;
            this.metadataService = metadataService;
            this.backgroundTask = backgroundTask;

            projectWatcher.LayerAdded += ProjectWatcher_OnLayerAdded;
        }

        /// <summary>
        /// True only when the microscope is connected, is in a supported mode, the system is not
        /// locked and no acquisition job is running. Any exception from these checks is logged and
        /// reported as false. An already running snapshot is not checked here;
        /// TakeSnapshotWithoutStageMove rejects that case itself.
        /// </summary>
        public bool CanTakeSnapshot()
		{
            try
            {
                return microscope.IsConnected &&
                       InstrumentModeMatches &&
                       !systemLockService.IsLocked &&
                       !BackgroundTask.IsAcquisitionJobRunning(jobDirector);
            }
            catch (Exception ex)
            {
                Log.Error(this, "CanTakeSnapshot check threw an exception.", ex);
                return false;
            }
		}

		/// <summary>
		/// The current mode must be one of the three listed and must also be reported as supported.
		/// Example: mode Stem with IsModeSupported(Stem) false gives false, even if Tem is
		/// supported. Any other mode value gives false.
		/// </summary>
		private bool InstrumentModeMatches
		{
			get
			{
                return (microscope.InstrumentMode == InstrumentMode.Eftem && microscope.IsModeSupported(InstrumentMode.Eftem)) ||
                       (microscope.InstrumentMode == InstrumentMode.Stem && microscope.IsModeSupported(InstrumentMode.Stem)) ||
                       (microscope.InstrumentMode == InstrumentMode.Tem && microscope.IsModeSupported(InstrumentMode.Tem));
			}
        }

        /// <summary>
        /// Returns silently if a snapshot is already running. The flag and the dialog are set
        /// together under the lock, and the background work starts only after the lock is released,
        /// so the completion callback always finds a dialog to dispose.
        /// </summary>
        public void TakeSnapshotWithoutStageMove()
        {
            lock (snapshotProgressLock)
            {
                if (!CheckAndPutInProgress())
                    return;

                ShowSnapshotMessage();
            }
            backgroundTask.RunBackgroundTask(InternalSnapshot, DoneTakingSnapshot);
        }

        /// <summary>
        /// Test-and-set of the in-progress flag. It must run under snapshotProgressLock, or two
        /// callers could both see false and both start.
        /// </summary>
        private bool CheckAndPutInProgress()
        {
            if (snapshotInProgress)
                return false;

            snapshotInProgress = true;
            return true;
        }

        private void ShowSnapshotMessage()
        {
            snapshotWorkingDialog = dialogFactoryService.CreateProgressDialog(Resources.SnapshotAcquisitionEngine_ShowSnapshotMessage_PleaseWait,
                Resources.SnapshotAcquisitionEngine_ShowSnapshotMessage_TakingSnapshot);
            // Cancel is hidden because InternalSnapshot offers no way to stop partway.
            snapshotWorkingDialog.IsCancelVisible = false;
            snapshotWorkingDialog.ShowDialog();
        }

        private void DoneTakingSnapshot()
        {
            // Runs under the same lock as the start path, so a new start cannot replace
            // snapshotWorkingDialog while it is being disposed. Clearing the flag allows the next
            // snapshot.
            lock (snapshotProgressLock)
            {
                snapshotWorkingDialog.Dispose();
                snapshotInProgress = false;
            }
        }

        /// <summary>
        /// An early return (valves left closed, or an uncalibrated mode) is not an error: the user
        /// gets a message or a choice and nothing is grabbed. Exceptions are logged and rethrown to
        /// the background runner.
        /// </summary>
        private void InternalSnapshot()
        {
            try
            {
                if (microscope.Column.ColumnValvesAreClosed)
                {
                    // Any answer other than Ok abandons the snapshot with the valves still closed.
                    if (dialogService.ShowMessage(Resources.SnapshotAcquisitionEngine_ShouldStopBecauseOfClosedColumnValves_DialogTitle_Warning,
                        Resources.SnapshotAcquisitionEngine_ShouldStopBecauseOfClosedColumnValves_DialogMsg_ColumnValvesAreClosed,
                        ButtonPreset.Ok_Cancel, DialogIcon.Warning) != Result.Ok)
                        return;
                    microscope.OpenColumnValves();
                }

                // Parameters are built before the calibration check because the calibration
                // context is derived from them.
                var snapshotParams = GetSnapshotAcquisitionParameters();

                if (!CheckCalibration(snapshotParams))
                {
                    dialogService.ShowMessage(Resources.SnapshotAcquisitionEngine_InternalSnapshot_CalibrationError, string.Format(Resources.SnapshotAcquisitionEngine_InternalSnapshot_UncalibratedModeOrFieldOfViewSelected,
                            microscope.InstrumentMode.GetEnumDescription()), ButtonPreset.Ok, DialogIcon.Error);
                    return;
                }

                var sourceImagePath = microscopeManager.GrabImage(instrumentLockKey, snapshotParams);
                Log.Info(this, string.Format(Resources.SnapshotAcquisitionEngine_InternalSnapshot_SourceImagePathForSnapshot, sourceImagePath));

                // Position, Hfw and rotation are read right after the grab. Nothing in this method
                // moves the stage in between.
                var currentPosition = microscopeManager.CurrentStagePosition;
                var hfw = microscopeManager.Hfw;
                var rotation = microscopeManager.CurrentFov.RotationAngle.ToBaseType();
                // The same mode description is what ProjectWatcher_OnLayerAdded looks for,
                // followed by " Snapshot", at the start of a layer's name.
                var fov = imageDataService.AddSnapshotToProject(sourceImagePath, microscope.InstrumentMode.GetEnumDescription(), currentPosition,
                    hfw, rotation);
                Log.Info(this, string.Format(Resources.SnapshotAcquisitionEngine_InternalSnapshot_AddSnapshotToProjectReturnMessage, fov.Top, fov.Left, fov.Bottom, fov.Right, fov.Height, fov.Width, fov.Angle, fov.RotationAngle, fov.X, fov.Y));
            }
            catch (Exception ex)
            {
                Log.Error(this, Resources.SnapshotAcquisitionEngine_InternalSnapshot_ExceptionWhileTakingSnapshot, ex);
                // A bare throw keeps the original stack trace for the background runner.
                throw;
            }
        }

        /// <summary>
        /// Expects snapshotParams to have the concrete type that GetSnapshotAcquisitionParameters
        /// returns for the same mode, since each branch casts with as. Tem and Eftem share
        /// FovContextTemEftem, which also receives the mode.
        /// </summary>
        private bool CheckCalibration(IAcquisitionParameters snapshotParams)
        {
            var instrumentMode = microscope.InstrumentMode;
            switch (instrumentMode)
            {
                case InstrumentMode.Stem:
                    var stemContext = new FovContextStem(snapshotParams as AcquisitionParametersStem);
                    return microscope.AcquisitionStem.IsScanFieldOfViewCalibrated(stemContext);

                case InstrumentMode.Tem:
                    var temContext = new FovContextTemEftem(instrumentMode,
                        snapshotParams as AcquisitionParametersTem);
                    return microscope.AcquisitionTem.IsScanFieldOfViewCalibrated(temContext);
                    
                case InstrumentMode.Eftem:
                    var eftemContext = new FovContextTemEftem(instrumentMode,
                        snapshotParams as AcquisitionParametersEftem);
                    return microscope.AcquisitionEftem.IsScanFieldOfViewCalibrated(eftemContext);
            }

            // Any mode outside the three cases throws; InternalSnapshot logs the exception and
            // rethrows it.
            throw new InvalidOperationException(string.Format(Resources.SnapshotAcquisitionEngine_InvalidInstrumentMode,
                instrumentMode));
        }

        /// <summary>
        /// Chooses the builder for the mode read at this moment; any other mode throws.
        /// </summary>
        private IAcquisitionParameters GetSnapshotAcquisitionParameters()
        {
            var instrumentMode = microscope.InstrumentMode;
            switch (instrumentMode)
            {
                case InstrumentMode.Eftem:
                    return GetEftemSnapshotAcquisitionParameters();

                case InstrumentMode.Stem:
                    return GetStemSnapshotAcquisitionParameters();

                case InstrumentMode.Tem:
                    return GetTemSnapshotAcquisitionParameters();
            }

            throw new InvalidOperationException(string.Format(Resources.SnapshotAcquisitionEngine_InvalidInstrumentMode,
                instrumentMode));
        }

        private IAcquisitionParameters GetEftemSnapshotAcquisitionParameters()
        {
            // A new object filled through CopyFrom, so the overrides below are written to it and
            // not to the settings instance.
            var param = new AcquisitionParametersEftem();
            param.CopyFrom(temAppSettings.SnapshotEftemAcquisitionParameters);

            // Use the current camera
            var cameraName = microscope.AcquisitionEftem.CurrentCamera;
            param.CameraName = cameraName;

            // If the resolution is not defined, get maximum resolution
            if (param.Resolution == null)
                param.Resolution = GetMaximumResolutionEftem(param.CameraName);

            // Use the current magnification
            var magnification = microscope.AcquisitionEftem.CurrentMagnification;
            // Magnification value and mode always come from the live microscope, whatever the
            // stored settings hold.
            param.Magnification = magnification.MagnificationValue;
            param.MagnificationMode = magnification.MagnificationMode;

            return param;
        }

        private IAcquisitionParameters GetStemSnapshotAcquisitionParameters()
        {
            // Unlike Tem and Eftem, the settings object itself is returned, with no copy and no
            // live camera or magnification values.
            var param = temAppSettings.SnapshotStemAcquisitionParameters;

            // A Stem snapshot needs a default detector name; without one it throws.
            if (param.DefaultStemDetectorName == null)
                throw new InvalidOperationException(Resources.SnapshotAcquisitionEngine_GetStemSnapshotAcquisitionParameters_NoSTEMDetectorIsAvailable);

            return param;
        }

        private IAcquisitionParameters GetTemSnapshotAcquisitionParameters()
        {
            // Same flow as the Eftem builder, against the Tem acquisition interface.
            var param = new AcquisitionParametersTem();
            param.CopyFrom(temAppSettings.SnapshotAcquisitionParameters);

            // Use the current camera
            var cameraName = microscope.AcquisitionTem.CurrentCamera;
            param.CameraName = cameraName;

            // If the resolution is not defined, get maximum resolution
            if (param.Resolution == null)
                param.Resolution = GetMaximumResolutionTem(param.CameraName);

            // Use the current magnification
            var magnification = microscope.AcquisitionTem.CurrentMagnification;
            param.Magnification = magnification.MagnificationValue;
            param.MagnificationMode = magnification.MagnificationMode;

            return param;
        }

        /// <summary>
        /// Keeps whichever resolution has the larger Width*Height. Ties go to the later entry
        /// because the test is strict. Example: 2048x2048 and 4096x1024 both give 4,194,304, so
        /// 4096x1024 is kept if it comes second. An empty list makes Aggregate throw.
        /// </summary>
        private ScanResolution GetMaximumResolutionTem(string cameraName)
        {
            // Get the resolution that has maximum area that the camera supports
            return microscope.AcquisitionTem.GetSupportedResolutions(cameraName)
                             .Aggregate((r1, r2) =>
                                 r1.Width*r1.Height > r2.Width*r2.Height
                                     ? r1
                                     : r2);
        }

        /// <summary>
        /// Same selection as GetMaximumResolutionTem, over the Eftem camera's supported
        /// resolutions.
        /// </summary>
        private ScanResolution GetMaximumResolutionEftem(string cameraName)
        {
            // Get the resolution that has maximum area that the camera supports
            return microscope.AcquisitionEftem.GetSupportedResolutions(cameraName)
                             .Aggregate((r1, r2) =>
                                 r1.Width * r1.Height > r2.Width * r2.Height
                                     ? r1
                                     : r2);
        }

        /// <summary>
        /// Matches new layers against the mode at event time, not the mode at grab time.
        /// CheckMetadata ensures metadata is stored only once per layer, and the layer Guid is
        /// passed for both arguments.
        /// </summary>
        private void ProjectWatcher_OnLayerAdded(object sender, LayerAddedEventArgs e) {
            if (e.Layer.DisplayName.StartsWith($"{microscope.InstrumentMode.GetEnumDescription()} Snapshot")
                && !metadataService.CheckMetadata(e.Layer.Guid)) {
                metadataService.StoreAllLayerMetadata(e.Layer.Guid, e.Layer.Guid);
            }
        }
    }
}
