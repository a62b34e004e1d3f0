// Stand-in for the microscope's TEM and EFTEM acquisition parts and column (device parts): hold their state.
using System.Collections.Generic;
using Rendario.Applications.Perseus.Base.Types;

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager
{
    /// <summary>A magnification of the TEM optics: its index in the magnification table, value and mode.</summary>
    public class MagnificationTem
    {
        public MagnificationTem(int index, double magnificationValue, MagnificationModeTem magnificationMode)
        {
            Index = index;
            MagnificationValue = magnificationValue;
            MagnificationMode = magnificationMode;
        }

        public int Index { get; }

        public double MagnificationValue { get; }

        public MagnificationModeTem MagnificationMode { get; }

        public string DisplayValue => $"{MagnificationValue:0}x ({MagnificationMode})";

        public bool Equals(MagnificationModeTem magnificationMode, double magnificationValue) => MagnificationMode == magnificationMode && MagnificationValue.Equals(magnificationValue);

        public override string ToString() => DisplayValue;
    }
}

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction
{
    /// <summary>What a field of view is checked against: the mode and the parameters it is acquired with.</summary>
    public class FovContextTemEftem
    {
        public FovContextTemEftem(InstrumentMode instrumentMode, AcquisitionParametersTem parameters)
        {
            InstrumentMode = instrumentMode;
            Parameters = parameters;
        }

        public InstrumentMode InstrumentMode { get; }

        public AcquisitionParametersTem Parameters { get; }
    }

    public class FovContextStem
    {
        public FovContextStem(AcquisitionParametersStem parameters)
        {
            Parameters = parameters;
        }

        public AcquisitionParametersStem Parameters { get; }
    }

    public interface IAcquisitionTem
    {
        string CurrentCamera { get; }

        MagnificationTem CurrentMagnification { get; }

        IEnumerable<ScanResolution> GetSupportedResolutions(string cameraName);

        bool IsScanFieldOfViewCalibrated(FovContextTemEftem context);
    }

    /// <summary>The TEM (and, with the energy filter, EFTEM) acquisition part.</summary>
    public class AcquisitionTem : IAcquisitionTem
    {
        public string CurrentCamera { get; set; }

        public MagnificationTem CurrentMagnification { get; set; }

        /// <summary>Gets the resolutions each camera supports.</summary>
        public Dictionary<string, List<ScanResolution>> SupportedResolutions { get; } = new Dictionary<string, List<ScanResolution>>();

        /// <summary>Gets the magnification values whose field of view is not calibrated.</summary>
        public HashSet<double> UncalibratedMagnifications { get; } = new HashSet<double>();

        public IEnumerable<ScanResolution> GetSupportedResolutions(string cameraName) => SupportedResolutions[cameraName];

        public bool IsScanFieldOfViewCalibrated(FovContextTemEftem context) =>
            context.Parameters?.Magnification != null && !UncalibratedMagnifications.Contains(context.Parameters.Magnification.Value);
    }

    public interface IColumn
    {
        bool ColumnValvesAreClosed { get; }

        void OpenColumnValves();
    }

    public class Column : IColumn
    {
        public bool ColumnValvesAreClosed { get; set; }

        public void OpenColumnValves() => ColumnValvesAreClosed = false;
    }
}
