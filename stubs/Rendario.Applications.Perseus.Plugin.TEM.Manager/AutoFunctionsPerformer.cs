// Stand-in for the plug-in back end's auto-function strategies and performer: they hand the routine to the microscope and report its result.
using System.Threading;
using Maps.Plugins.Interfaces.Services.NotificationsService;
using Rendario.Applications.Perseus.Plugin.TEM.HealthMonitoring;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager
{
    public interface ITemAppSettings
    {
    }

    /// <summary>Creates the tile-acquisition controllers the auto-function routines run on.</summary>
    public interface ITacFactory
    {
    }
}

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager.AutoFunctions
{
    public interface IAutoFunctionStrategy
    {
        IAutoFunctionTaskResult PerformAutoEucentric(CancellationToken cancellationToken);
    }

    public class AutoFunctionStrategyFactory
    {
        private readonly IMicroscope microscope;
        private readonly IHealthMonitoringAutoFunctionsReporter reporter;

        public AutoFunctionStrategyFactory(
            IMicroscope microscope,
            IAutoFunctionsDefaultTemplatesModel autoFunctionsDefaultTemplatesModel,
            ITacFactory tacFactory,
            ITemAppSettings temAppSettings,
            IHealthMonitoringAutoFunctionsReporter reporter)
        {
            this.microscope = microscope;
            this.reporter = reporter;
        }

        public IAutoFunctionStrategy Create(InstrumentMode instrumentMode) => new Strategy(microscope, instrumentMode, reporter);

        private class Strategy : IAutoFunctionStrategy
        {
            private readonly IMicroscope microscope;
            private readonly InstrumentMode mode;
            private readonly IHealthMonitoringAutoFunctionsReporter reporter;

            public Strategy(IMicroscope microscope, InstrumentMode mode, IHealthMonitoringAutoFunctionsReporter reporter)
            {
                this.microscope = microscope;
                this.mode = mode;
                this.reporter = reporter;
            }

            public IAutoFunctionTaskResult PerformAutoEucentric(CancellationToken cancellationToken)
            {
                var result = microscope.RunAutoEucentric(mode, cancellationToken);
                reporter?.Report($"Auto eucentric ({mode})", result);
                return result;
            }
        }
    }

    public class AutoFunctionsPerformer
    {
        private readonly IAutoFunctionStrategy strategy;
        private readonly INotificationPipeline notificationPipeline;

        public AutoFunctionsPerformer(IAutoFunctionStrategy strategy, INotificationsService notificationsService, INotificationPipeline notificationPipeline, object tileSet)
        {
            this.strategy = strategy;
            this.notificationPipeline = notificationPipeline;
        }

        public IAutoFunctionTaskResult PerformAutoEucentricAtCurrentPosition(CancellationToken cancellationToken)
        {
            var result = strategy.PerformAutoEucentric(cancellationToken);
            notificationPipeline.Notify($"{result.State}: {result.NotificationMessage}");
            return result;
        }
    }
}
