/*
 * Presents the stored tiling corrections in a modal dialog, split into TEM, EFTEM and STEM lists,
 * and lets the user import, export, save or discard them. ShowDialog loads the corrections from
 * the service, sorted by magnification, and RestoreCorrections distributes them into the three
 * observable lists. Any change to those lists marks the dialog as changed and re-queries the
 * Export and Save commands. Saving and exporting both flatten the three lists back into one list
 * through PackCorrections. Closing only raises the Closing event, and the host later calls
 * SetClosed to finish.
 */
namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels;

using Rendario.Applications.Perseus.Base.Interfaces;
using Rendario.Applications.Perseus.Plugin.TEM.Manager;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs;
using MessageDialog = Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

public class TilingCorrectionsViewModel : ViewModelBase, IDialogViewModel, IClosing
{
    private const string fileFilter = "XML files (*.xml)|*.xml|All files (*.*)|*.*";
    private const string defaultFileExt = ".xml";
    private const string importTitle = "Import Tiling Corrections";
    private const string exportTitle = "Export Tiling Corrections";

    private readonly ITilingCorrectionsService tilingCorrectionsService;
    private readonly IMicroscope microscope;
    private readonly IDialogService dialogService;

    public TilingCorrectionsViewModel(
        ITilingCorrectionsService tilingCorrectionsService,
        IMicroscope microscope,
        IDialogService dialogService,
        string title)
    {
        this.tilingCorrectionsService = tilingCorrectionsService;
        this.microscope = microscope;
        this.dialogService = dialogService;
        TemCorrections = new ObservableCollection<TilingCorrection>();
        EftemCorrections = new ObservableCollection<TilingCorrection>();
        StemCorrections = new ObservableCollection<TilingCorrection>();
        // Import, Cancel and Close are always enabled. Export needs at least one correction, and
        // Save needs IsChanged.
        ImportCommand = new MapsCommand(
            _ => ImportCorrections(),
            () => true);
        ExportCommand = new MapsCommand(
            _ => ExportCorrections(),
            () => CanExport);
        SaveChangesCommand = new MapsCommand(
            _ => SaveChanges(),
            () => IsChanged);
        CancelCommand = new MapsCommand(
            _ => CancelChanges(),
            () => true);
        CloseCommand = new MapsCommand(
            _ => Close(),
            () => true);
        // The commands are created before the CollectionChanged subscriptions below, but
        // OnCorrectionsChanged still uses null-conditional calls on them.
        Title = title;

        IsModal = true;
        IsSynchronous = true;
        TemCorrections.CollectionChanged += OnCorrectionsChanged;
        EftemCorrections.CollectionChanged += OnCorrectionsChanged;
        StemCorrections.CollectionChanged += OnCorrectionsChanged;
    }

    public event EventHandler? HideRequested;

    public event EventHandler? Closed;

    public event EventHandler? Closing;

    public bool IsModeSupported(InstrumentMode mode) => microscope.IsModeSupported(mode);

    public bool IsTemModeSupported => IsModeSupported(InstrumentMode.TEM);

    public bool IsEftemModeSupported => IsModeSupported(InstrumentMode.EFTEM);

    /// <summary>
    /// This is hard-wired to false, whatever the microscope reports, unlike the TEM and EFTEM
    /// checks above.
    /// </summary>
    public bool IsStemModeSupported => false;

    public bool IsTemMode => microscope.InstrumentMode == InstrumentMode.TEM;

    public bool IsEftemMode => microscope.InstrumentMode == InstrumentMode.EFTEM;

    public bool IsStemMode => false;

    public bool CanExport => TemCorrections.Count > 0 || EftemCorrections.Count > 0 || StemCorrections.Count > 0;

    public ObservableCollection<TilingCorrection> TemCorrections { get; set; }

    public ObservableCollection<TilingCorrection> EftemCorrections { get; set; }

    public ObservableCollection<TilingCorrection> StemCorrections { get; set; }

    public bool IsChanged { get; set; }

    public MessageDialog.Result Result { get; set; }

    public string Title { get; set; }

    public IViewModel? Content { get; set; }

    public bool IsSynchronous { get; set; }

    public bool IsModal { get; set; }

    public bool IsClosing { get; set; }

    public bool IsClosed { get; set; }

    public bool AllowClosing { get; set; } = true;

    public IMapsCommand ImportCommand { get; set; }

    public IMapsCommand ExportCommand { get; set; }

    public IMapsCommand SaveChangesCommand { get; }

    public IMapsCommand CancelCommand { get; }

    public ICommand CloseCommand { get; }

    /// <summary>
    /// Corrections are reloaded from the service on every call, so edits left behind by an earlier
    /// cancel are replaced.
    /// </summary>
    public MessageDialog.Result ShowDialog()
    {
        LoadCorrections();
        // Loading fills the collections and raises CollectionChanged, which sets IsChanged. This
        // reset makes a freshly opened dialog start out unchanged.
        IsChanged = false;
        dialogService.ShowCustomDialog(this);
        // Returns whatever Result holds once ShowCustomDialog returns.
        return Result;
    }

    public void Hide()
    {
        HideRequested?.Invoke(this, EventArgs.Empty);
    }

    public void Close()
    {
        // Only the Closing event is raised here. IsClosed stays false until the host calls
        // SetClosed.
        IsClosing = true;
        Closing?.Invoke(this, EventArgs.Empty);
    }

    public void SetClosed()
    {
        IsClosed = true;
        IsClosing = false;
        Closed?.Invoke(this, EventArgs.Empty);
    }

    private void ClearCorrections()
    {
        TemCorrections.Clear();
        EftemCorrections.Clear();
        StemCorrections.Clear();
    }

    private void LoadCorrections()
    {
        RestoreCorrections(
            tilingCorrectionsService.GetCorrections().OrderBy(x => x.CorrectionKey.MagnificationValue).ToList());
    }

    private void ImportCorrections()
    {
        FilePromptResults importResult =
            dialogService.PromptForOpenFile(importTitle, selectedFile: string.Empty, filter: fileFilter, defaultFileExt: defaultFileExt);
        // A cancelled file prompt leaves the current lists untouched.
        if (importResult.Result != MessageDialog.Result.Ok)
        {
            return;
        }

        (FileAccessResult result, List<TilingCorrection> corrections) = tilingCorrectionsService.ReadCorrectionsFromFile(importResult.SelectedFilename);
        // On a read failure, the service's own error message is shown and the existing lists are
        // kept.
        if (result.Failure)
        {
            dialogService.ShowMessage("Import error", result.ErrorMessage, MessageDialog.ButtonPreset.Ok, MessageDialog.DialogIcon.Error);
            return;
        }

        // A successful import replaces all three lists and marks the dialog as changed. Nothing is
        // persisted until Save.
        RestoreCorrections(corrections.OrderBy(x => x.CorrectionKey.MagnificationValue).ToList());
        dialogService.ShowMessage("Import", "Tile corrections were successfully imported.", MessageDialog.ButtonPreset.Ok, MessageDialog.DialogIcon.Info);
    }

    private void ExportCorrections()
    {
        // The suggested name is the prefix followed by the current local date in year-month-day
        // form. The extension comes from defaultFileExt.
        string fileName = "TilingCorrections_" + DateTime.Now.ToString("yyyy-MM-dd");

        FilePromptResults exportResult =
            dialogService.PromptForSaveFile(exportTitle, selectedFile: fileName, filter: fileFilter, defaultFileExt: defaultFileExt);
        if (exportResult.Result != MessageDialog.Result.Ok)
        {
            return;
        }

        var corrections = PackCorrections();
        if (tilingCorrectionsService.WriteCorrectionsToFile(exportResult.SelectedFilename, corrections).Failure)
        {
            // Unlike the import path, no detail from the write result is shown.
            dialogService.ShowMessage("Export error", "Export of tile corrections failed.", MessageDialog.ButtonPreset.Ok, MessageDialog.DialogIcon.Error);
            return;
        }

        dialogService.ShowMessage("Export", "Tile corrections were successfully exported.", MessageDialog.ButtonPreset.Ok, MessageDialog.DialogIcon.Info);
    }

    private void SaveChanges()
    {
        var corrections = PackCorrections();
        tilingCorrectionsService.SaveCorrections(corrections);

        // IsChanged is cleared after the service call, so the Save command turns off once the
        // collections are persisted.
        IsChanged = false;
        Close();
    }

    private void CancelChanges()
    {
        // The collections keep the discarded edits until the next ShowDialog reloads them.
        IsChanged = false;
        Close();
    }

    private void OnCorrectionsChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Any add, remove or clear in any of the three lists counts as a change, including the
        // ones raised while loading or importing.
        IsChanged = true;
        ExportCommand?.RaiseCanExecuteChanged();
        SaveChangesCommand?.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// The result is grouped by mode, TEM first, then EFTEM, then STEM. Within each group the list
    /// order is kept, so the combined list is not sorted by magnification overall.
    /// </summary>
    private List<TilingCorrection> PackCorrections()
    {
        List<TilingCorrection> result = new();
        result.AddRange(TemCorrections);
        result.AddRange(EftemCorrections);
        result.AddRange(StemCorrections);

        return result;
    }

    /// <summary>
    /// Where keeps the input order, so callers sort by magnification first. For example, a sorted
    /// input of TEM 1000, EFTEM 2000 and TEM 5000 gives TEM [1000, 5000] and EFTEM [2000].
    /// Corrections in any other instrument mode are dropped.
    /// </summary>
    private void RestoreCorrections(List<TilingCorrection> corrections)
    {
        ClearCorrections();
        foreach (TilingCorrection correction in corrections.Where(x => x.CorrectionKey.InstrumentMode == InstrumentMode.TEM).ToList())
        {
            TemCorrections.Add(correction);
        }

        foreach (TilingCorrection correction in corrections.Where(x => x.CorrectionKey.InstrumentMode == InstrumentMode.EFTEM).ToList())
        {
            EftemCorrections.Add(correction);
        }

        foreach (TilingCorrection correction in corrections.Where(x => x.CorrectionKey.InstrumentMode == InstrumentMode.STEM).ToList())
        {
            StemCorrections.Add(correction);
        }
    }
}
