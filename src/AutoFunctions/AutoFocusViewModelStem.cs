/*
 * Edits the autofocus settings of a STEM tile set model. The constructor picks the saved template,
 * copies the model's nullable autofocus values into local fields and then registers four
 * validation rules keyed by property name. Setters change only these local copies. ApplyParameters
 * writes them back only when all four checks pass, while Cancel and Reset reread the model. Two
 * handlers pass on the parent's CanEditAcquisitionParameters changes and the errors it files under
 * "AutoFocusViewModel", and OnDispose detaches them.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Rendario.Applications.Perseus.Plugin.TEM.Manager;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.AutoFunctions;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;
using Rendario.Applications.Perseus.Plugin.TEM.ViewModels.Properties;
using Rendario.Types;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.ViewModels;
using Maps.Plugins.ViewModels.Messaging;
using Maps.Plugins.ViewModels.Validation;
using ValidationError = Maps.Plugins.ViewModels.Validation.ValidationError;
using System.Windows.Controls;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels.AutoFunctions
{
    public class AutoFocusViewModelStem : AutoFunctionViewModelBase
    {
        private readonly ITileSetModelStem tileSetModelStem;
        private readonly IInstrumentConfigurationModel instrumentConfigurationModel;
        private readonly TileSetViewModelStem tileSetViewModel;
        private bool includeCoarseSearch;
        /// <summary>
        /// Steps start at zero so the positivity checks fail until the model supplies a value; a
        /// model value of null leaves them at zero.
        /// </summary>
        private Length autoFocusCoarseStep = new Length(0d);
        private Length autoFocusFineStep = new Length(0d);
        /// <summary>
        /// Zero until loaded, which ValidNumberOfSteps rejects, so Apply stays blocked if the model
        /// has no step count.
        /// </summary>
        private int autoFocusNumberOfSteps;
        private Dwell autoFocusDwellTime = new Dwell(0, TimeUnit.Seconds);

        public AutoFocusViewModelStem(Manager.AutoFunctions.IAutoFunction autoFunction, 
                                      ITileSetModelStem tileSetModelStem,
                                      IInstrumentConfigurationModel instrumentConfigurationModel,
                                      TileSetViewModelStem tileSetViewModel,
                                      Control settingsControl,
                                      IEventAggregator eventAggregator, 
                                      ITileSetTemplatesService tileSetTemplatesService) :
            base(tileSetModelStem, tileSetTemplatesService, autoFunction, tileSetModelStem.AutoFunctionsContainer, settingsControl, eventAggregator)
        {
            this.tileSetModelStem = tileSetModelStem;
            this.instrumentConfigurationModel = instrumentConfigurationModel;
            this.tileSetViewModel = tileSetViewModel;

            // Subscriptions are skipped when no parent is given; OnDispose makes the same null
            // check before detaching.
            if (tileSetViewModel != null)
            {
                tileSetViewModel.PropertyChanged += TileSetViewModel_OnPropertyChanged;
                tileSetViewModel.ErrorsChanged += TileSetViewModel_OnErrorsChanged;
            }

            // Model values are loaded before the rules are added, so by the time the rule checks
            // exist the fields hold loaded values rather than the zero defaults.
            SelectAutoFunctionTemplate();
            GetAutoFocusValuesFromModel();

            CreateValidationRules();
        }

        /// <summary>
        /// Reads straight through to the parent view model; TileSetViewModel_OnPropertyChanged
        /// raises the matching change notice here when the parent's value changes.
        /// </summary>
        public bool CanEditAcquisitionParameters => tileSetViewModel.CanEditAcquisitionParameters;

        public bool IncludeCoarseSearch
        {
            get => includeCoarseSearch;
            set
            {
                includeCoarseSearch = value;
                OnPropertyChanged(nameof(IncludeCoarseSearch));
            }
        }

        public Length AutoFocusCoarseStep
        {
            get => autoFocusCoarseStep;
            set
            {
                // A null input is ignored: the field keeps its last value and no change notice is
                // raised.
                if (value == null)
                    return;
                autoFocusCoarseStep = value;
                OnPropertyChanged(nameof(AutoFocusCoarseStep));
            }
        }

        public Length AutoFocusFineStep
        {
            get => autoFocusFineStep;
            set
            {
                if (value == null)
                    return;
                autoFocusFineStep = value;
                OnPropertyChanged(nameof(AutoFocusFineStep));
            }
        }

        /// <summary>
        /// Exposed as nullable but stored as a plain int, so a null input is dropped like in the
        /// other setters and reads always return a value.
        /// </summary>
        public int? AutoFocusNumberOfSteps
        {
            get => autoFocusNumberOfSteps;
            set
            {
                if (value == null)
                    return;
                autoFocusNumberOfSteps = value.Value;
                OnPropertyChanged(nameof(AutoFocusNumberOfSteps));
            }
        }

        public Dwell AutoFocusDwellTime
        {
            get => autoFocusDwellTime;
            set
            {
                if (value == null)
                    return;
                autoFocusDwellTime = value;
                OnPropertyChanged(nameof(AutoFocusDwellTime));
            }
        }


        protected override void SelectAutoFunctionTemplate()
        {
            // Picks the available template whose Guid matches the container's saved autofocus
            // template. When no autofocus template is saved, the comparison is made against null.
            // When nothing matches, the default template is used.
            SelectedAutoFunctionTemplate = 
                AvailableAutoFunctionTemplates
                    .Where(x => x.Guid == tileSetModelStem.AutoFunctionsContainer.AutoFunctionTemplatesSettings.AutoFocusTemplateSettings?.Guid)
                    .DefaultIfEmpty(defaultAutoFunctionTemplateSettings)
                    .First();
        }

        public override void ApplyParameters()
        {
            // Any failing check aborts the whole apply, so the model is never left partly updated
            // with some edited values and some old ones.
            if (!ValidCoarseStep() || !ValidFineStep() || !ValidNumberOfSteps() || !ValidDwellTime())
                return;

            // The model stores the inverse flag: including the coarse search means FineSearchOnly
            // is false.
            tileSetModelStem.AutoFocusFineSearchOnly = !includeCoarseSearch;
            tileSetModelStem.AutoFocusCoarseStep = autoFocusCoarseStep.RawValue;
            tileSetModelStem.AutoFocusFineStep = autoFocusFineStep.RawValue;
            tileSetModelStem.AutoFocusNumberOfSteps = autoFocusNumberOfSteps;
            tileSetModelStem.AutoFocusDwellTime = autoFocusDwellTime.RawValue;
        }

        /// <summary>
        /// Edits are discarded by rereading the model; any value the model holds as null keeps its
        /// current edited value instead of being reset.
        /// </summary>
        public override void CancelParameters()
        {
            GetAutoFocusValuesFromModel();
        }

        public override void ResetParameters()
        {
            GetAutoFocusValuesFromModel();
        }

        /// <summary>
        /// Each field changes only when the model has a value, and it changes through the public
        /// setter so a change notice is raised for the binding.
        /// </summary>
        public void GetAutoFocusValuesFromModel()
        {
            if (tileSetModelStem.AutoFocusFineSearchOnly.HasValue)
                IncludeCoarseSearch = !tileSetModelStem.AutoFocusFineSearchOnly.Value;
            if (tileSetModelStem.AutoFocusCoarseStep.HasValue)
                AutoFocusCoarseStep = new Length(tileSetModelStem.AutoFocusCoarseStep.Value);
            if (tileSetModelStem.AutoFocusFineStep.HasValue)
                AutoFocusFineStep = new Length(tileSetModelStem.AutoFocusFineStep.Value);
            if (tileSetModelStem.AutoFocusNumberOfSteps.HasValue)
                AutoFocusNumberOfSteps = tileSetModelStem.AutoFocusNumberOfSteps.Value;
            if (tileSetModelStem.AutoFocusDwellTime.HasValue)
                AutoFocusDwellTime = new Dwell(tileSetModelStem.AutoFocusDwellTime.Value, TimeUnit.Seconds);
        }

        /// <summary>
        /// Each rule pairs a property name with a message factory and one of the Valid* checks that
        /// ApplyParameters also uses, so the displayed errors and the apply gate agree.
        /// </summary>
        private void CreateValidationRules()
        {
            Rules.Add(nameof(AutoFocusCoarseStep), 
                      () => Resources.AutoFocusViewModelStem_CreateValidationRules_AutofocusCoarseStepValueNotPositive, 
                      ValidCoarseStep,
                      false);
            Rules.Add(nameof(AutoFocusFineStep),
                      () => Resources.AutoFocusViewModelStem_CreateValidationRules_AutofocusFineStepValueNotPositive,
                      ValidFineStep,
                      false);
            Rules.Add(nameof(AutoFocusNumberOfSteps), 
                      () => Resources.AutoFocusViewModelStem_CreateValidationRules_AutofocusNumberOfStepsValueNotPositive,
                      ValidNumberOfSteps,
                      false);
            // The dwell message queries the model's current limits each time it is built and shows
            // them with at most four decimal places.
            Rules.Add(nameof(AutoFocusDwellTime),
                      () =>
                      {
                          double dwellTimeMin;
                          double dwellTimeMax;
                          tileSetModelStem.GetDwellTimeMinMax(out dwellTimeMin, out dwellTimeMax);
                          var xDwellTimeMin = new Dwell(dwellTimeMin, TimeUnit.Seconds);
                          var xDwellTimeMax = new Dwell(dwellTimeMax, TimeUnit.Seconds);
                          return string.Format(Resources.AutoFocusViewModelStem_CreateValidationRules_AutofocusDwellTimeValueNotInValidRange,
                                               xDwellTimeMin.ToString("0.####"),
                                               xDwellTimeMax.ToString("0.####"));
                      },
                      ValidDwellTime,
                      false);
        }

        /// <summary>
        /// Strictly positive, so zero, which is the default before loading, fails, as does any
        /// negative step.
        /// </summary>
        private bool ValidCoarseStep() => autoFocusCoarseStep.RawValue > 0;

        private bool ValidFineStep() => autoFocusFineStep.RawValue > 0;

        private bool ValidNumberOfSteps() => autoFocusNumberOfSteps > 0;

        private bool ValidDwellTime()
        { 
            // If no configuration is given, the comparison with true makes null behave like false.
            // In that case, or when STEM mode is unavailable, the dwell time passes unchecked.
            if (instrumentConfigurationModel?.IsInstrumentModeAvailable(InstrumentMode.STEM)!=true)
                return true;
            double dwellTimeMin;
            double dwellTimeMax;
            // The limits are fetched from the model on every check, so a change in the allowed
            // range applies at once.
            tileSetModelStem.GetDwellTimeMinMax(out dwellTimeMin, out dwellTimeMax);
            var xDwellTimeMin = new Dwell(dwellTimeMin, TimeUnit.Seconds);
            var xDwellTimeMax = new Dwell(dwellTimeMax, TimeUnit.Seconds);
            // Both limits are inclusive: a dwell exactly equal to the minimum or the maximum
            // passes.
            return (autoFocusDwellTime >= xDwellTimeMin) && (autoFocusDwellTime <= xDwellTimeMax);
        }

        /// <summary>
        /// Notifies the AutoFocusViewModelStem when CanEditAcquisitionParameters changes in the
        /// TileSetViewModel, so that the panel is updated.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="propertyChangedEventArgs">Property changed values</param>
        private void TileSetViewModel_OnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == nameof(CanEditAcquisitionParameters))
                OnPropertyChanged(nameof(CanEditAcquisitionParameters));
        }

        private void TileSetViewModel_OnErrorsChanged(object sender, DataErrorsChangedEventArgs e)
        {
            // Only errors that the parent reports under the "AutoFocusViewModel" key are mirrored
            // here; other keys are ignored.
            if (e.PropertyName == "AutoFocusViewModel")
            {
                var errors = tileSetViewModel.GetErrors("AutoFocusViewModel");

                // Errors are joined one per line, and the combined error is non-blocking only if
                // every error is. For example, one blocking and one non-blocking error give a
                // blocking error. An empty list sets AutoFunctionError to null.
                AutoFunctionError = errors.Count > 0
                    ? new ValidationError(string.Join(Environment.NewLine, errors),
                        errors.All(error => error.IsNotBlocking))
                    : null;
            }
        }

        protected override void OnDispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribing keeps the parent's event lists from holding this view model alive
                // and stops the handlers running after disposal.
                if (tileSetViewModel != null)
                {
                    tileSetViewModel.PropertyChanged -= TileSetViewModel_OnPropertyChanged;
                    tileSetViewModel.ErrorsChanged   -= TileSetViewModel_OnErrorsChanged;
                }
            }

            // The base cleanup runs whether or not disposing is true.
            base.OnDispose(disposing);
        }
    }
}
