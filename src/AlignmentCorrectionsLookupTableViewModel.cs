namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using Rendario.Applications.Perseus.Plugin.TEM.Manager;
    using Maps.Plugins.Interfaces;
    using Maps.Plugins.ViewModels;

    /// <summary>
    /// ViewModel for working with lookup tables of alignment corrections.
    /// </summary>
    /// <typeparam name="TKey">Type of the lookup table key for the alignment corrections.</typeparam>
    public class AlignmentCorrectionsLookupTableViewModel<TKey> : ViewModelBase
        where TKey : IAlignmentCorrectionKey
    {
        /// <summary>
        /// Rebuilt as a new collection whenever the working model changes. Entries are never added
        /// or removed in place.
        /// </summary>
        private ObservableCollection<AlignmentCorrectionEntryViewModel<TKey>> alignmentCorrections;
        private AlignmentCorrectionEntryViewModel<TKey> selectedAlignmentCorrection;
        private bool isValid = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="AlignmentCorrectionsLookupTableViewModel{TKey}"/> class.
        /// </summary>
        /// <param name="model">The model to provide data for this view-model.</param>
        public AlignmentCorrectionsLookupTableViewModel(IAlignmentCorrectionsLookupTable<TKey> model)
        {
            this.UnderlyingModel = model;

            using (Maps.Common.Utils.CultureBlock.UseInvariantCulture())        // Data is saved in invariant culture, therefore we need this culture when we set the values
            {
                // Make a modifiable copy of the model data
                this.WorkingModel = model.Clone();
                this.UpdateAlignmentCorrectionObservable();
            }

            // All three commands are disabled while any entry is invalid.
            this.ValidateChangesCommand = new MapsCommand(
                _ => this.ValidateChanges(),
                () => this.IsValid,
                nameof(this.ValidateChangesCommand));

            this.DeleteCorrectionCommand = new MapsCommand(
                _ => this.DeleteAlignmentCorrection(this.SelectedAlignmentCorrection),
                () => this.IsValid,
                nameof(this.DeleteCorrectionCommand));

            this.DeleteAllCommand = new MapsCommand(
                _ => this.DeleteAll(),
                () => this.IsValid,
                nameof(this.DeleteAllCommand));
        }

        internal IAlignmentCorrectionsLookupTable<TKey> UnderlyingModel { get; private set; }

        internal IAlignmentCorrectionsLookupTable<TKey> WorkingModel { get; private set; }

        /// <summary>
        /// Replaces the working copy and rebuilds every entry view-model from it.
        /// </summary>
        internal void UpdateWorkingModel(IAlignmentCorrectionsLookupTable<TKey> newWorkingModel)
        {
            this.WorkingModel = newWorkingModel;
            this.UpdateAlignmentCorrectionObservable();
        }

        /// <summary>
        /// Each rebuild creates new entry view-models and subscribes to them, so edits to any entry
        /// flow back into WorkingModel.
        /// </summary>
        private void UpdateAlignmentCorrectionObservable()
        {
            var alignmentCorrectionsList = new List<AlignmentCorrectionEntryViewModel<TKey>>();
            foreach (var key in this.WorkingModel.GetAll())
            {
                // create a separate view-model for each single alignment correction
                var singleAlignmentCorrectionViewModel = new AlignmentCorrectionEntryViewModel<TKey>(key.Key, key.Value);
                singleAlignmentCorrectionViewModel.PropertyChanged += this.CorrectionViewModel_PropertyChanged;
                alignmentCorrectionsList.Add(singleAlignmentCorrectionViewModel);
            }

            this.AlignmentCorrections = new ObservableCollection<AlignmentCorrectionEntryViewModel<TKey>>(alignmentCorrectionsList);
        }

        private void CorrectionViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Recomputed over every entry on any property change, because one entry becoming valid
            // does not make the table valid.
            this.IsValid = !this.AlignmentCorrections.Any(x => !x.IsValid);

            // we need to update the table if the correction is valid, otherwise the exception would result in nulls in the WorkingModel entry
            var vm = (AlignmentCorrectionEntryViewModel<TKey>)sender;
            if (vm.IsValid)
            {
                this.WorkingModel.Update(vm.Key, vm.GetAlignmentCorrection());
            }

            this.UpdateCommandStates();                   // This is needed since when one of the fields of a correction becomes invalid, we need to update the commands' states
        }

        /// <summary>
        /// Gets a collection of view-models with the alignment corrections stored in the lookup table.
        /// </summary>
        public ObservableCollection<AlignmentCorrectionEntryViewModel<TKey>> AlignmentCorrections
        {
            get
            {
                return this.alignmentCorrections;
            }

            set
            {
                // Reference comparison. Every rebuild yields a new instance, so the view is always
                // notified.
                if (this.alignmentCorrections != value)
                {
                    this.alignmentCorrections = value;
                    this.OnPropertyChanged(nameof(this.AlignmentCorrections));
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected alignment correction.
        /// </summary>
        public AlignmentCorrectionEntryViewModel<TKey> SelectedAlignmentCorrection
        {
            get
            {
                return this.selectedAlignmentCorrection;
            }

            set
            {
                if (this.selectedAlignmentCorrection != value)
                {
                    this.selectedAlignmentCorrection = value;
                    this.OnPropertyChanged(nameof(this.SelectedAlignmentCorrection));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the lookup table is valid (e.g. all correction entries have all fields contining a value).
        /// </summary>
        public bool IsValid
        {
            get
            {
                return this.isValid;
            }

            private set
            {
                // Raised only on an actual change, to avoid redundant notifications while entries
                // are edited.
                if (this.isValid != value)
                {
                    this.isValid = value;
                    this.OnPropertyChanged(nameof(this.IsValid));
                }
            }
        }

        /// <summary>
        /// Gets the command to validate changes made to the alignment correction lookup table.
        /// </summary>
        public IMapsCommand ValidateChangesCommand { get; }

        /// <summary>
        /// Gets the command to delete an alignment correction.
        /// </summary>
        public IMapsCommand DeleteCorrectionCommand { get; }

        /// <summary>
        /// Gets the command to delete all alignment corrections.
        /// </summary>
        public IMapsCommand DeleteAllCommand { get; }

        private void UpdateCommandStates()
        {
            this.DeleteAllCommand.RaiseCanExecuteChanged();
            this.DeleteCorrectionCommand.RaiseCanExecuteChanged();
            this.ValidateChangesCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// A null argument does nothing, for example when no row is selected.
        /// </summary>
        internal void DeleteAlignmentCorrection(AlignmentCorrectionEntryViewModel<TKey> alignmentCorrectionToDelete)
        {
            if (alignmentCorrectionToDelete != null)
            {
                this.WorkingModel.Remove(alignmentCorrectionToDelete.Key);
                this.UpdateAlignmentCorrectionObservable();
            }
        }

        internal void DeleteAll()
        {
            // Removes from WorkingModel while enumerating the view collection, not the model, then
            // rebuilds once at the end.
            foreach (var key in this.AlignmentCorrections)
            {
                this.WorkingModel.Remove(key.Key);
            }

            this.UpdateAlignmentCorrectionObservable();
        }

        internal void ValidateChanges()
        {
            // Save runs first so that Load refreshes the underlying model after the working copy
            // has been written. Until then, UnderlyingModel keeps the values it had before
            // editing.
            this.WorkingModel.Save();
            this.UnderlyingModel.Load();
        }
    }
}
