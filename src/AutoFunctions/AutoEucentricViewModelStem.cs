/*
 * Edits the auto-eucentric settings of the tile set model it is given: the final stage angle,
 * shown in degrees, and the maximum Z-height deviation, held as a Length. The fields start from
 * app-setting defaults. The model's stored values replace them at construction, on cancel and on
 * reset. ApplyParameters writes them back only while the angle is in range. The class also relays
 * the tile set view model's edit permission, and its errors for this auto function, to the bound
 * view.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using Rendario.Applications.Perseus.Plugin.TEM.Manager;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.AutoFunctions;
using Maps.Plugins.ViewModels.Messaging;
using Maps.Plugins.ViewModels.Validation;
using ValidationError = Maps.Plugins.ViewModels.Validation.ValidationError;
using Rendario.Types;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels.AutoFunctions
{
    public class AutoEucentricViewModelStem : AutoFunctionViewModelBase
    {
        private readonly ITileSetModelStem tileSetModelStem;
        private readonly TileSetViewModelStem tileSetViewModel;

        /// <summary>
        /// These app-setting defaults stay in place until the model supplies a value for the
        /// setting.
        /// </summary>
        private double finalStageAngleDegrees = TemAppSettings.FinalStageAngle;
        private Length maximumZHeightDeviation = new Length(TemAppSettings.MaximumZHeightDeviation, LinearUnit.Meters);

        public AutoEucentricViewModelStem(
            IAutoFunction autoFunction,
            ITileSetModelStem tileSetModelStem,
            TileSetViewModelStem tileSetViewModel,
            Control settingsControl,
            IEventAggregator eventAggregator,
            ITileSetTemplatesService tileSetTemplatesService) 
            : base(tileSetModelStem, tileSetTemplatesService, autoFunction, tileSetModelStem.AutoFunctionsContainer, settingsControl, eventAggregator)
        {
            this.tileSetModelStem = tileSetModelStem;
            this.tileSetViewModel = tileSetViewModel;

            // Enable/Disable based on meta state
            if (tileSetViewModel != null)
            {
                tileSetViewModel.PropertyChanged += TileSetViewModel_OnPropertyChanged;
                tileSetViewModel.ErrorsChanged += TileSetViewModel_OnErrorsChanged;
            }

            // The template is chosen from the list the base class provides. Model values then
            // replace the defaults before the angle rule is registered.
            SelectAutoFunctionTemplate();
            GetAutoEucentricValuesFromModel();
            CreateValidationRules();
        }

        /// <summary>
        /// Reads straight through to the tile set view model. The property-changed handler below
        /// re-raises the notification under this name.
        /// </summary>
        public bool CanEditAcquisitionParameters => tileSetViewModel.CanEditAcquisitionParameters;

        public double FinalStageAngleDegrees
        {
            get => finalStageAngleDegrees;
            set
            {
                finalStageAngleDegrees = value;
                OnPropertyChanged();
            }
        }

        public Length MaximumZHeightDeviation
        {
            get => maximumZHeightDeviation;
            set
            {
                maximumZHeightDeviation = value; 
                OnPropertyChanged();
            }
        }

        protected override void SelectAutoFunctionTemplate()
        {
            // Picks the available template whose Guid equals the stored auto-eucentric template
            // Guid. If none matches, DefaultIfEmpty supplies the default template, so First does
            // not throw.
            SelectedAutoFunctionTemplate = AvailableAutoFunctionTemplates
                                               .Where(x => x.Guid == tileSetModelStem.AutoFunctionsContainer.AutoFunctionTemplatesSettings.AutoEucentricTemplateSettings?.Guid)
                                               .DefaultIfEmpty(defaultAutoFunctionTemplateSettings)
                                               .First();
        }

        #region ViewModel Superclass Methods

        public override void ApplyParameters()
        {
            // Out-of-range input returns without touching the model. The registered rule carries
            // the message for the angle.
            if (!Valid())
            {
                return;
            }

            // The model stores the angle in radians: 45 degrees becomes 45 * π / 180 ≈ 0.785.
            tileSetModelStem.FinalStageAngle = finalStageAngleDegrees * Math.PI / 180;
            tileSetModelStem.MaximumZHeightDeviation = MaximumZHeightDeviation.RawValue;
        }

        public override void CancelParameters()
        {
            // ignore changes
            GetAutoEucentricValuesFromModel();
        }

        public override void ResetParameters()
        {
            GetAutoEucentricValuesFromModel();
        }

        #endregion
        #region Other public methods

        /// <summary>
        /// When the model has no value for a setting, that field keeps whatever it currently holds.
        /// </summary>
        public void GetAutoEucentricValuesFromModel()
        {
            if (tileSetModelStem.FinalStageAngle != null)
            {
                // Converts radians back to degrees, so 0.785398 gives 45. Setting through the
                // property raises the change notification.
                FinalStageAngleDegrees = tileSetModelStem.FinalStageAngle.Value * 180 / Math.PI;
            }

            if (tileSetModelStem.MaximumZHeightDeviation != null)
            {
                // The stored deviation is read as a value in meters.
                MaximumZHeightDeviation = new Length(tileSetModelStem.MaximumZHeightDeviation.Value, LinearUnit.Meters);
            }
        }

        #endregion
        #region validation methods

        private void CreateValidationRules()
        {
            Rules.Add(nameof(FinalStageAngleDegrees), () => Properties.Resources.AutoEucentricViewModel_CreateValidationRules_StageAngleValueNotInValidRange,
                () => ValidFinalStageAngle());
        }

        private bool ValidFinalStageAngle()
        {
            // Accepts 1 to 90 degrees inclusive: 1 and 90 pass, while 0.5 and 90.1 fail.
            return !(finalStageAngleDegrees < 1) && !(finalStageAngleDegrees > 90);
        }

        private bool Valid()
        {
            return ValidFinalStageAngle();
        }

        #endregion
        #region ViewModel event handlers

        private void TileSetViewModel_OnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == nameof(tileSetViewModel.CanEditAcquisitionParameters))
            {
                OnPropertyChanged(nameof(CanEditAcquisitionParameters));
            }
        }

        private void TileSetViewModel_OnErrorsChanged(object sender, DataErrorsChangedEventArgs e)
        {
            // Pass through our errors.
            if (e.PropertyName == "AutoEucentricViewModel")
            {
                var errors = tileSetViewModel.GetErrors("AutoEucentricViewModel");
                // Messages are joined one per line. The combined error is non-blocking only if
                // every error is, so one blocking error out of two makes it blocking. An empty
                // list clears it to null.
                AutoFunctionError = (errors.Count > 0)
                                        ? new ValidationError(string.Join(Environment.NewLine, errors),
                                                              errors.All(error => error.IsNotBlocking))
                                        : null;
            }
        }

        #endregion
        #region IDisposable Support

        protected override void OnDispose(bool disposing)
        {
            // Detaches the handlers the constructor attached, under the same null guard, so the
            // tile set view model no longer references this instance.
            if (disposing && tileSetViewModel != null)
            {
                tileSetViewModel.PropertyChanged -= TileSetViewModel_OnPropertyChanged;
                tileSetViewModel.ErrorsChanged -= TileSetViewModel_OnErrorsChanged;
            }

            base.OnDispose(disposing);
        }

        #endregion
    }
}
