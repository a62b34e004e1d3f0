// The host's part: creates the stand-ins, creates the plug-in's main menu as the host's container would,
// and opens its dialogs; file prompts and questions are answered from the console (an empty answer skips).
using System;
using System.Linq;
using Maps.Plugins.Interfaces.Services.DialogService;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.TEM.Manager;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;
using Rendario.Applications.Perseus.Plugin.TEM.ViewModels;

var microscope = new Microscope { InstrumentMode = InstrumentMode.Tem };
var dialogs = new DialogService();
var histogram = new TemHistogramSettings();
var alignment = new AlignmentCorrections();
// Two TEM entries and one STEM entry seed the alignment tables, so the dialog has rows to list;
// its EFTEM table gets none here.
alignment.LookupTableTem.Update(new MagnificationKeyTem(MagnificationModeTem.SA, 5000), new AlignmentCorrection(1.2e-6, -0.4e-6, 0.002));
alignment.LookupTableTem.Update(new MagnificationKeyTem(MagnificationModeTem.Mi, 1500), new AlignmentCorrection(3.5e-6, 0.8e-6, -0.004));
alignment.LookupTableStem.Update(new MagnificationKeyStem(40000), new AlignmentCorrection(12e-9, 7e-9, 0.001));
// Both seeded tables are saved before the main menu and its dialogs are created.
alignment.LookupTableTem.Save();
alignment.LookupTableStem.Save();
var tiling = new TilingCorrectionsService();
// Three tiling corrections go into the service, two for TEM on the same camera at different
// magnifications and one for EFTEM; none uses STEM.
tiling.SaveCorrections(new[]
{
    new TilingCorrection(new TilingCorrectionKey(InstrumentMode.Tem, "Ceta", 8000, ProbeModeTem.Microprobe, MagnificationRange.High), 1.012, Angle.FromDegrees(0.35)),
    new TilingCorrection(new TilingCorrectionKey(InstrumentMode.Tem, "Ceta", 2500, ProbeModeTem.Microprobe, MagnificationRange.High), 0.997, Angle.FromDegrees(-0.12)),
    new TilingCorrection(new TilingCorrectionKey(InstrumentMode.Eftem, "BioQuantum", 6000, ProbeModeTem.Nanoprobe, MagnificationRange.High), 1.004, Angle.FromDegrees(0.2)),
}.ToList());

var menu = new PluginMainMenuViewModel(dialogs, microscope, alignment, tiling, histogram);

Console.WriteLine($"Auto histogram equalization: {menu.AutoHistogramEqualization}");
menu.AutoHistogramEqualization = !menu.AutoHistogramEqualization;
// The back end value is printed next to the menu's, so it shows whether the setter passed the
// toggle through to the histogram settings.
Console.WriteLine($"Auto histogram equalization toggled: {menu.AutoHistogramEqualization} (back end: {histogram.AutoHistogramEqualization})");

// The action is queued before the menu command runs, so it is waiting when the dialog is shown and
// receives that dialog.
dialogs.DialogActions.Enqueue(shown =>
{
    var dialog = (AlignmentCorrectionTablesViewModel)shown;
    Console.WriteLine($"== {dialog.Title} (microscope in {microscope.InstrumentMode}; STEM supported: {dialog.IsStemModeSupported})");
    PrintAlignment(dialog);
    Run(dialog.ExportCommand, "Export alignment corrections to file");
    Run(dialog.ImportCommand, "Import alignment corrections from file");
    PrintAlignment(dialog);
    (Ask("Validate the tables? (y/n)") == "y" ? dialog.ValidateChangesCommand : dialog.CancelCommand).Execute(null);
    Console.WriteLine($"Dialog closed: {dialog.IsClosed}");
});
menu.ShowAlignmentCorrectionsCommand.Execute(null);

dialogs.DialogActions.Enqueue(shown =>
{
    var dialog = (TilingCorrectionsViewModel)shown;
    Console.WriteLine($"== {dialog.Title}");
    PrintTiling(dialog);
    Run(dialog.ExportCommand, "Export tiling corrections to file");
    Run(dialog.ImportCommand, "Import tiling corrections from file");
    PrintTiling(dialog);
    (dialog.SaveChangesCommand.CanExecute(null) && Ask("Save the corrections? (y/n)") == "y" ? dialog.SaveChangesCommand : dialog.CancelCommand).Execute(null);
    // The count read from the service shows whether a save reached the back end.
    Console.WriteLine($"Dialog closed: {dialog.IsClosed}; corrections in the back end: {tiling.GetCorrections().Count()}");
});
menu.ShowTilingCorrectionsCommand.Execute(null);

Console.WriteLine("== Messages shown");
// Prints each entry the dialog service recorded while the dialogs ran.
dialogs.Shown.ForEach(Console.WriteLine);

void Run(System.Windows.Input.ICommand command, string question)
{
    string file = Ask(question + " (empty: skip)");
    // An empty or null answer, or a command that cannot run, skips the step, and then no file
    // answer is queued to be left over for a later prompt.
    if (!string.IsNullOrEmpty(file) && command.CanExecute(null))
    {
        // The file name is queued before Execute, so the command's file prompt is answered with
        // it.
        dialogs.FileAnswers.Enqueue(file);
        command.Execute(null);
    }
}

string Ask(string question)
{
    Console.Write(question + ": ");
    // ReadLine gives null at end of input, and the ?. passes that null on to the caller.
    string answer = Console.ReadLine()?.Trim();
    Console.WriteLine();
    return answer;
}

void PrintAlignment(AlignmentCorrectionTablesViewModel dialog)
{
    // Each Select is deferred and only runs at ToList, so a second call after an import lists the
    // tables as they are then.
    foreach (var (name, rows) in new[]
    {
        ("TEM", dialog.LookupTableViewModelTem.AlignmentCorrections.Select(r => $"{r.Key}: shift {r.ShiftX}, {r.ShiftY}, rotation {r.Rotation}")),
        ("EFTEM", dialog.LookupTableViewModelEftem.AlignmentCorrections.Select(r => $"{r.Key}: shift {r.ShiftX}, {r.ShiftY}, rotation {r.Rotation}")),
        ("STEM", dialog.LookupTableViewModelStem.AlignmentCorrections.Select(r => $"{r.Key}: shift {r.ShiftX}, {r.ShiftY}, rotation {r.Rotation}")),
    })
    {
        Console.WriteLine($"{name} table:");
        rows.ToList().ForEach(row => Console.WriteLine("  " + row));
    }
}

void PrintTiling(TilingCorrectionsViewModel dialog)
{
    // string.Join uses each correction's ToString for the text.
    Console.WriteLine("TEM: " + string.Join("; ", dialog.TemCorrections));
    Console.WriteLine("EFTEM: " + string.Join("; ", dialog.EftemCorrections));
    Console.WriteLine("STEM: " + string.Join("; ", dialog.StemCorrections));
}
