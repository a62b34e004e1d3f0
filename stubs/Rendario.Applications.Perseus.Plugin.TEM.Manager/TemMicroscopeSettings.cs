// Stand-in for the plug-in back end's microscope settings: working copies that save into and reload from an in-memory saved state.
using Rendario.Applications.Perseus.Base.Types;

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager
{
    public interface ITemMicroscopeSettings
    {
        bool UseStageBacklashCorrection { get; set; }

        bool IgnoreAutoFunctionErrors { get; set; }

        int AutoFunctionErrorDialogTimeout { get; set; }

        Angle StemScanOrientationCorrection { get; set; }

        Angle StageAxisAngleCorrection { get; set; }

        /// <summary>Gets or sets the beam blanker's unblank setting time in seconds.</summary>
        double BeamBlankerUnblankSettingTime { get; set; }

        ITemMicroscopeSettings Clone();

        void Save();

        void Reload();
    }

    public class TemMicroscopeSettings : ITemMicroscopeSettings
    {
        private readonly TemMicroscopeSettings saved;

        public TemMicroscopeSettings()
            : this(new TemMicroscopeSettings(null))
        {
        }

        private TemMicroscopeSettings(TemMicroscopeSettings saved)
        {
            this.saved = saved;
        }

        public bool UseStageBacklashCorrection { get; set; }

        public bool IgnoreAutoFunctionErrors { get; set; }

        public int AutoFunctionErrorDialogTimeout { get; set; }

        public Angle StemScanOrientationCorrection { get; set; }

        public Angle StageAxisAngleCorrection { get; set; }

        public double BeamBlankerUnblankSettingTime { get; set; }

        public ITemMicroscopeSettings Clone() => Copy(this, new TemMicroscopeSettings(saved));

        public void Save() => Copy(this, saved);

        public void Reload() => Copy(saved, this);

        private static TemMicroscopeSettings Copy(TemMicroscopeSettings from, TemMicroscopeSettings to)
        {
            to.UseStageBacklashCorrection = from.UseStageBacklashCorrection;
            to.IgnoreAutoFunctionErrors = from.IgnoreAutoFunctionErrors;
            to.AutoFunctionErrorDialogTimeout = from.AutoFunctionErrorDialogTimeout;
            to.StemScanOrientationCorrection = from.StemScanOrientationCorrection;
            to.StageAxisAngleCorrection = from.StageAxisAngleCorrection;
            to.BeamBlankerUnblankSettingTime = from.BeamBlankerUnblankSettingTime;
            return to;
        }
    }
}
