// Stand-in for the plug-in's health monitoring: the reporter interface the host hands in (the tests hand in none).
using Rendario.Applications.Perseus.Plugin.TEM.Manager.AutoFunctions;

namespace Rendario.Applications.Perseus.Plugin.TEM.HealthMonitoring
{
    public interface IHealthMonitoringAutoFunctionsReporter
    {
        void Report(string autoFunction, IAutoFunctionTaskResult result);
    }
}
