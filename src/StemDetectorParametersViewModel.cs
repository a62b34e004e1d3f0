/*
 * Wraps one Stem detector's parameters for binding. Contrast and brightness are shown as 0–100
 * percentages, while the underlying object stores fractions, and its change notifications are
 * relayed under the view-model property names. Values set here are written through to the model;
 * when the model has no value, the last locally set value is shown instead. Validation requires
 * both values to be present and within 0 to 100 inclusive.
 */
using System.Diagnostics.CodeAnalysis;
using Rendario.Applications.Perseus.Plugin.TEM.Manager;
using Rendario.Applications.Perseus.Plugin.TEM.ViewModels.Properties;
using Rendario.Types;
using Maps.Plugins.ViewModels.Validation.Base;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    [ExcludeFromCodeCoverage]
    public class StemDetectorParametersViewModel : ValidationViewModelBase
    {
        /// <summary>
        /// Shared model: writes go to it, and its PropertyChanged events drive refreshes here.
        /// </summary>
        private readonly IStemDetectorParameters stemDetectorParameters;

        /// <summary>
        /// Fallback shown only while the model's Contrast has no value.
        /// </summary>
        private Percentage contrast;
        private Percentage brightness;
        private string detectorName;

        /// <summary>
        /// Inverse of the model's IsSelectionAllowed; refreshed when the handler relays that
        /// property's change.
        /// </summary>
        public bool IsReadOnly {
            get { return !stemDetectorParameters.IsSelectionAllowed; }
        }

        public string DetectorName
        {
            get
            {
                return detectorName;
            }
            set
            {
                detectorName = value;
                OnPropertyChanged(nameof(DetectorName));
            }
        }

        public bool IsSelected
        {
            get
            {
                return stemDetectorParameters.IsSelected;
            }
            set
            {
                stemDetectorParameters.IsSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// Converts between scales. A model value of 0.35 reads as Percentage(35), and setting
        /// Percentage(35) stores 0.35. Setting null keeps it only locally, so if the model still
        /// holds a value, the getter keeps returning that value.
        /// </summary>
        public Percentage Contrast
        {
            get
            {
                if (!stemDetectorParameters.Contrast.HasValue) return contrast;

                return new Percentage(stemDetectorParameters.Contrast.Value * 100);
            }
            set
            {
                contrast = value;

                if (contrast != null)
                    stemDetectorParameters.Contrast = contrast.RawValue / 100;

                OnPropertyChanged(nameof(Contrast));
            }
        }

        /// <summary>
        /// Same scaling and null handling as Contrast, applied to the model's Brightness.
        /// </summary>
        public Percentage Brightness
        {
            get
            {
                if (!stemDetectorParameters.Brightness.HasValue) return brightness;

                return new Percentage(stemDetectorParameters.Brightness.Value * 100);
            }
            set
            {
                brightness = value;

                if (brightness != null)
                    stemDetectorParameters.Brightness = brightness.RawValue / 100;

                OnPropertyChanged(nameof(Brightness));
            }
        }

        public StemDetectorParametersViewModel(string detectorName, IStemDetectorParameters stemDetectorParameters)
        {
            this.stemDetectorParameters = stemDetectorParameters;
            // Set through the property, so a change notification is raised during construction.
            DetectorName = detectorName;

            stemDetectorParameters.PropertyChanged += StemDetectorParametersOnPropertyChanged;

            CreateValidationRules();
        }

        /// <summary>
        /// Translates model property names to the view-model names that bindings use.
        /// IsSelectionAllowed maps to IsReadOnly; any other name is ignored.
        /// </summary>
        private void StemDetectorParametersOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IStemDetectorParameters.IsSelected))
                OnPropertyChanged(nameof(IsSelected));
            else if (e.PropertyName == nameof(IStemDetectorParameters.Contrast))
                OnPropertyChanged(nameof(Contrast));
            else if (e.PropertyName == nameof(IStemDetectorParameters.Brightness))
                OnPropertyChanged(nameof(Brightness));
            else if (e.PropertyName == nameof(IStemDetectorParameters.IsSelectionAllowed))
                OnPropertyChanged(nameof(IsReadOnly));
        }

        /// <summary>
        /// Two rules per value: one requires a value, the other requires it to be neither below 0
        /// nor above 100, so both 0 and 100 are valid.
        /// </summary>
        private void CreateValidationRules()
        {
            Rules.Add(nameof(Contrast), () => Resources.TileSetViewModelStem_CreateValidationRules_ContrastValueNotValid, () => Contrast != null);
            Rules.Add(nameof(Contrast), () => Resources.TileSetViewModelStem_CreateValidationRules_ContrastValueNotInValidRange, () => !(Contrast < Percentage.Zero) && !(Contrast > new Percentage(100)));

            Rules.Add(nameof(Brightness), () => Resources.TileSetViewModelStem_CreateValidationRules_BrightnessValueNotValid, () => Brightness != null);
            Rules.Add(nameof(Brightness), () => Resources.TileSetViewModelStem_CreateValidationRules_BrightnessValueNotInValidRange, () => !(Brightness < Percentage.Zero) && !(Brightness > new Percentage(100)));
        }
    }
}
