/*
 * Backs the toolbar's snapshot, magnification-alignment and eucentric-height commands and keeps
 * their enabled state current. Events from the microscope manager, selection, system lock, job
 * director, project watcher, microscope and alignment engine all funnel into UpdateState.
 * UpdateState re-queries every command's CanExecute and recomputes whether manual eucentric is
 * available. RunEucentric performs the eucentric auto-function on a background task while holding
 * the system lock. It shares a cancellation token source with StopEucentric, which cancels that
 * run.
 */
namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels;

using Rendario.Applications.Common.Tasks;
using Rendario.Applications.Perseus.Interfaces;
using Rendario.Applications.Perseus.Plugin.TEM.HealthMonitoring;
using Rendario.Applications.Perseus.Plugin.TEM.Manager;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.AutoFunctions;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.Helper;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;
using Maps.Common.PerseusBase;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;
using Maps.Plugins.Interfaces.Services.NotificationsService;
using Maps.Plugins.ViewModels;
using System;
using System.Threading;
using System.Threading.Tasks;

using Log = Maps.LoggingService.Log;

public class ToolbarViewModel : ViewModelBase
{
    private readonly SnapshotAcquisitionEngine snapshotEngine;
    private readonly IDispatcherService dispatcherService;
    private readonly ILayersManagerService layersManagerService;
    private readonly ISelectionService selectionService;
    private readonly IMicroscope microscope;
    private readonly ISystemLockService systemLockService;
    private readonly IDialogFactoryService dialogFactoryService;
    private readonly IAcquisitionJobDirector jobDirector;
    private readonly INotificationsService notificationsService;
    private readonly IAutoFunctionsDefaultTemplatesModel autoFunctionsDefaultTemplatesModel;
    private readonly ITemAppSettings temAppSettings;
    private readonly IHealthMonitoringAutoFunctionsReporter autoFunctionsReporter;
    private readonly ITacFactory tacFactory;
    /// <summary>
    /// One fixed key object is passed to the system lock service for every eucentric run.
    /// </summary>
    private readonly object instrumentLockKey = new ();

    private bool isEucentricRunning;
    private bool isEucentricStopping;
    private bool isManualEucentricAvailable;
    /// <summary>
    /// This is replaced at the start of each run, cancelled by StopEucentric, and read by the
    /// background task to tell a user stop from a failure.
    /// </summary>
    private CancellationTokenSource cancellationTokenSource;

    public ToolbarViewModel(
        IMicroscopeManager microscopeManager,
        SnapshotAcquisitionEngine snapshotEngine,
        MagnificationAlignmentEngine magnificationAlignmentEngine,
        ISelectionService selectionService,
        IDispatcherService dispatcherService,
        ISystemLockService systemLockService,
        IAcquisitionJobDirector jobDirector,
        IProjectWatcher projectWatcher,
        ILayersManagerService layersManagerService,
        IMicroscope microscope,
        IDialogFactoryService dialogFactoryService,
        INotificationsService notificationsService,
        IAutoFunctionsDefaultTemplatesModel autoFunctionsDefaultTemplatesModel,
        ITemAppSettings temAppSettings,
        IHealthMonitoringAutoFunctionsReporter autoFunctionsReporter,
        ITacFactory tacFactory)
    {
        // Connection, selection, lock and job-state changes are posted through the dispatcher via
        // EventHandlerUpdateState. The status and alignment handlers call UpdateState directly.
        microscopeManager.IsConnectedChanged += EventHandlerUpdateState;
        this.microscope = microscope;
        this.snapshotEngine = snapshotEngine;
        this.selectionService = selectionService;
        this.selectionService.SelectedLayersChanged += EventHandlerUpdateState;
        this.dispatcherService = dispatcherService;
        this.systemLockService = systemLockService;
        this.layersManagerService = layersManagerService;
        this.dialogFactoryService = dialogFactoryService;
        this.jobDirector = jobDirector;
        this.notificationsService = notificationsService;
        this.autoFunctionsDefaultTemplatesModel = autoFunctionsDefaultTemplatesModel;
        this.temAppSettings = temAppSettings;
        this.autoFunctionsReporter = autoFunctionsReporter;
        this.tacFactory = tacFactory;
        systemLockService.IsLockedChanged += EventHandlerUpdateState;
        jobDirector.StateChanged += EventHandlerUpdateState;
        projectWatcher.GroupPropertyChanged += ProjectWatcher_GroupPropertyChanged;
        // Both the TEM/EFTEM and the STEM auto-eucentric status events share one handler.
        microscope.AutoEucentricTemEftemExecutionStatusChanged += Microscope_AutoEucentricExecutionStatusChanged;
        microscope.AutoEucentricStemExecutionStatusChanged += Microscope_AutoEucentricExecutionStatusChanged;
        magnificationAlignmentEngine.IsMagnificationAlignmentBusyChanged += MagnificationAlignmentEngineOnIsMagnificationAlignmentBusyChanged;
        SnapshotCommand = new MapsCommand(_ => snapshotEngine.TakeSnapshotWithoutStageMove(), CanTakeSnapshot);
        MagnificationAlignCommand =
            new MapsCommand(_ => magnificationAlignmentEngine.MagnificationAlign(), magnificationAlignmentEngine.CanMagnificationAlign);
        // Run is enabled whenever the system is unlocked. While a run holds the lock, the command
        // turns off once IsLockedChanged drives UpdateState.
        RunEucentricCommand = new MapsCommand(_ => RunEucentric(), () => !systemLockService.IsLocked);
        // Stop stays enabled until a stop is under way, so it can be pressed before any run has
        // started.
        StopEucentricCommand = new MapsCommand(_ => StopEucentric(), () => !IsEucentricStopping);
    }

    public bool IsManualEucentricAvailable
    {
        get => isManualEucentricAvailable;
        set
        {
            isManualEucentricAvailable = value;
            OnPropertyChanged(nameof(this.IsManualEucentricAvailable));
        }
    }

    public bool IsEucentricRunning
    {
        // This reports true only when a run is active and manual eucentric is available. A run
        // that is in progress while the job director is neither Paused nor Idle reads as false.
        get { return isEucentricRunning && IsManualEucentricAvailable; }
        set
        {
            isEucentricRunning = value;
            OnPropertyChanged(nameof(this.IsEucentricRunning));
        }
    }

    public bool IsEucentricStopping
    {
        get => isEucentricStopping;
        set
        {
            isEucentricStopping = value;
            OnPropertyChanged(nameof(this.IsEucentricStopping));
        }
    }

    public IMapsCommand SnapshotCommand { get; }

    public IMapsCommand MagnificationAlignCommand { get; }

    public IMapsCommand RunEucentricCommand { get; }

    public IMapsCommand StopEucentricCommand { get; }

    /// <summary>
    /// Queues UpdateState on the dispatcher rather than running it on the thread that raised the
    /// event.
    /// </summary>
    private void EventHandlerUpdateState(object sender, EventArgs e) => dispatcherService.BeginInvoke(UpdateState);

    private void MagnificationAlignmentEngineOnIsMagnificationAlignmentBusyChanged(object sender, EventArgs e)
    {
        // Unlike EventHandlerUpdateState, this runs UpdateState on the raising thread.
        UpdateState();
    }

    private void Microscope_AutoEucentricExecutionStatusChanged(object sender, EventArgs<TaskExecutionStatus> e)
    {
        // Running sets running to true and stopping to false. Pausing sets both to true, because a
        // pausing task is still active. Any other status clears both.
        IsEucentricRunning = e.Data == TaskExecutionStatus.Running || e.Data == TaskExecutionStatus.Pausing;
        IsEucentricStopping = e.Data == TaskExecutionStatus.Pausing;
        UpdateState();
    }

    private void ProjectWatcher_GroupPropertyChanged(object sender, GroupPropertyChangedEventArgs e)
    {
        // Only layer visibility changes are handled, since snapshot availability depends on
        // whether the current layer sits in a hidden group.
        if (e.PropertyChangedEventArgs.PropertyName.Equals(nameof(IPerseusLayer.Visible)))
        {
            UpdateState();
        }
    }

    private void UpdateState()
    {
        SnapshotCommand.RaiseCanExecuteChanged();
        MagnificationAlignCommand.RaiseCanExecuteChanged();
        RunEucentricCommand.RaiseCanExecuteChanged();
        StopEucentricCommand.RaiseCanExecuteChanged();
        // Manual eucentric is offered only while the job director is Paused or Idle.
        IsManualEucentricAvailable = jobDirector.State == JobState.Paused || jobDirector.State == JobState.Idle;
    }

    private bool CanTakeSnapshot() =>
        snapshotEngine.CanTakeSnapshot() &&
        !layersManagerService.IsLayerInHiddenGroupLayer(selectionService.CurrentLayer);

    /// <summary>
    /// Turns an exception into false and logs it, so PerformEucentric can report a Failed result
    /// instead of throwing.
    /// </summary>
    private bool OpenColumnValves()
    {
        try
        {
            microscope.Column.OpenColumnValves();
            return true;
        }
        catch (Exception ex)
        {
            Log.Error(this, "Opening of column valves failed", ex);
            return false;
        }
    }

    private void RunEucentric()
    {
        // The default templates are reloaded before each run, so the strategy built later sees the
        // current values.
        autoFunctionsDefaultTemplatesModel.Load();
        // The previous source is disposed and replaced, so StopEucentric and the new task both use
        // this run's token.
        cancellationTokenSource?.Dispose();
        cancellationTokenSource = new CancellationTokenSource();
        Task.Run(
            () =>
            {
                // The lock is held for the whole run, including the error dialog below. Leaving
                // the using block releases it on every path.
                using (systemLockService.Lock(instrumentLockKey))
                {
                    IAutoFunctionTaskResult taskResult;
                    try
                    {
                        taskResult = PerformEucentric(microscope.InstrumentMode);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(this, "Eucentric height failed", ex);
                        // An exception becomes a Failed result carrying the exception message, so
                        // it reaches the same error dialog.
                        taskResult = new AutoFunctionTaskResult(TaskState.Failed, ex.Message);
                    }

                    // A completed run, a canceled one (such as declining to open the valves) or a
                    // user stop ends silently. Any other state shows the error dialog with the
                    // result's notification message appended.
                    if (taskResult.State == TaskState.Completed ||
                        taskResult.State == TaskState.Canceled ||
                        cancellationTokenSource.IsCancellationRequested)
                    {
                        return;
                    }

                    dialogFactoryService.CreateSimpleMessageBoxDialog(
                            Properties.Resources.ToolbarViewModel_RunEucentric_Eucentric_Error,
                            Properties.Resources.ToolbarViewModel_RunEucentric_Eucentric_Autofunction_Failed +
                            " " + taskResult.NotificationMessage,
                            ButtonPreset.Ok,
                            DialogIcon.Error)
                        .ShowDialog();
                }
            });
    }

    private IAutoFunctionTaskResult PerformEucentric(InstrumentMode instrumentMode)
    {
        // With the valves closed, the user is asked first. Yes tries to open them and returns
        // Failed if that throws. No returns Canceled, which RunEucentric does not report.
        if (microscope.Column.ColumnValvesAreClosed)
        {
            if (dialogFactoryService.CreateSimpleMessageBoxDialog(Properties.Resources.ToolbarViewModel_RunEucentric_Warning,
                    Properties.Resources.ToolbarViewModel_RunEucentric_ColumnValvesAreClosed, ButtonPreset.YesNo, DialogIcon.Warning)
                .ShowDialog() == Result.Yes)
            {
                if (!OpenColumnValves())
                {
                    return new AutoFunctionTaskResult(
                        TaskState.Failed,
                        Properties.Resources.ToolbarViewModel_RunEucentric_OpeningOfColumnValvesFailed);
                }
            }
            else
            {
                return new AutoFunctionTaskResult(
                    TaskState.Canceled,
                    Properties.Resources.ToolbarViewModel_PerformEucentric_Column_valves_are_still_closed);
            }
        }

        // The factory picks the auto-function strategy for the given instrument mode.
        IAutoFunctionStrategy strategy = new AutoFunctionStrategyFactory(
                microscope,
                autoFunctionsDefaultTemplatesModel,
                tacFactory,
                temAppSettings,
                autoFunctionsReporter)
            .Create(instrumentMode);
        // The notification pipeline is labelled with the mode's enum description, so its messages
        // name TEM, EFTEM or STEM.
        INotificationPipeline notificationPipeline = notificationsService.OpenPipeline($"Toolbar Eucentric Height ({instrumentMode.GetEnumDescription()})");
        AutoFunctionsPerformer performer =
            new AutoFunctionsPerformer(strategy, notificationsService, notificationPipeline, null);

        // The token lets StopEucentric cancel the auto-function while it is running.
        return performer.PerformAutoEucentricAtCurrentPosition(cancellationTokenSource.Token);
    }

    private void StopEucentric()
    {
        // Does nothing if no run has been started yet or the current token is already cancelled.
        if (cancellationTokenSource != null && !cancellationTokenSource.IsCancellationRequested)
        {
            cancellationTokenSource.Cancel();
        }
    }

    protected override void OnDispose(bool disposing)
    {
        if (disposing)
        {
            // The token source is disposed only on the explicit dispose path.
            cancellationTokenSource?.Dispose();
        }

        base.OnDispose(disposing);
    }
}
