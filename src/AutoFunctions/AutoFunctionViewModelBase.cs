/*
 * View model base for one auto function in a tile-set settings panel: it lists the templates and
 * modes the user can pick and writes each pick back into AutoFunction.Settings. The constructor
 * binds the optional settings control to this instance and builds both lists. It then subscribes
 * to the auto function, the container and the template service so the lists and the derived
 * selection stay current. A mode pick sets Mode and SelectedTileListGuid and publishes a
 * HandleTilesSelectionEvent. A template pick raises SelectedAutoFunctionTemplateChanged.
 * Subclasses supply apply/cancel/reset and template selection, and OnDispose undoes the
 * subscriptions and disposes the mode items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Rendario.Applications.Perseus.Plugin.TEM.Manager;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.AutoFunctions;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.Helper;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.ViewModels;
using Maps.Plugins.ViewModels.Messaging;
using Maps.Plugins.ViewModels.Validation;
using Maps.Plugins.ViewModels.Validation.Base;
using ValidationError = Maps.Plugins.ViewModels.Validation.ValidationError;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels.AutoFunctions
{
    public abstract class AutoFunctionViewModelBase : ValidationViewModelBase
    {
        private readonly IEventAggregator eventAggregator;
        private readonly ITileSetTemplatesService tileSetTemplatesService;
        private readonly ITemTileSetModel tilesetModel;
        private AutoFunctionTemplateSettings selectedAutoFunctionTemplate;
        /// <summary>
        /// Shared "Default" entry that is always first in AvailableAutoFunctionTemplates; it is
        /// kept across rebuilds, so the reference comparison in
        /// OnSelectedAutoFunctionTemplateChanged keeps recognising it, and subclasses use it as the
        /// fallback selection.
        /// </summary>
        protected AutoFunctionTemplateSettings defaultAutoFunctionTemplateSettings;

        protected AutoFunctionViewModelBase(ITemTileSetModel tilesetModel, ITileSetTemplatesService tileSetTemplatesService,
                IAutoFunction autoFunction, IAutoFunctionsContainer autoFunctionsContainer, Control settingsControl,
                IEventAggregator eventAggregator)
        {
            this.eventAggregator = eventAggregator;
            this.tileSetTemplatesService = tileSetTemplatesService;
            this.tilesetModel = tilesetModel;
            AutoFunctionsContainer = autoFunctionsContainer;
            AutoFunction = autoFunction;
            DisplayName = autoFunction.Definition.DisplayName;
            SettingsControl = settingsControl;
            if (SettingsControl is not null)
            {
                // The control's bindings resolve against this view model; a null control is
                // accepted and simply skipped.
                SettingsControl.DataContext = this;
            }

            AvailableModeItems = new ObservableCollection<AfModeSelectionItem>();
            AvailableAutoFunctionTemplates = new ObservableCollection<AutoFunctionTemplateSettings>();
            defaultAutoFunctionTemplateSettings = new AutoFunctionTemplateSettings("Default", Guid.Empty,
                InstrumentMode.TEM, null);

            // Both collections must exist before these calls; subclasses pick the initial template
            // themselves once their own fields are assigned.
            PopulateAvailableTemplates();
            PopulateModes();

            AutoFunction.PropertyChanged += AutoFunction_PropertyChanged;
            AutoFunctionsContainer.PropertyChanged += AutoFunctionsContainer_PropertyChanged;
            this.tileSetTemplatesService.TemplatesChanged += TemplateService_TemplatesChanged;

            OpenSettingsCommand = new MapsCommand(_ => OpenSettings());
            SelectTilesCommand = new MapsCommand(_ => HandleTilesSelection(TilesSelectionRequest.StartTilesSelection));
            ResetParametersCommand = new MapsCommand(_ => ResetParameters());
        }
        
        public event EventHandler<AutoFunctionTemplateChangedEventArgs> SelectedAutoFunctionTemplateChanged;

        public abstract void ApplyParameters();
        
        public abstract void CancelParameters();
        
        public abstract void ResetParameters();

        /// <summary>
        /// Invoked after the template list is rebuilt, because the rebuild creates new wrapper
        /// objects and the previous selection is no longer in the list.
        /// </summary>
        protected abstract void SelectAutoFunctionTemplate();

        private void AutoFunctionsContainer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The mode list holds one item per selected tile list, so it is rebuilt whenever the
            // container reports that list property changed.
            if (e.PropertyName == nameof(IAutoFunctionsCommonLists.AutoFunctionSelectedTileLists))
            {
                PopulateModes();
            }
        }

        #region Data model methods that should be handled by the DataModel

        private void AutoFunction_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // nameof yields only the last member name ("Mode", "SelectedTileListGuid"); either
            // value changes what the SelectedModeItem getter computes, so the binding is told to
            // re-read it.
            if (e.PropertyName == nameof(AutoFunction.Settings.Mode) ||
                e.PropertyName == nameof(AutoFunction.Settings.SelectedTileListGuid))
            {
                OnPropertyChanged(nameof(SelectedModeItem));
            }
        }
        private void TemplateService_TemplatesChanged(object sender, EventArgs e)
        {
            PopulateAvailableTemplates();
            SelectAutoFunctionTemplate();
        }
        #endregion

        #region Methods used to handle Tiles selection

        /// <summary>
        /// Adds a new empty tile list named by CreateUniqueName, points the settings at it in
        /// Custom mode and asks for tile selection to start on it.
        /// </summary>
        private void CreateAndSetNewTileList()
        {
            var listName = CreateUniqueName("Custom List");
            var listGuid = Guid.NewGuid();

            var newList = new SelectedTileList(listGuid, listName);
            AutoFunctionsContainer.AddAutoFunctionSelectedTileList(newList);
            AutoFunction.Settings.Mode = AutoFunctionMode.Custom;
            AutoFunction.Settings.SelectedTileListGuid = listGuid;
            HandleTilesSelection(TilesSelectionRequest.StartTilesSelection);
        }
        #endregion

        #region UI-related properties

        public IAutoFunction AutoFunction { get; }
        public IAutoFunctionsContainer AutoFunctionsContainer { get; }

        public Control SettingsControl { get; }

        public string DisplayName { get; set; }

        public ObservableCollection<AfModeSelectionItem> AvailableModeItems { get; }
        public ObservableCollection<AutoFunctionTemplateSettings> AvailableAutoFunctionTemplates { get; }
        
        public AutoFunctionTemplateSettings SelectedAutoFunctionTemplate
        {
            get => selectedAutoFunctionTemplate;
            set
            {
                // Setting the same entry again raises neither notification nor the
                // template-changed event.
                if (selectedAutoFunctionTemplate == value) return;
                selectedAutoFunctionTemplate = value;
                OnPropertyChanged(nameof(SelectedAutoFunctionTemplate));
                OnSelectedAutoFunctionTemplateChanged();
            }
        }
        
        public AfModeSelectionItem SelectedModeItem
        {
            // Nothing is stored; the first item whose CanServe accepts the current settings wins,
            // so list order (plain modes, then custom lists, then ellipsis) decides ties, and null
            // comes back when none match.
            get => AvailableModeItems.FirstOrDefault(modeItem => modeItem.CanServe(AutoFunction.Settings));
            set
            {
                // A null value leaves the settings untouched.
                if (value is not null)
                {
                    // Three cases: the ellipsis entry creates and selects a new list; a
                    // custom-list entry points the settings at its list and refreshes selection;
                    // any other mode clears the list guid and finishes selection.
                    if (value is AfEllipsisModeSelectionItem)
                    {
                        CreateAndSetNewTileList();
                    }
                    else if (value is AfCustomModeSelectionItem customModeItem)
                    {
                        AutoFunction.Settings.Mode = value.Mode;
                        AutoFunction.Settings.SelectedTileListGuid = customModeItem.SelectedTileList.Guid;
                        HandleTilesSelection(TilesSelectionRequest.RefreshTileSelection);
                    }
                    else
                    {
                        AutoFunction.Settings.Mode = value.Mode;
                        AutoFunction.Settings.SelectedTileListGuid = null;
                        HandleTilesSelection(TilesSelectionRequest.FinishTileSelection);
                    }
                    // Raised even though the setter stores nothing, because the getter now
                    // re-derives the item from the updated settings.
                    OnPropertyChanged(nameof(SelectedModeItem));
                    OnPropertyChanged(nameof(EditTilesVisible));
                }
            }
        }

        public bool EditTilesVisible => AutoFunction.Settings.Mode == AutoFunctionMode.Custom;

        /// <summary>
        /// The cast throws InvalidCastException if the container does not implement
        /// IAutoFunctionsCommonLists.
        /// </summary>
        private IList<ISelectedTileList> SelectedTileLists => ((IAutoFunctionsCommonLists)AutoFunctionsContainer).AutoFunctionSelectedTileLists;

        private ValidationError autoFunctionError;
        public ValidationError AutoFunctionError
        {
            get => autoFunctionError;
            set
            {
                if (value != autoFunctionError)
                {
                    autoFunctionError = value;
                    this.OnPropertyChanged(nameof(AutoFunctionError));
                    this.OnPropertyChanged(nameof(HasAutoFunctionError));
                }
            }
        }

        public bool HasAutoFunctionError => AutoFunctionError is not null;

        public ICommand OpenSettingsCommand { get; }
        public ICommand SelectTilesCommand { get; }
        public ICommand ResetParametersCommand { get; }

        private void PopulateAvailableTemplates()
        {
            AvailableAutoFunctionTemplates.Clear();

            // Only non-factory templates whose Mode string equals the tileset's converted
            // instrument mode are kept; each is wrapped in a new settings object, and Default is
            // prepended so it stays at index 0.
            var commonTemplates = tileSetTemplatesService.Templates
                .Where(x => !x.IsFactory).Where(x => x.Mode == InstrumentModeConverter.InstrumentModeToString(tilesetModel.InstrumentMode))
                .Select(x => new AutoFunctionTemplateSettings(x.DisplayName, x.Guid, InstrumentMode.TEM, null))
                .Prepend(defaultAutoFunctionTemplateSettings)
                .ToList();
            foreach (var commonTemplate in commonTemplates)
            {
                AvailableAutoFunctionTemplates.Add(commonTemplate);
            }
        }
        private void PopulateModes()
        {
            // Old items are disposed before being removed.
            ClearModeItems();
            foreach (var mode in AutoFunction.Definition.AllowedModes)
            {
                // Custom will be handled afterwise
                if (mode == AutoFunctionMode.Custom)
                {
                    continue;
                }
                AvailableModeItems.Add(new AfModeSelectionItem(mode));
            }

            // Example: allowed modes {A, Custom} with tile lists L1 and L2 give the items A, L1,
            // L2 and the ellipsis entry, in that order.
            if (AutoFunction.Definition.AllowedModes.Contains(AutoFunctionMode.Custom))
            {
                var lists = SelectedTileLists;
                foreach (var list in lists)
                {
                    AvailableModeItems.Add(new AfCustomModeSelectionItem(list));
                }

                AvailableModeItems.Add(new AfEllipsisModeSelectionItem());
            }
            // The rebuilt list may match the settings differently, so the derived selection is
            // re-announced.
            OnPropertyChanged(nameof(SelectedModeItem));
        }
        private void HandleTilesSelection(TilesSelectionRequest request)
        {
            // PublishOnCurrentThread runs the handlers synchronously before this method returns.
            eventAggregator.PublishOnCurrentThread(new HandleTilesSelectionEvent(AutoFunction, request));
        }

        private void OpenSettings()
        {
            eventAggregator.PublishOnCurrentThread(new OpenSettingsEvent(this));
        }

        private string CreateUniqueName(string baseName)
        {
            // Example: names "Custom List 1", "Custom List 3" and "Custom List X" leave the
            // suffixes " 1", " 3" and " X"; int.TryParse accepts the leading space, so 1 and 3 are
            // found, " X" is dropped, and the result is "Custom List 2".
            var numNames = SelectedTileLists
                .Where(item => item.Name.StartsWith(baseName))
                .Select(item => item.Name.Substring(baseName.Length));
            var existingInds = ParseNumbers(numNames).ToList().OrderBy(x => x).ToList();

            // Picks the smallest positive number not yet taken, so gaps left by removed lists are
            // reused.
            int newInd = 1;
            while (existingInds.Contains(newInd))
            {
                newInd++;
            }

            // current expectation is custom list name will look like "Custom List #", so add additional space char
            return $"{baseName} {newInd}";

            IEnumerable<int> ParseNumbers(IEnumerable<string> values)
            {
                foreach (var valStr in values)
                {
                    if (int.TryParse(valStr, out int val))
                    {
                        yield return val;
                    }
                }
            }
        }
        private void ClearModeItems()
        {
            // Null entries are skipped when disposing, but Clear still removes them.
            foreach (var mode in AvailableModeItems.Where(mode => mode is not null))
            {
                mode.Dispose();
            }
            AvailableModeItems.Clear();
        }
        #endregion
        private void OnSelectedAutoFunctionTemplateChanged()
        {
            // Selecting the Default entry is reported as a null template; any other entry is
            // passed on as-is.
            SelectedAutoFunctionTemplateChanged?.Invoke(this, 
                ReferenceEquals(selectedAutoFunctionTemplate, defaultAutoFunctionTemplateSettings) ?
                    new AutoFunctionTemplateChangedEventArgs(null) : 
                    new AutoFunctionTemplateChangedEventArgs(selectedAutoFunctionTemplate));
        }

        protected override void OnDispose(bool disposing)
        {
            if (disposing)
            {
                // unsubscribe from AutoFunction events
                AutoFunction.PropertyChanged -= AutoFunction_PropertyChanged;
                AutoFunctionsContainer.PropertyChanged -= AutoFunctionsContainer_PropertyChanged;
                tileSetTemplatesService.TemplatesChanged -= TemplateService_TemplatesChanged;

                ClearModeItems();
            }
            base.OnDispose(disposing);
        }
    }
}
