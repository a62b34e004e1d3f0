/*
 * Edits the auto-eucentric settings of the tile set model it is given. The settings are the final
 * stage angle, shown in degrees, the maximum Z-height deviation, held as a Length, and whether
 * image filtering is used. Fields start from app-setting defaults. The model's values replace them
 * at construction, on cancel and on reset. ApplyParameters copies them back only while the angle
 * lies between 1 and 90 degrees. The class also forwards the tile set view model's edit permission
 * and its auto-eucentric errors to the bound view.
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
    public class AutoEucentricViewModelTem : AutoFunctionViewModelBase
    {
        private readonly ITileSetModelTemEftem tileSetModelTemEftem;
        private readonly TileSetAutoFunctionsViewModel tileSetViewModel;
        /// <summary>
        /// These defaults hold only until the model provides values.
        /// </summary>
        private double finalStageAngleDegrees = TemAppSettings.FinalStageAngle;
        private Length maximumZHeightDeviation = new Length(TemAppSettings.MaximumZHeightDeviation, LinearUnit.Meters);
        /// <summary>
        /// Starts false and is loaded from the model in the constructor.
        /// </summary>
        private bool useImageFilteringForEucentric;

        public AutoEucentricViewModelTem(
            IAutoFunction autoFunction, 
            ITileSetModelTemEftem tileSetModelTemEftem, 
            TileSetAutoFunctionsViewModel tileSetViewModel,
            Control settingsControl,
            IEventAggregator eventAggregator,
            ITileSetTemplatesService tileSetTemplatesService)
            : base(tileSetModelTemEftem, tileSetTemplatesService, autoFunction, tileSetModelTemEftem.AutoFunctionsContainer, settingsControl, eventAggregator)
        {
            this.tileSetModelTemEftem = tileSetModelTemEftem;
            this.tileSetViewModel = tileSetViewModel;

            // Enable/Disable based on meta state
            if (tileSetViewModel != null)
            {
                tileSetViewModel.PropertyChanged += TileSetViewModel_OnPropertyChanged;
                tileSetViewModel.ErrorsChanged += TileSetViewModel_OnErrorsChanged;
            }

            // The template is picked from the base class's available list. Model values then
            // overwrite the defaults, and the angle rule is registered last.
            SelectAutoFunctionTemplate();
            GetAutoEucentricValuesFromModel();
            CreateValidationRules();
        }

        /// <summary>
        /// Delegates to the tile set view model. Its change notification is re-raised by the
        /// handler below.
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

        public bool UseImageFilteringForEucentric
        {
            get => useImageFilteringForEucentric;
            set
            {
                useImageFilteringForEucentric = value;
                OnPropertyChanged();
            }
        }

        #region ViewModel Superclass Methods

        protected override void SelectAutoFunctionTemplate()
        {
            // Finds the available template whose Guid matches the stored auto-eucentric template
            // Guid. With no match, DefaultIfEmpty yields the default template, so First always has
            // an element.
            SelectedAutoFunctionTemplate = AvailableAutoFunctionTemplates
                                               .Where(x => x.Guid == tileSetModelTemEftem.AutoFunctionsContainer.AutoFunctionTemplatesSettings.AutoEucentricTemplateSettings?.Guid)
                                               .DefaultIfEmpty(defaultAutoFunctionTemplateSettings)
                                               .First();
        }

        public override void ApplyParameters()
        {
            // An out-of-range angle aborts the whole apply, so the deviation and the filtering
            // flag are not written either.
            if (!Valid())
            {
                return;
            }

            // Degrees to radians for the model: 30 degrees becomes 30 * π / 180 ≈ 0.524.
            tileSetModelTemEftem.FinalStageAngle = finalStageAngleDegrees * Math.PI / 180;
            tileSetModelTemEftem.MaximumZHeightDeviation = MaximumZHeightDeviation.RawValue;
            tileSetModelTemEftem.UseImageFilteringForEucentric = useImageFilteringForEucentric;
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
        /// Shared by construction, cancel and reset. A setting the model leaves null keeps its
        /// current field value.
        /// </summary>
        public void GetAutoEucentricValuesFromModel()
        {
            if (tileSetModelTemEftem.FinalStageAngle != null)
            {
                // Radians back to degrees, so 0.523599 gives 30. Assigning through the property
                // notifies the view.
                FinalStageAngleDegrees = tileSetModelTemEftem.FinalStageAngle.Value * 180 / Math.PI;
            }

            if (tileSetModelTemEftem.MaximumZHeightDeviation != null)
            {
                // The model value is taken as meters.
                MaximumZHeightDeviation = new Length(tileSetModelTemEftem.MaximumZHeightDeviation.Value, LinearUnit.Meters);
            }

            // The flag is read without a null check, unlike the two values above.
            UseImageFilteringForEucentric = tileSetModelTemEftem.UseImageFilteringForEucentric;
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
            // The valid range is 1 to 90 degrees inclusive: 1 and 90 pass, while 0 and 91 fail.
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
                // Errors are joined with newlines. The result is non-blocking only when all of
                // them are non-blocking, and it is null when there are none.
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
            // Mirrors the constructor's subscriptions and their null guard, so this instance is no
            // longer kept alive through the tile set view model's events.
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
