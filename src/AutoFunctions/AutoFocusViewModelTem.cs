/*
 * Edits a tile set model's autofocus settings: two defocus lengths, a focus adjustment method and
 * three flags. The constructor picks the saved template, copies the model's values into local
 * fields and then calls an empty rule step, so no local validation rules are added.
 * ApplyParameters writes all six values back unchecked, while Cancel and Reset reread the model.
 * Two handlers pass on the parent's CanEditAcquisitionParameters changes and the errors it files
 * under "AutoFocusViewModel", and OnDispose detaches them.
 */
using Rendario.Applications.AutoFunctions.Datamodel;
using Rendario.Applications.Perseus.Plugin.TEM.Manager;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.AutoFunctions;
using Rendario.Types;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.ViewModels;
using Maps.Plugins.ViewModels.Messaging;
using Maps.Plugins.ViewModels.Validation;
using ValidationError = Maps.Plugins.ViewModels.Validation.ValidationError;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels.AutoFunctions
{
    public class AutoFocusViewModelTem : AutoFunctionViewModelBase
    {
        private readonly ITileSetModelTemEftem tileSetModelTemEftem;
        private readonly TileSetAutoFunctionsViewModel tileSetViewModel;
        private Length desiredDefocus = new Length(0d);
        private Length iterateToDefocus = new Length(0d);
        private bool useAutoStigmate;
        private bool useThreeImageMethod;
        private bool useImageFilteringForFocus;
        /// <summary>
        /// Used until the model supplies a method; it stays in place if the model's method is null.
        /// </summary>
        private FocusAdjustmentMethod selectedFocusAdjustmentMethod = FocusAdjustmentMethod.AUTO_FOCUS_AFTER_GIVEN_DEFOCUS;

        public AutoFocusViewModelTem(Manager.AutoFunctions.IAutoFunction autoFunction, 
                                     ITileSetModelTemEftem tileSetModelTemEftem,
                                     TileSetAutoFunctionsViewModel tileSetViewModel,
                                     Control settingsControl,
                                     IEventAggregator eventAggregator, 
                                     ITileSetTemplatesService tileSetTemplatesService) :
            base(tileSetModelTemEftem, tileSetTemplatesService, autoFunction, tileSetModelTemEftem.AutoFunctionsContainer, settingsControl, eventAggregator)
        {
            this.tileSetModelTemEftem = tileSetModelTemEftem;
            this.tileSetViewModel = tileSetViewModel;
            
            // Subscriptions are skipped when no parent is given; OnDispose makes the same null
            // check before detaching.
            if (tileSetViewModel != null)
            {
                tileSetViewModel.PropertyChanged += TileSetViewModel_OnPropertyChanged;
                tileSetViewModel.ErrorsChanged += TileSetViewModel_OnErrorsChanged;
            }

            SelectAutoFunctionTemplate();
            GetAutoFocusValuesFromModel();

            CreateValidationRules();
        }

        /// <summary>
        /// Reads straight through to the parent; the change notice comes from
        /// TileSetViewModel_OnPropertyChanged.
        /// </summary>
        public bool CanEditAcquisitionParameters => tileSetViewModel.CanEditAcquisitionParameters;

        public Length DesiredDefocus
        {
            get => desiredDefocus;
            set
            {
                // A null input is ignored: the field keeps its last value and no change notice is
                // raised.
                if (value == null)
                    return;
                desiredDefocus = value;
                OnPropertyChanged(nameof(DesiredDefocus));
            }
        }

        public Length IterateToDefocus
        {
            get => iterateToDefocus;
            set
            {
                if (value == null)
                    return;
                iterateToDefocus = value;
                OnPropertyChanged(nameof(IterateToDefocus));
            }
        }

        /// <summary>
        /// No null guard is needed for the enum, so every assignment is stored and announced.
        /// </summary>
        public FocusAdjustmentMethod SelectedFocusAdjustmentMethod
        {
            get => selectedFocusAdjustmentMethod;
            set
            {
                selectedFocusAdjustmentMethod = value;
                OnPropertyChanged(nameof(SelectedFocusAdjustmentMethod));
            }
        }

        /// <summary>
        /// Read from the model on every access rather than copied, so the list always reflects the
        /// model.
        /// </summary>
        public IEnumerable<FocusAdjustmentMethod> AvailableFocusAdjustmentMethods =>
            tileSetModelTemEftem.AvailableAutoFocusFocusMethods;

        public bool UseAutoStigmate
        {
            get => useAutoStigmate;
            set
            {
                useAutoStigmate = value;
                OnPropertyChanged(nameof(UseAutoStigmate));
            }
        }

        public bool UseThreeImageMethod
        {
            get => useThreeImageMethod;
            set
            {
                useThreeImageMethod = value;
                OnPropertyChanged(nameof(UseThreeImageMethod));
            }
        }

        public bool UseImageFilteringForFocus
        {
            get => useImageFilteringForFocus;
            set
            {
                useImageFilteringForFocus = value;
                OnPropertyChanged(nameof(UseImageFilteringForFocus));
            }
        }

        protected override void SelectAutoFunctionTemplate()
        {
            // Picks the available template whose Guid matches the container's saved autofocus
            // template, falling back to the default template when nothing matches or none is
            // saved.
            SelectedAutoFunctionTemplate = 
                AvailableAutoFunctionTemplates
                    .Where(x => x.Guid == tileSetModelTemEftem.AutoFunctionsContainer.AutoFunctionTemplatesSettings.AutoFocusTemplateSettings?.Guid)
                    .DefaultIfEmpty(defaultAutoFunctionTemplateSettings)
                    .First();
        }

        /// <summary>
        /// No checks run here: every edited value, including a zero or negative defocus, is written
        /// to the model as is.
        /// </summary>
        public override void ApplyParameters()
        {
            tileSetModelTemEftem.DesiredDefocus = desiredDefocus.RawValue;
            tileSetModelTemEftem.IterateToDefocus = iterateToDefocus.RawValue;
            tileSetModelTemEftem.AutoFocusFocusMethod = selectedFocusAdjustmentMethod;
            tileSetModelTemEftem.UseAutoStigmate = useAutoStigmate;
            tileSetModelTemEftem.UseThreeImageMethod = useThreeImageMethod;
            tileSetModelTemEftem.UseImageFilteringForFocus = useImageFilteringForFocus;
        }

        /// <summary>
        /// Edits are discarded by rereading the model; values the model holds as null keep their
        /// current edited value.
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
        /// Each nullable field changes only when the model has a value, and it changes through the
        /// public setter so the binding is notified.
        /// </summary>
        public void GetAutoFocusValuesFromModel()
        {
            if (tileSetModelTemEftem.DesiredDefocus.HasValue)
                DesiredDefocus = new Length(tileSetModelTemEftem.DesiredDefocus.Value);
            if (tileSetModelTemEftem.IterateToDefocus.HasValue)
                IterateToDefocus = new Length(tileSetModelTemEftem.IterateToDefocus.Value);
            if (tileSetModelTemEftem.AutoFocusFocusMethod.HasValue)
            {
                SelectedFocusAdjustmentMethod = tileSetModelTemEftem.AutoFocusFocusMethod.Value;
                // On this path the SelectedFocusAdjustmentMethod notice is raised twice, once by
                // the setter and once here.
                OnPropertyChanged(nameof(SelectedFocusAdjustmentMethod));
            }
            if (tileSetModelTemEftem.UseAutoStigmate.HasValue)
                UseAutoStigmate = tileSetModelTemEftem.UseAutoStigmate.Value;
            if (tileSetModelTemEftem.UseThreeImageMethod.HasValue)
                UseThreeImageMethod = tileSetModelTemEftem.UseThreeImageMethod.Value;
            // This flag is assigned directly to a bool, with no HasValue check, so the model value
            // always overwrites the edited one.
            UseImageFilteringForFocus = tileSetModelTemEftem.UseImageFilteringForFocus;
        }
        
        /// <summary>
        /// Adds no rules, so none of this view model's properties get a local check.
        /// </summary>
        private void CreateValidationRules()
        {
        }

        /// <summary>
        /// Notifies the AutoFocusViewModelTem when CanEditAcquisitionParameters changes in the
        /// TileSetViewModel, so that the panel is updated.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="propertyChangedEventArgs">Property changed values</param>
        private void TileSetViewModel_OnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Matches the parent's property name as a string, taken from
            // TileSetViewModelTemEftemBase, and re-raises it under this class's own
            // CanEditAcquisitionParameters.
            if (propertyChangedEventArgs.PropertyName == nameof(TileSetViewModelTemEftemBase.CanEditAcquisitionParameters))
                OnPropertyChanged(nameof(CanEditAcquisitionParameters));
        }

        private void TileSetViewModel_OnErrorsChanged(object sender, DataErrorsChangedEventArgs e)
        {
            // Only errors that the parent reports under the "AutoFocusViewModel" key are mirrored
            // here.
            if (e.PropertyName == "AutoFocusViewModel")
            {
                var errors = tileSetViewModel.GetErrors("AutoFocusViewModel");

                // Errors are joined one per line, and the combined error is non-blocking only if
                // every error is. For example, one blocking and one non-blocking error give a
                // blocking error. An empty list clears AutoFunctionError to null.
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

            base.OnDispose(disposing);
        }
    }
}
