/*
 * Backs the plugin's main menu with a two-way toggle for automatic histogram equalization and two
 * commands that open correction dialogs. The toggle reads and writes ITemHistogramSettings
 * directly. The constructor subscribes to that object's PropertyChanged, so changes made elsewhere
 * also reach the view. Both commands are always executable and run synchronously. Each run builds
 * a new dialog view model from the injected microscope, dialog service and corrections source, so
 * no dialog state is kept between openings.
 */
using Rendario.Applications.Perseus.Plugin.TEM.Manager;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;
using Rendario.Applications.Perseus.Plugin.TEM.ViewModels.Properties;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.ViewModels;
using System.Windows.Input;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    public class PluginMainMenuViewModel : ViewModelBase
    {
        private readonly IDialogService dialogService;
        private readonly IMicroscope microscope;
        private readonly ITemHistogramSettings temHistogramSettings;
        private readonly IAlignmentCorrections alignmentCorrections;
        private readonly ITilingCorrectionsService tilingCorrectionsService;

        public PluginMainMenuViewModel(
            IDialogService dialogService,
            IMicroscope microscope,
            IAlignmentCorrections alignmentCorrections,
            ITilingCorrectionsService tilingCorrectionsService,
            ITemHistogramSettings histogramSettings)
        {
            temHistogramSettings = histogramSettings;
            // Subscribed before the other fields are assigned; the handler only raises a
            // notification, so it needs none of them.
            temHistogramSettings.PropertyChanged += OnTemHistogramSettingsPropertyChanged;
            this.dialogService = dialogService;
            this.microscope = microscope;
            this.alignmentCorrections = alignmentCorrections;
            this.tilingCorrectionsService = tilingCorrectionsService;
            ShowAlignmentCorrectionsCommand = new MapsCommand(_ => ShowAlignmentCorrectionsView(), () => true,
                "ShowAlignmentCorrectionsCommand", isAsyncOperation: false);
            ShowTilingCorrectionsCommand = new MapsCommand(_ => ShowTilingCorrectionsView(), () => true, 
                "ShowTilingCorrectionsCommand", isAsyncOperation: false);
        }

        #region Properties

        public bool AutoHistogramEqualization
        {
            get => temHistogramSettings.AutoHistogramEqualization;
            set
            {
                // Skips the write and the notification when the value is unchanged; an actual
                // change may also be re-announced through the forwarded PropertyChanged handler.
                if (temHistogramSettings.AutoHistogramEqualization != value)
                {
                    temHistogramSettings.AutoHistogramEqualization = value;
                    OnPropertyChanged(nameof(AutoHistogramEqualization));
                }
            }
        }

        public ICommand ShowAlignmentCorrectionsCommand { get; }

        public ICommand ShowTilingCorrectionsCommand { get; }

        #endregion

        #region Private Methods

        private void OnTemHistogramSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Other property changes on the histogram settings are ignored, since only this one is
            // exposed.
            if (e.PropertyName == nameof(ITemHistogramSettings.AutoHistogramEqualization))
            {
                OnPropertyChanged(nameof(AutoHistogramEqualization));
            }
        }


        /// <summary>
        /// Opens the alignment corrections view in a custom dialog.
        /// </summary>
        private void ShowAlignmentCorrectionsView()
        {
            var alignmentCorrectionTablesViewModel = new AlignmentCorrectionTablesViewModel(alignmentCorrections, microscope, dialogService, Resources.PluginMainMenuViewModel_ShowAlignmentCorrectionsView_TitleAlignmentCorrections);
            // Shown through the dialog service, whereas the tiling dialog shows itself through its
            // own ShowDialog.
            dialogService.ShowCustomDialog(alignmentCorrectionTablesViewModel);
        }

        /// <summary>
        /// Opens the tiling corrections view in a dialog.
        /// </summary>
        private void ShowTilingCorrectionsView()
        {
            var tilingCorrectionsViewModel = new TilingCorrectionsViewModel(tilingCorrectionsService, microscope, dialogService, Resources.PluginMainMenuViewModel_ShowTilingCorrectionsView_TitleTilingCorrections);
            tilingCorrectionsViewModel.ShowDialog();
        }
        #endregion
    }
}
