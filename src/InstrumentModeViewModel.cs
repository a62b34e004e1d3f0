/*
 * Keeps a copy of the microscope's instrument mode for the view. The copy is seeded in the
 * constructor and refreshed from the microscope on each InstrumentModeChanged event. Every
 * assignment announces both the mode and its upper-case display text, because the text is computed
 * from the stored mode.
 */
using System;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;

using Maps.Plugins.ViewModels;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    public sealed class InstrumentModeViewModel : ViewModelBase
    {
        private readonly IMicroscope microscope;
        private InstrumentMode currentInstrumentMode;

        public InstrumentModeViewModel(IMicroscope microscope)
        {
            this.microscope = microscope;
            // The mode is seeded before subscribing, so the property holds a value even if no
            // change event ever fires.
            this.CurrentInstrumentMode = microscope.InstrumentMode;

            this.microscope.InstrumentModeChanged += this.OnInstrumentModeChanged;
        }

        public InstrumentMode CurrentInstrumentMode
        {
            get
            {
                return this.currentInstrumentMode;
            }

            private set
            {
                this.currentInstrumentMode = value;
                this.OnPropertyChanged("CurrentInstrumentMode");
                this.OnPropertyChanged("CurrentInstrumentModeDisplayValue");
            }
        }

        public string CurrentInstrumentModeDisplayValue => InstrumentModeConversion.ToDisplayString(currentInstrumentMode);

        private void OnInstrumentModeChanged(object sender, EventArgs e)
        {
            this.CurrentInstrumentMode = this.microscope.InstrumentMode;
        }
    }
}
