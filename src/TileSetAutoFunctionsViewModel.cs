/*
 * Base view model for tile-set editing that keeps a list of auto-function view models, tracks
 * whether any of them reports errors, and links them to a tile-selection preview. Tile-selection
 * requests come either as aggregator events or from a change of the selected auto function. Each
 * request looks up the function's selected tile list by GUID in the container and passes it to a
 * TileSelectorHelper, or ends the selection when no GUID is set. A settings dialog, opened by
 * command or by event, edits the list and then applies or reverts every entry. The aggregator
 * subscription made in the constructor is undone in OnDispose.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.AutoFunctions;
using Rendario.Applications.Perseus.Plugin.TEM.ViewModels.AutoFunctions;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs;
using MessageDialog = Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;
using Maps.Plugins.ViewModels;
using Maps.Plugins.ViewModels.Messaging;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    /// <summary>
    /// Implements IHandle for the settings and tile-selection events, so the aggregator
    /// subscription made in the constructor routes both event types to the two Handle methods.
    /// </summary>
    public abstract class TileSetAutoFunctionsViewModel : Maps.Plugins.ViewModels.TileSetEditViewModel, IHandle<OpenSettingsEvent>, IHandle<HandleTilesSelectionEvent>
    {
        /// <summary>
        /// StartTilesSelection searches this container's AutoFunctionSelectedTileLists by GUID, and
        /// it is also passed on to the tile selector.
        /// </summary>
        private readonly IAutoFunctionsContainer autoFunctionsContainer;
        /// <summary>
        /// Created once per instance from the workflow service; it shows and hides the selection
        /// preview and is finished again on dispose.
        /// </summary>
        private readonly TileSelectorHelper tileSelector;
        /// <summary>
        /// Cached result of checking HasErrors across every entry of ListOfAutoFunctionVMs.
        /// </summary>
        private bool autoFunctionsSettingsValid;
        private AutoFunctionViewModelBase selectedAutoFunctionVm;

        /// <summary>
        /// Observable so that CollectionChanged can attach and detach a PropertyChanged handler on
        /// each entry as it is added or removed; assigned once in the constructor.
        /// </summary>
        public ObservableCollection<AutoFunctionViewModelBase> ListOfAutoFunctionVMs { get; private set; }

        /// <summary>
        /// True only when no entry reports HasErrors, and recomputed on each HasErrors change; an
        /// empty list gives true.
        /// </summary>
        public bool AutoFunctionsSettingsValid
        {
            get
            {
                return autoFunctionsSettingsValid;
            }

            private set
            {
                // Raises PropertyChanged only on an actual change of value.
                if (this.autoFunctionsSettingsValid != value)
                {
                    this.autoFunctionsSettingsValid = value;
                    OnPropertyChanged(nameof(this.AutoFunctionsSettingsValid));
                }
            }
        }

        public AutoFunctionViewModelBase SelectedAutoFunctionVm
        {
            get
            {
                return selectedAutoFunctionVm;
            }

            set
            {
                // Compares by reference, so assigning the same instance again raises no
                // notification and does not restart the tile selection.
                if (ReferenceEquals(selectedAutoFunctionVm, value))
                {
                    return;
                }

                selectedAutoFunctionVm = value;

                OnPropertyChanged(nameof(this.SelectedAutoFunctionVm));

                // Refreshes the preview without asking it to open (requestOpen false); a null
                // selection passes a null function, which makes StartTilesSelection finish the
                // selection.
                this.StartTilesSelection(this.selectedAutoFunctionVm?.AutoFunction, false);
            }
        }

        public ICommand OpenSettingsCommand { get; private set; }

        protected TileSetAutoFunctionsViewModel(IAutoFunctionsContainer autoFunctionsContainer, IServiceLocator serviceFactory, IMicroscopeManager microscopeManager, ITileLayer tileLayer, ITileLayerLimits tileLayerLimits, IWorkflowService workflowService) : base(serviceFactory, microscopeManager, tileLayer,tileLayerLimits)
        {
            this.tileSelector = new TileSelectorHelper(workflowService);
            this.autoFunctionsContainer = autoFunctionsContainer;
            // Without this subscription neither Handle method would be called; OnDispose removes
            // it.
            eventAggregator.Subscribe(this);
            ListOfAutoFunctionVMs = new ObservableCollection<AutoFunctionViewModelBase>();

            OpenSettingsCommand = new MapsCommand(OpenSettingsCommandExecute,
                                                  OpenSettingsCommandCanExecute,
                                                  nameof(OpenSettingsCommand),
                                                  false);
            // The field starts false, so this assignment goes through the setter and raises one
            // change notification.
            AutoFunctionsSettingsValid = true;
            // Attached while the collection is still empty, so every entry added later gets the
            // HasErrors handler through ListOfAutoFunctionVMs_CollectionChanged.
            ListOfAutoFunctionVMs.CollectionChanged += ListOfAutoFunctionVMs_CollectionChanged;
        }

        public void Handle(OpenSettingsEvent message)
        {
            OpenAutoFunctionsDialog();
        }

        public void Handle(HandleTilesSelectionEvent message)
        {

            // Start passes requestOpen true and Refresh passes false. Finish hides the preview,
            // and any other request value is ignored.
            switch (message.Request)
            {
                case TilesSelectionRequest.StartTilesSelection:
                    StartTilesSelection(message.AutoFunction, true);
                    break;

                case TilesSelectionRequest.RefreshTileSelection:
                    StartTilesSelection(message.AutoFunction, false);
                    break;

                case TilesSelectionRequest.FinishTileSelection:
                    FinishTilesSelection();
                    break;
            }
        }

        /// <summary>
        /// Show the Selected tiles for the current AutoFunction in the Workflow tile set preview.
        /// </summary>
        protected void StartTilesSelection(Manager.AutoFunctions.IAutoFunction autoFunction, bool requestOpen)
        {
            // A null autoFunction or an unset GUID both give null here, which sends control to the
            // else branch and ends the selection.
            var tileListGuid = autoFunction?.Settings.SelectedTileListGuid;
            if (tileListGuid.HasValue)
            {
                // If no list has that GUID, FirstOrDefault returns null and that null is passed on
                // to the tile selector.
                var selList = autoFunctionsContainer.AutoFunctionSelectedTileLists.FirstOrDefault(list => list.Guid == tileListGuid.Value);
                tileSelector.StartSelection(autoFunction, CurrentTileLayer, selList, this.autoFunctionsContainer, requestOpen);
            }
            else
            {
                FinishTilesSelection();
            }
        }

        /// <summary>
        /// Hide tile selection in the Workflow tile set preview.
        /// </summary>
        public void FinishTilesSelection()
        {
            tileSelector.FinishSelection();
        }


        #region dispose
        protected override void OnDispose(bool disposing)
        {
            if (disposing)
            {
                // Removes the subscription before the entries are disposed; the entries stay in
                // the collection after disposal.
                this.eventAggregator?.Unsubscribe(this);
                foreach (var afVM in ListOfAutoFunctionVMs)
                {
                    // Detaches the same handler that ListOfAutoFunctionVMs_CollectionChanged
                    // attached, then disposes the entry.
                    afVM.PropertyChanged -= this.AfVM_PropertyChanged;
                    afVM.Dispose();

                }
            }

            // Runs whether or not disposing is true, so the preview is hidden on both dispose
            // paths.
            this.tileSelector?.FinishSelection();
            base.OnDispose(disposing);
        }
        #endregion dispose

        #region private
        private void OpenAutoFunctionsDialog()
        {
            // The object initializer sets SelectedAutoFunctionVm on the dialog's existing Content
            // object. It preselects the current selection, or the first entry, or null if the list
            // is empty. The layer name is null when there is no current layer.
            var dlgresult = new AutoFunctionsSettingDialogViewModel(this, this.CurrentTileLayer?.DisplayName)
            {
                Content =
                {
                    SelectedAutoFunctionVm = selectedAutoFunctionVm ?? ListOfAutoFunctionVMs.FirstOrDefault()
                }
            }.ShowDialog();

            // After the dialog closes, OK applies every entry's parameters; any other result
            // reverts each one through CancelParameters.
            foreach (var afVM in ListOfAutoFunctionVMs)
            {
                if (dlgresult == MessageDialog.Result.OK)
                {
                    // Change model values to view model
                    afVM.ApplyParameters();
                }
                else
                {
                    // Revert the settings of View-Model to the ones of the model
                    afVM.CancelParameters();
                }
            }
        }

        /// <summary>
        /// Keeps the handler subscriptions in step with membership: added items are wired to
        /// AfVM_PropertyChanged and removed items are unwired.
        /// </summary>
        private void ListOfAutoFunctionVMs_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (AutoFunctionViewModelBase item in e.NewItems)
                {
                    item.PropertyChanged += this.AfVM_PropertyChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (AutoFunctionViewModelBase item in e.OldItems)
                {
                    item.PropertyChanged -= this.AfVM_PropertyChanged;
                }
            }
        }

        private void AfVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only HasErrors changes trigger a recompute; other property changes are ignored.
            if (e.PropertyName == nameof(AutoFunctionViewModelBase.HasErrors))
            {
                // Example: three entries with HasErrors false, true, false give true & true &
                // false & true = false. Once the middle entry clears, its next change notification
                // recomputes true.
                var isAutoFunctionsSettingsValid = true;
                foreach (var autoFunctionViewModel in ListOfAutoFunctionVMs)
                {
                    isAutoFunctionsSettingsValid &= !autoFunctionViewModel.HasErrors;
                }
                AutoFunctionsSettingsValid = isAutoFunctionsSettingsValid;
            }
        }

        /// <summary>
        /// Static and always true, so the settings command is never disabled.
        /// </summary>
        private static bool OpenSettingsCommandCanExecute()
        {
            return true;
        }

        /// <summary>
        /// The command parameter is ignored; this follows the same path as the OpenSettingsEvent
        /// handler.
        /// </summary>
        private void OpenSettingsCommandExecute(object p)
        {
            OpenAutoFunctionsDialog();
        }
        #endregion private
    }
}
