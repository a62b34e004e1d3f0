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

        IAcquisitionStem AcquisitionStem { get; }

        bool IsTemModeAvailable { get; }

        bool IsEftemModeAvailable { get; }

        bool IsStemModeAvailable { get; }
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

        public IAcquisitionStem AcquisitionStem { get; } = new AcquisitionStem();

        public bool IsTemModeAvailable => IsModeSupported(InstrumentMode.Tem);

        public bool IsEftemModeAvailable => IsModeSupported(InstrumentMode.Eftem);

        public bool IsStemModeAvailable => IsModeSupported(InstrumentMode.Stem);
    }
}
