/*
 * Backs a settings page that starts, stops and tests the data exchange service, using the service
 * manager and a gRPC client built for the local server endpoint. Each start, stop, import or
 * refresh reloads the service state. When the service is running, it also asks the server for its
 * version, then sets the status text and the IsInstalled and IsRunning flags. Those flags drive
 * the commands' CanExecute. Nothing is persisted: Apply always succeeds and IsValid is always
 * true.
 */
using System;

using Rendario.Applications.Perseus.Plugin.TEM.Manager;
using Rendario.Applications.Perseus.Plugin.TEM.ViewModels.Properties;

using Maps.Grpc.Clients;
using Maps.Grpc.Common;
using Maps.Plugins.Interfaces;
using Maps.Plugins.ViewModels;
using Maps.Plugins.ViewModels.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    public class GrpcSettingsViewModel : ViewModelBase, ISettings
    {
        private readonly ISystemGrpcClient grpcClient;
        private readonly IServerApiPoint serverApiPoint;
        private readonly IGrpcServiceManager grpcServiceManager;

        private string statusMessage;
        private string testProgressMessage;
        private bool isInstalled;
        private bool isRunning;
        private bool isDirty;

        public GrpcSettingsViewModel(IGrpcServiceManager grpcServiceManager)
        {
            // Each command's CanExecute reads a flag, so UpdateState must raise CanExecuteChanged
            // whenever IsInstalled or IsRunning is set.
            this.StartCommand = new MapsCommand(_ => StartGrpcServer(), () => this.CanStart, nameof(this.StartCommand), false);
            this.StopCommand = new MapsCommand(_ => StopGrpcServer(), () => this.IsRunning, nameof(this.StopCommand), false);
            this.TestCommand = new MapsCommand(_ => TestGrpcServer(), () => this.IsRunning, nameof(this.TestCommand), false);

            this.StatusMessage = Resources.GrpcSettingsViewModel_GrpcServerNotRunning;

            this.serverApiPoint = new ServerApiPointFactory().Create();
            // The client targets the endpoint produced by the factory, and GrpcServerPort shows
            // that same endpoint's port.
            this.grpcClient = new SystemGrpcClient(this.serverApiPoint, ClientId.PerseusModelTem);

            this.grpcServiceManager = grpcServiceManager;
        }

        public IMapsCommand StartCommand { get; }

        public IMapsCommand StopCommand { get; }

        public IMapsCommand TestCommand { get; }

        public int GrpcServerPort => this.serverApiPoint.ServerPort;

        public string StatusMessage
        {
            get => this.statusMessage;
            set
            {
                this.statusMessage = value;
                this.OnPropertyChanged(nameof(StatusMessage));
            }
        }

        public string TestProgressMessage
        {
            get => this.testProgressMessage;
            set
            {
                this.testProgressMessage = value;
                this.OnPropertyChanged(nameof(TestProgressMessage));
            }
        }

        public bool IsInstalled
        {
            get => this.isInstalled;
            // Setting either flag re-evaluates all three commands, even when the assigned value
            // equals the old one.
            set
            {
                this.isInstalled = value;
                this.UpdateState();
            }
        }

        public bool IsRunning
        {
            get => this.isRunning;
            set
            {
                this.isRunning = value;
                this.UpdateState();
            }
        }

        /// <summary>
        /// For example, the Installed state gives IsInstalled true and IsRunning false, so CanStart
        /// is true. The Running state with a version reply makes CanStart false.
        /// </summary>
        public bool CanStart => this.IsInstalled && !this.IsRunning;

        public bool IsValid => true;

        public bool IsDirty
        {
            get => this.isDirty;
            private set
            {
                // AreSettingsChanged is raised only when the value actually changes.
                if (this.isDirty == value)
                {
                    return;
                }

                this.isDirty = value;
                this.OnAreSettingsChanged();
            }
        }

        public event EventHandler AreSettingsChanged;

        private void StartGrpcServer()
        {
            this.grpcServiceManager.StartService();

            this.CheckGrpcServerState();
        }

        private void StopGrpcServer()
        {
            this.grpcServiceManager.StopService();

            this.CheckGrpcServerState();
        }

        private void TestGrpcServer()
        {
            // The client reports progress by calling TestReportCallback, which puts each message
            // into TestProgressMessage.
            this.grpcClient.TestConnection(this.TestReportCallback);
        }

        public void TestReportCallback(string message)
        {
            this.TestProgressMessage = message;
        }

        public ApplySettingsResult Apply() => ApplySettingsResult.Success;

        public void ImportSettings()
        {
            this.CheckGrpcServerState();
        }

        public void RefreshSettings()
        {
            this.CheckGrpcServerState();
        }

        private void UpdateState()
        {
            this.StartCommand.RaiseCanExecuteChanged();
            this.StopCommand.RaiseCanExecuteChanged();
            this.TestCommand.RaiseCanExecuteChanged();
        }

        private void OnAreSettingsChanged()
        {
            this.AreSettingsChanged?.Invoke(this, EventArgs.Empty);
        }

        private void CheckGrpcServerState()
        {
            // The state is reloaded first, so the switch reads the manager's fresh state rather
            // than a cached one.
            this.grpcServiceManager.ReloadServiceState();
            switch (this.grpcServiceManager.CurrentServiceState)
            {
                case ServiceState.NotInstalled:
                    this.StatusMessage = "Maps Data Exchange Service is not installed.";
                    this.IsInstalled = false;
                    this.IsRunning = false;
                    break;

                case ServiceState.Installed:
                    this.StatusMessage = "Maps Data Exchange Service is not running.";
                    this.IsInstalled = true;
                    this.IsRunning = false;
                    break;

                case ServiceState.Running:
                    // The manager reporting Running is not enough on its own. A null version reply
                    // means the server could not be reached, so IsRunning is cleared. IsInstalled
                    // stays true, so Start becomes enabled while Stop and Test are disabled.
                    this.IsInstalled = true;
                    string response = this.grpcClient.GetServerVersion();
                    if (response == null)
                    {
                        this.StatusMessage = Resources.GrpcSettingsViewModel_GrpcServerAccessFailed;
                        this.IsRunning = false;
                    }
                    else
                    {
                        this.StatusMessage = string.Format(Resources.GrpcSettingsViewModel_RunningGrpcServerVersion, response);
                        this.IsRunning = true;
                    }

                    break;
            }
        }
    }
}
