// Stand-in for the microscope (a device): holds its state and raises its events when that state changes.
using System;
using System.Collections.Generic;

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction
{
    public interface IMicroscope
    {
        event EventHandler InstrumentModeChanged;

        InstrumentMode InstrumentMode { get; }

        bool IsModeSupported(InstrumentMode mode);
    }

    public class Microscope : IMicroscope
    {
        private InstrumentMode instrumentMode;

        public event EventHandler InstrumentModeChanged;

        public HashSet<InstrumentMode> SupportedModes { get; } = new HashSet<InstrumentMode> { InstrumentMode.Tem, InstrumentMode.Eftem, InstrumentMode.Stem };

        public InstrumentMode InstrumentMode
        {
            get => instrumentMode;
            set
            {
                instrumentMode = value;
                InstrumentModeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsModeSupported(InstrumentMode mode) => SupportedModes.Contains(mode);
    }
}
