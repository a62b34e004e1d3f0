// Stand-in for the microscope's STEM acquisition part (a device part): holds the detectors currently available.
using System.Collections.Generic;

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction
{
    public interface IAcquisitionStem
    {
        IList<string> CurrentAvailableStemDetectorNames { get; }

        bool IsScanFieldOfViewCalibrated(FovContextStem context);
    }

    public class AcquisitionStem : IAcquisitionStem
    {
        public IList<string> CurrentAvailableStemDetectorNames { get; } = new List<string>();

        /// <summary>Gets or sets whether the scan's field of view is calibrated for the current optics.</summary>
        public bool FieldOfViewCalibrated { get; set; } = true;

        public bool IsScanFieldOfViewCalibrated(FovContextStem context) => context.Parameters != null && FieldOfViewCalibrated;
    }
}
