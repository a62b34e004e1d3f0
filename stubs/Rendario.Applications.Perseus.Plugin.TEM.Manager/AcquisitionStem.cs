// Stand-in for the microscope's STEM acquisition part (a device part): holds the detectors currently available.
using System.Collections.Generic;

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction
{
    public interface IAcquisitionStem
    {
        IList<string> CurrentAvailableStemDetectorNames { get; }
    }

    public class AcquisitionStem : IAcquisitionStem
    {
        public IList<string> CurrentAvailableStemDetectorNames { get; } = new List<string>();
    }
}
