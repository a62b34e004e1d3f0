// Stand-in for the plug-in back end's helper that tells whether an acquisition job runs.
using Maps.Common.PerseusBase;

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager.Helper
{
    public static class BackgroundTask
    {
        public static bool IsAcquisitionJobRunning(IJobDirector jobDirector) => jobDirector.State == JobState.Running;
    }
}
