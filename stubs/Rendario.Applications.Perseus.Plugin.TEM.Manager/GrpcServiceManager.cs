// Stand-in for the plug-in back end's manager of the data-exchange (gRPC) service: starts and stops the in-process server.
using System;
using Maps.Grpc.Common;

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager
{
    public enum ServiceState
    {
        NotInstalled,
        Installed,
        Running,
    }

    public interface IGrpcServiceManager
    {
        event EventHandler CurrentServiceStateChanged;

        ServiceState CurrentServiceState { get; }

        void StartService();

        void StopService();

        void ReloadServiceState();
    }

    public class GrpcServiceManager : IGrpcServiceManager
    {
        private readonly int port;
        private ServiceState currentServiceState;

        /// <param name="isInstalled">Whether the service is installed on this machine.</param>
        /// <param name="port">The port the service serves on; the configured port when not given.</param>
        public GrpcServiceManager(bool isInstalled, int? port = null)
        {
            IsInstalled = isInstalled;
            this.port = port ?? new ServerApiPointFactory().Create().ServerPort;
            ReloadServiceState();
        }

        public event EventHandler CurrentServiceStateChanged;

        public bool IsInstalled { get; }

        public string Version { get; set; } = "1.0.0";

        public ServiceState CurrentServiceState
        {
            get => currentServiceState;
            private set
            {
                if (currentServiceState != value)
                {
                    currentServiceState = value;
                    CurrentServiceStateChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public void StartService()
        {
            if (IsInstalled)
            {
                DataExchangeServer.Start(port, Version);
            }

            ReloadServiceState();
        }

        public void StopService()
        {
            DataExchangeServer.Stop(port);
            ReloadServiceState();
        }

        public void ReloadServiceState()
        {
            CurrentServiceState = !IsInstalled ? ServiceState.NotInstalled
                : DataExchangeServer.GetVersion(port) != null ? ServiceState.Running
                : ServiceState.Installed;
        }
    }
}
