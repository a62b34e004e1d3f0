/*
 * OptiStem view model on top of the auto-function base. It relays the STEM tile set view model's
 * edit permission and the validation errors that view model files under the name
 * "OptiStemViewModel". It selects the template whose guid matches the container's OptiStem
 * template settings.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using Rendario.Applications.Perseus.Plugin.TEM.Manager;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.AutoFunctions;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.Helper;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.ViewModels.Messaging;
using Maps.Plugins.ViewModels.Validation;
using ValidationError = Maps.Plugins.ViewModels.Validation.ValidationError;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels.AutoFunctions
{
    public class OptiStemViewModel : AutoFunctionViewModelBase
    {
        private readonly ITileSetModelStem tileSetModelStem;
        private readonly IInstrumentConfigurationModel instrumentConfigurationModel;
        private readonly TileSetViewModelStem tileSetViewModel;
       
        public OptiStemViewModel(IAutoFunction autoFunction, ITileSetModelStem tileSetModelStem, IInstrumentConfigurationModel instrumentConfigurationModel,
            TileSetViewModelStem tileSetViewModel, Control settingsControl, IEventAggregator eventAggregator, ITileSetTemplatesService tileSetTemplatesService)
            : base(tileSetModelStem, tileSetTemplatesService, autoFunction, tileSetModelStem.AutoFunctionsContainer, settingsControl, eventAggregator)
        {
            this.tileSetModelStem = tileSetModelStem;
            this.instrumentConfigurationModel = instrumentConfigurationModel;
            this.tileSetViewModel = tileSetViewModel;

            if (this.tileSetViewModel != null)
            {
                // With no tile set view model, neither the edit permission nor the errors are
                // relayed.
                this.tileSetViewModel.PropertyChanged += TileSetViewModel_OnPropertyChanged;
                this.tileSetViewModel.ErrorsChanged += TileSetViewModel_OnErrorsChanged;
            }

            // Called here rather than in the base constructor because it reads tileSetModelStem,
            // which is only assigned above.
            SelectAutoFunctionTemplate();
        }

        public bool CanEditAcquisitionParameters => tileSetViewModel.CanEditAcquisitionParameters;

        private void TileSetViewModel_OnErrorsChanged(object sender, DataErrorsChangedEventArgs e)
        {
            if (e.PropertyName == nameof(OptiStemViewModel))
            {
                var errors = tileSetViewModel.GetErrors(nameof(OptiStemViewModel));
                // Example: two errors, one blocking, become one newline-joined error that is
                // blocking; no errors set null, which clears HasAutoFunctionError.
                AutoFunctionError = errors.Count > 0
                    ? new ValidationError(string.Join(Environment.NewLine, errors), errors.All(error => error.IsNotBlocking))
                    : null;
            }
        }

        private void TileSetViewModel_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Relays the tile set view model's change under this class's own property, which reads
            // straight through to it.
            if (e.PropertyName == nameof(CanEditAcquisitionParameters))
            {
                OnPropertyChanged(nameof(CanEditAcquisitionParameters));
            }
        }

        protected override void SelectAutoFunctionTemplate()
        {
            // When no OptiStem settings exist, the ?. yields null and no entry matches; any
            // unmatched guid likewise falls back to the Default entry.
            SelectedAutoFunctionTemplate = AvailableAutoFunctionTemplates
                .Where(x => x.Guid == tileSetModelStem.AutoFunctionsContainer.AutoFunctionTemplatesSettings.OptiStemTemplateSettings?.Guid)
                .DefaultIfEmpty(defaultAutoFunctionTemplateSettings).First();
        }
        
        public override void ApplyParameters()
        {

        }

        public override void CancelParameters()
        {
            
        }

        public override void ResetParameters()
        {
           

          
        }
    }
}
