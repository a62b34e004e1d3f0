/*
 * Mirrors the gRPC service manager's current state for binding. The property reads the manager
 * live, and each CurrentServiceStateChanged event from the manager raises PropertyChanged for
 * ServiceState so the view reads it again.
 */
using System;

using Rendario.Applications.Perseus.Plugin.TEM.Manager;

using Maps.Plugins.ViewModels;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    public class DataExchangeStatusViewModel : ViewModelBase
    {
        private readonly IGrpcServiceManager grpcServiceManager;

        public DataExchangeStatusViewModel(IGrpcServiceManager grpcServiceManager)
        {
            this.grpcServiceManager = grpcServiceManager;
            this.grpcServiceManager.CurrentServiceStateChanged += this.OnGrpcServiceStateChanged;
        }

        public ServiceState ServiceState => this.grpcServiceManager.CurrentServiceState;

        private void OnGrpcServiceStateChanged(object s, EventArgs e)
        {
            this.OnPropertyChanged("ServiceState");
        }
    }
}
