// Stand-in for the plug-in's health monitoring: keeps the auto-function results reported to it.
using System.Collections.Generic;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.AutoFunctions;

namespace Rendario.Applications.Perseus.Plugin.TEM.HealthMonitoring
{
    public interface IHealthMonitoringAutoFunctionsReporter
    {
        void Report(string autoFunction, IAutoFunctionTaskResult result);
    }

    public class AutoFunctionsReporter : IHealthMonitoringAutoFunctionsReporter
    {
        public List<string> Reports { get; } = new List<string>();

        public void Report(string autoFunction, IAutoFunctionTaskResult result) => Reports.Add($"{autoFunction}: {result.State}");
    }
}
