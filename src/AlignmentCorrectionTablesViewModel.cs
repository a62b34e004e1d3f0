namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    using System;
    using System.Windows.Input;
    using Rendario.Applications.Perseus.Base.Interfaces;
    using Rendario.Applications.Perseus.Plugin.TEM.Manager;
    using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;
    using Maps.LoggingService;
    using Maps.Plugins.Interfaces;
    using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs;
    using MessageDialog = Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;
    using Maps.Plugins.Interfaces.Services.DialogService;
    using Maps.Plugins.ViewModels;

    /// <summary>
    /// ViewModel for working with lookup tables of alignment corrections.
    /// </summary>
    public class AlignmentCorrectionTablesViewModel : ViewModelBase, IDialogViewModel, IClosing
    {
        private readonly IMicroscope microscope;
        private readonly IDialogService dialogService;
        /// <summary>
        /// Filter pairs of description|pattern: XML files first, then all files.
        /// </summary>
        private readonly string fileFilter = "XML files (*.xml)|*.xml|All files (*.*)|*.*";
        private readonly string defaultFileExt = ".xml";
        private readonly string importTitle = "Import Alignment Corrections";
        private readonly string exportTitle = "Export Alignment Corrections";

        /// <summary>
        /// Initializes a new instance of the <see cref="AlignmentCorrectionTablesViewModel"/> class.
        /// </summary>
        /// <param name="alignmentCorrections">Object responsible for handeling alignment corrections</param>
        /// <param name="microscope">Microscope to expose mode suppport properties.</param>
        /// <param name="dialogService">The dialog service to use.</param>
        /// <param name="title">Window title</param>
        public AlignmentCorrectionTablesViewModel(
            IAlignmentCorrections alignmentCorrections,
            IMicroscope microscope,
            IDialogService dialogService,
            string title)
        {
            // Each child view model wraps the model's lookup table for one mode.
            this.Model = alignmentCorrections;

            this.LookupTableViewModelEftem = new AlignmentCorrectionsLookupTableViewModel<MagnificationKeyEftem>(alignmentCorrections.LookupTableEftem);
            this.LookupTableViewModelStem = new AlignmentCorrectionsLookupTableViewModel<MagnificationKeyStem>(alignmentCorrections.LookupTableStem);
            this.LookupTableViewModelTem = new AlignmentCorrectionsLookupTableViewModel<MagnificationKeyTem>(alignmentCorrections.LookupTableTem);

            // Any property change of a child re-announces IsValid and re-queries the three
            // commands gated by it.
            this.LookupTableViewModelEftem.PropertyChanged += this.LookupTableViewModelEftem_PropertyChanged;
            this.LookupTableViewModelStem.PropertyChanged += this.LookupTableViewModelStem_PropertyChanged;
            this.LookupTableViewModelTem.PropertyChanged += this.LookupTableViewModelTem_PropertyChanged;

            this.microscope = microscope;
            this.dialogService = dialogService;
            this.Title = title;

            // needed to modal show the Alignment correction manager
            this.IsModal = true;
            this.IsSynchronous = true;

            // Commit, export and import are enabled only while all three tables are valid. Cancel
            // and Close are always enabled.
            this.ValidateChangesCommand = new MapsCommand(
                _ => this.ValidateChanges(),
                () => this.IsValid,
                nameof(this.ValidateChangesCommand));

            this.ExportCommand = new MapsCommand(
                _ => this.Export(),
                () => this.IsValid,
                nameof(this.ExportCommand));

            this.ImportCommand = new MapsCommand(
                _ => this.Import(),
                () => this.IsValid,
                nameof(this.ImportCommand));

            this.CancelCommand = new MapsCommand(
                _ => this.CancelChanges(),
                () => true,
                nameof(this.CancelCommand));

            this.CloseCommand = new MapsCommand(
                _ => this.Close(),
                () => true,
                nameof(this.CloseCommand));
        }

        private void LookupTableViewModelEftem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.OnPropertyChanged(nameof(this.IsValid));
            this.UpdateCommandStates();
        }

        private void LookupTableViewModelStem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.OnPropertyChanged(nameof(this.IsValid));
            this.UpdateCommandStates();
        }

        private void LookupTableViewModelTem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.OnPropertyChanged(nameof(this.IsValid));
            this.UpdateCommandStates();
        }

        /// <summary>
        /// Gets the underlying alignment correction.
        /// </summary>
        public IAlignmentCorrections Model { get; }

        /// <summary>
        /// Gets the lookup table for alignment correction in EFTEM mode.
        /// </summary>
        public AlignmentCorrectionsLookupTableViewModel<MagnificationKeyEftem> LookupTableViewModelEftem { get; }

        /// <summary>
        /// Gets the lookup table for alignment correction in STEM mode.
        /// </summary>
        public AlignmentCorrectionsLookupTableViewModel<MagnificationKeyStem> LookupTableViewModelStem { get; }

        /// <summary>
        /// Gets the lookup table for alignment correction in TEM mode.
        /// </summary>
        public AlignmentCorrectionsLookupTableViewModel<MagnificationKeyTem> LookupTableViewModelTem { get; }

        /// <inheritdoc/>
        public bool AllowClosing { get; set; } = true;

        /// <summary>
        /// Checks if the specified mode is supported by the microscope.
        /// </summary>
        /// <param name="mode">The mode to check with.</param>
        /// <returns>True if the mode is supported; otherwise, false.</returns>
        public bool IsModeSupported(InstrumentMode mode)
        {
            // Queried on every call. The Is*ModeSupported and Is*Mode properties below raise no
            // change notification, so a change of microscope mode is not announced.
            return this.microscope.IsModeSupported(mode);
        }

        /// <summary>
        /// Gets a value indicating whether TEM mode is supported by the microscope.
        /// </summary>
        public bool IsTemModeSupported
        {
            get
            {
                return this.IsModeSupported(InstrumentMode.Tem);
            }
        }

        /// <summary>
        /// Gets a value indicating whether EFTEM mode is supported by the microscope.
        /// </summary>
        public bool IsEftemModeSupported
        {
            get
            {
                return this.IsModeSupported(InstrumentMode.Eftem);
            }
        }

        /// <summary>
        /// Gets a value indicating whether STEM mode is supported by the microscope.
        /// </summary>
        public bool IsStemModeSupported
        {
            get
            {
                return this.IsModeSupported(InstrumentMode.Stem);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the microscope is operated in TEM mode.
        /// </summary>
        public bool IsTemMode
        {
            get
            {
                return this.microscope.InstrumentMode == InstrumentMode.Tem;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the microscope is operated in EFTEM mode.
        /// </summary>
        public bool IsEftemMode
        {
            get
            {
                return this.microscope.InstrumentMode == InstrumentMode.Eftem;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the microscope is operated in STEM mode.
        /// </summary>
        public bool IsStemMode
        {
            get
            {
                return this.microscope.InstrumentMode == InstrumentMode.Stem;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the lookup tables are valid (e.g. all correction entries have all fields contining a value).
        /// </summary>
        public bool IsValid
        {
            get
            {
                // All three tables must be valid; a single invalid table disables the gated
                // commands.
                return this.LookupTableViewModelEftem.IsValid && this.LookupTableViewModelStem.IsValid && this.LookupTableViewModelTem.IsValid;
            }
        }

        /// <summary>
        /// Presents the user with an file selection dialog and imports the chosen xml file as lookup table.
        /// </summary>
        public void Import()
        {
            // Only a positive result imports; cancelling the file dialog leaves the tables
            // untouched.
            var fileResult = this.dialogService.PromptForOpenFile(this.importTitle, null, null, this.fileFilter, this.defaultFileExt);
            if (fileResult.Result == MessageDialog.Result.Positive)
            {
                try
                {
                    // The file is imported into the object from CreateEmptyCopy, not into Model.
                    // The working tables are replaced only after that import returns.
                    var data = this.Model.CreateEmptyCopy();
                    data.Import(fileResult.SelectedFilename);
                    this.LookupTableViewModelEftem.UpdateWorkingModel(data.LookupTableEftem);
                    this.LookupTableViewModelStem.UpdateWorkingModel(data.LookupTableStem);
                    this.LookupTableViewModelTem.UpdateWorkingModel(data.LookupTableTem);
                }
                catch (Exception ex)
                {
                    // Errors are logged and shown to the user, not rethrown, and the dialog stays
                    // open.
                    var errorMessage = Properties.Resources.AlignmentCorrectionTablesViewModel_Import_ErrorOccuredWhileImportingAlignmentCorrectionsFile;
                    Log.Error(this, errorMessage, ex);
                    this.dialogService.ShowMessage("Import Failed", errorMessage);
                }
            }
        }

        /// <summary>
        /// Presents the user with an file selection dialog and exports the lookup table as xml.
        /// </summary>
        public void Export()
        {
            // The suggested name is the prefix plus the current date in yyyy-MM-dd format; the
            // extension comes from defaultFileExt.
            string filename = "AlignmentCorrections_" + DateTime.Now.ToString("yyyy-MM-dd");
            var fileResult = this.dialogService.PromptForSaveFile(this.exportTitle, null, filename, this.fileFilter, this.defaultFileExt);
            if (fileResult.Result == MessageDialog.Result.Positive)
            {
                try
                {
                    // Writes from Model, not from the working tables of the child view models.
                    this.Model.Export(fileResult.SelectedFilename);
                }
                catch (Exception ex)
                {
                    var errorMessage = Properties.Resources.AlignmentCorrectionTablesViewModel_ErrorOccuredWhileExportingAlignmentCorrectionsFile;
                    Log.Error(this, errorMessage, ex);
                    // Unlike Import, a failure here is shown as an unexpected error with the
                    // exception attached.
                    this.dialogService.ShowUnexpectedError(errorMessage, ex);
                }
            }
        }

        /// <summary>
        /// Gets the command to validate changes made to the alignment correction lookup table.
        /// </summary>
        public IMapsCommand ValidateChangesCommand { get; }

        /// <summary>
        /// Gets the command to cancel changes made to the alignment correction lookup table.
        /// </summary>
        public IMapsCommand CancelCommand { get; }

        /// <summary>
        /// Gets the command to import previously exported alignment corrections.
        /// </summary>
        public IMapsCommand ImportCommand { get; }

        /// <summary>
        /// Gets the command to export alignment corrections to xml.
        /// </summary>
        public IMapsCommand ExportCommand { get; }

        private void UpdateCommandStates()
        {
            this.ValidateChangesCommand.RaiseCanExecuteChanged();
            this.ImportCommand.RaiseCanExecuteChanged();
            this.ExportCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Commits each table, then closes. CancelChanges only closes and calls nothing on the
        /// tables.
        /// </summary>
        internal void ValidateChanges()
        {
            this.LookupTableViewModelEftem.ValidateChanges();
            this.LookupTableViewModelStem.ValidateChanges();
            this.LookupTableViewModelTem.ValidateChanges();

            this.Close();           // close the dialog
        }

        internal void CancelChanges()
        {
            this.Close();           // close the dialog
        }

        /// <inheritdoc/>
        public string Title { get; set; }

        /// <inheritdoc/>
        public IViewModel Content { get; set; }

        /// <inheritdoc/>
        public bool IsModal { get; set; }

        /// <inheritdoc/>
        public bool IsSynchronous { get; set; }

        /// <inheritdoc/>
        public MessageDialog.Result Result { get; set; }

        /// <inheritdoc/>
        public MessageDialog.Result ShowDialog()
        {
            // Returns Result as it stands once ShowCustomDialog returns.
            this.dialogService.ShowCustomDialog(this);
            return this.Result;
        }

        /// <inheritdoc/>
        public event EventHandler HideRequested;

        /// <inheritdoc/>
        public virtual void Hide()
        {
            this.HideRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <inheritdoc/>
        public void Close()
        {
            // IsClosing is set before Closing is raised, so handlers already see it. SetClosed
            // completes the sequence.
            this.IsClosing = true;
            this.Closing?.Invoke(this, EventArgs.Empty);
        }

        /// <inheritdoc/>
        public event EventHandler Closing;

        /// <inheritdoc/>
        public bool IsClosing { get; private set; }

        /// <inheritdoc/>
        public event EventHandler Closed;

        /// <inheritdoc/>
        public bool IsClosed { get; set; }

        /// <inheritdoc/>
        public ICommand CloseCommand { get; }

        /// <inheritdoc/>
        public void SetClosed()
        {
            // Both flags change before Closed is raised, so handlers see IsClosed true and
            // IsClosing false.
            this.IsClosed = true;
            this.IsClosing = false;
            this.Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}
