// Stand-in for the microscope's stage (a device part): Refresh re-reads the stage settings it moves with.
namespace Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction
{
    public interface IStage
    {
        void Refresh();
    }

    public class Stage : IStage
    {
        /// <summary>Gets whether the stage corrects backlash, as read at the last refresh.</summary>
        public bool UsesBacklashCorrection { get; private set; }

        public void Refresh()
        {
            UsesBacklashCorrection = TemConfiguration.Current.MicroscopeSettings.UseStageBacklashCorrection;
        }
    }
}
