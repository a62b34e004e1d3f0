/*
 * Tests the plug-in's main menu view model: its histogram toggle and the alignment-correction and
 * tiling-correction dialogs it opens. Each test gets a fresh temp folder, which Dispose deletes.
 * Each test also starts with saved alignment tables (two TEM entries, one STEM entry) and three
 * tiling corrections, and builds the menu over them. A dialog is driven by queuing a callback on
 * dialogs.DialogActions before running the show command; the callback receives the dialog view
 * model and plays the user. File prompts take their answers from dialogs.FileAnswers in queue
 * order, and the messages shown are read back from dialogs.Shown.
 */
using System;
using System.IO;
using System.Linq;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.ViewModels;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.TEM.Manager;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;
using Rendario.Applications.Perseus.Plugin.TEM.ViewModels;
using Xunit;

namespace Tests
{
    public class MainMenuTests : IDisposable
    {
        /// <summary>
        /// A Guid name keeps folders apart; xUnit creates a new class instance per test, so every
        /// test gets its own folder.
        /// </summary>
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        private readonly Microscope microscope = new Microscope { InstrumentMode = InstrumentMode.Tem };
        private readonly DialogService dialogs = new DialogService();
        private readonly TemHistogramSettings histogram = new TemHistogramSettings();
        private readonly AlignmentCorrections alignment = new AlignmentCorrections();
        private readonly TilingCorrectionsService tiling = new TilingCorrectionsService();
        private readonly PluginMainMenuViewModel menu;

        public MainMenuTests()
        {
            // Only the 5000 entry has ShiftY 2e-6, which the dialog tests use to identify it as
            // index 0.
            alignment.LookupTableTem.Update(new MagnificationKeyTem(MagnificationModeTem.SA, 5000), new AlignmentCorrection(1e-6, 2e-6, 0.01));
            alignment.LookupTableTem.Update(new MagnificationKeyTem(MagnificationModeTem.SA, 8000), new AlignmentCorrection(3e-6, 4e-6, 0.02));
            alignment.LookupTableStem.Update(new MagnificationKeyStem(20000), new AlignmentCorrection(5e-9, 6e-9, 0.03));
            // Saving makes these three entries the stored baseline that tests compare against
            // after Validate or Cancel.
            alignment.LookupTableTem.Save();
            alignment.LookupTableStem.Save();
            // The TEM entries are given as 8000 before 3000; the tiling dialog test expects them
            // listed as 3000, 8000.
            tiling.SaveCorrections(new[]
            {
                Correction(InstrumentMode.Tem, 8000),
                Correction(InstrumentMode.Eftem, 2000),
                Correction(InstrumentMode.Tem, 3000),
            }.ToList());
            menu = new PluginMainMenuViewModel(dialogs, microscope, alignment, tiling, histogram);
        }

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// All corrections share camera, probe mode, range, scale 1.01 and a 0.5° angle; only mode
        /// and magnification vary.
        /// </summary>
        private static TilingCorrection Correction(InstrumentMode mode, int magnification) =>
            new TilingCorrection(new TilingCorrectionKey(mode, "Ceta", magnification, ProbeModeTem.Microprobe, MagnificationRange.High), 1.01, Angle.FromDegrees(0.5));

        /// <summary>
        /// The callback is queued before Execute because the dialog appears inside Execute;
        /// capturing it in shown lets callers check IsClosed afterwards. If no dialog was shown,
        /// the result stays null.
        /// </summary>
        private AlignmentCorrectionTablesViewModel OpenAlignmentDialog(Action<AlignmentCorrectionTablesViewModel> user)
        {
            AlignmentCorrectionTablesViewModel shown = null;
            dialogs.DialogActions.Enqueue(dialog => user(shown = (AlignmentCorrectionTablesViewModel)dialog));
            menu.ShowAlignmentCorrectionsCommand.Execute(null);
            return shown;
        }

        private TilingCorrectionsViewModel OpenTilingDialog(Action<TilingCorrectionsViewModel> user)
        {
            TilingCorrectionsViewModel shown = null;
            dialogs.DialogActions.Enqueue(dialog => user(shown = (TilingCorrectionsViewModel)dialog));
            menu.ShowTilingCorrectionsCommand.Execute(null);
            return shown;
        }

        [Fact]
        public void AutoHistogramEqualizationFollowsTheBackEnd()
        {
            // The menu writes through to the histogram settings; the handler is attached
            // afterwards, so only the back-end change below is recorded.
            menu.AutoHistogramEqualization = true;
            Assert.True(histogram.AutoHistogramEqualization);

            var changed = new System.Collections.Generic.List<string>();
            menu.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
            histogram.AutoHistogramEqualization = false;
            Assert.False(menu.AutoHistogramEqualization);
            // A change made on the back end raises exactly one PropertyChanged, for
            // AutoHistogramEqualization.
            Assert.Equal(new[] { nameof(PluginMainMenuViewModel.AutoHistogramEqualization) }, changed);
        }

        [Fact]
        public void AlignmentDialogDeletesOnWorkingCopyAndValidateSavesAndCloses()
        {
            var dialog = OpenAlignmentDialog(d =>
            {
                Assert.Equal(2, d.LookupTableViewModelTem.AlignmentCorrections.Count);
                Assert.Single(d.LookupTableViewModelStem.AlignmentCorrections);
                Assert.Empty(d.LookupTableViewModelEftem.AlignmentCorrections);
                Assert.Equal(2e-6, d.LookupTableViewModelTem.AlignmentCorrections[0].ShiftY.GetValue(Rendario.Types.LinearUnit.Meters), 12);

                // Index 0 is the 5000 entry, so after Validate only the 8000 entry remains.
                d.LookupTableViewModelTem.SelectedAlignmentCorrection = d.LookupTableViewModelTem.AlignmentCorrections[0];
                d.LookupTableViewModelTem.DeleteCorrectionCommand.Execute(null);
                d.LookupTableViewModelStem.DeleteAllCommand.Execute(null);
                // The saved table still has both entries, so deletions touch only the dialog's
                // working copy until Validate.
                Assert.Equal(2, alignment.LookupTableTem.GetAll().Count());

                d.ValidateChangesCommand.Execute(null);
            });

            Assert.True(dialog.IsClosed);
            Assert.Equal(8000, alignment.LookupTableTem.GetAll().Single().Key.MagnificationValue);
            Assert.Empty(alignment.LookupTableStem.GetAll());
        }

        [Fact]
        public void EmptyEntryInvalidatesTheDialogUntilFilled()
        {
            OpenAlignmentDialog(d =>
            {
                // Index 1 is the 8000 entry with ShiftX 3e-6, which is checked after the save.
                var entry = d.LookupTableViewModelTem.AlignmentCorrections[1];
                entry.Rotation = null;

                Assert.False(entry.IsValid);
                Assert.False(d.IsValid);
                Assert.False(d.ValidateChangesCommand.CanExecute(null));
                // While any row is invalid, Validate, Import and Export are all disabled.
                Assert.False(d.ImportCommand.CanExecute(null));
                Assert.False(d.ExportCommand.CanExecute(null));

                // One degree is stored in radians as π/180 ≈ 0.01745.
                entry.Rotation = new Rendario.Types.Angle(1, Rendario.Types.AngleUnit.Degrees);
                Assert.True(d.ValidateChangesCommand.CanExecute(null));
                d.ValidateChangesCommand.Execute(null);
            });

            // Last() is the 8000 entry; only its rotation changed, so ShiftX is still 3e-6.
            var saved = alignment.LookupTableTem.GetAll().Last().Value;
            Assert.Equal(Math.PI / 180, saved.Rotation, 9);
            Assert.Equal(3e-6, saved.ShiftX, 12);
        }

        [Fact]
        public void AlignmentDialogExportsSavedCorrectionsAndImportsThemIntoTheWorkingCopy()
        {
            string file = Path.Combine(folder, "corrections.xml");
            // Two answers are queued: the first for the export prompt and the second for the
            // import prompt. Both use the same path, so the import reads what the export wrote.
            dialogs.FileAnswers.Enqueue(file);
            dialogs.FileAnswers.Enqueue(file);
            OpenAlignmentDialog(d =>
            {
                d.ExportCommand.Execute(null);
                d.LookupTableViewModelTem.DeleteAllCommand.Execute(null);
                Assert.Empty(d.LookupTableViewModelTem.AlignmentCorrections);

                d.ImportCommand.Execute(null);
                // The import brings the two exported TEM rows back into the working copy.
                Assert.Equal(2, d.LookupTableViewModelTem.AlignmentCorrections.Count);
                d.LookupTableViewModelTem.DeleteAllCommand.Execute(null);
                d.ValidateChangesCommand.Execute(null);
            });

            Assert.Contains("Correction", File.ReadAllText(file));
            Assert.Empty(alignment.LookupTableTem.GetAll());
            // Only the TEM table was emptied before Validate, so the STEM entry survives.
            Assert.Single(alignment.LookupTableStem.GetAll());
        }

        [Fact]
        public void FailedImportShowsItsErrorAndCancelKeepsTheSavedTables()
        {
            string file = Path.Combine(folder, "broken.xml");
            // This Correction element carries only a Mode attribute, and reading it makes the
            // import fail.
            File.WriteAllText(file, "<AlignmentCorrections><Tem><Correction Mode=\"SA\" /></Tem></AlignmentCorrections>");
            dialogs.FileAnswers.Enqueue(file);
            var dialog = OpenAlignmentDialog(d =>
            {
                d.LookupTableViewModelTem.DeleteAllCommand.Execute(null);
                d.ImportCommand.Execute(null);
                d.CancelCommand.Execute(null);
            });

            // The failure is reported through the dialog service rather than thrown to the caller.
            Assert.Contains(dialogs.Shown, line => line.StartsWith("Import Failed: An error occurred while importing"));
            Assert.True(dialog.IsClosed);
            // Cancel discards the earlier DeleteAll, so both saved TEM entries remain.
            Assert.Equal(2, alignment.LookupTableTem.GetAll().Count());
        }

        [Fact]
        public void AlignmentDialogFollowsTheMicroscopesModes()
        {
            // Both changes are made before the dialog opens, so its flags reflect them.
            microscope.SupportedModes.Remove(InstrumentMode.Eftem);
            microscope.InstrumentMode = InstrumentMode.Stem;
            OpenAlignmentDialog(d =>
            {
                Assert.True(d.IsTemModeSupported);
                Assert.False(d.IsEftemModeSupported);
                Assert.True(d.IsStemMode);
                Assert.False(d.IsTemMode);
            });
        }

        [Fact]
        public void OlderCorrectionRowRejectsBadTextAndGivesMetersAndRadians()
        {
            // A rotation of π/2 displays as "90.00", in degrees with two decimals.
            var row = new AlignmentCorrectionViewModel(new MagnificationKeyTem(MagnificationModeTem.Mi, 300), new AlignmentCorrection(1.5e-6, -2e-6, Math.PI / 2));

            Assert.Equal("90.00", row.Rotation);
            Assert.True(row.IsValid);
            // Rejected text throws ValidationException from the setter and leaves the row invalid.
            Assert.Equal("The X shift value is required.", Assert.Throws<ValidationException>(() => row.ShiftX = "").Message);
            Assert.Equal("Input is not valid.", Assert.Throws<ValidationException>(() => row.Rotation = "abc").Message);
            Assert.False(row.IsValid);

            // Text may carry a unit: "250 nm" becomes 2.5e-7 m, while "45" is read as degrees and
            // becomes π/4 rad. ShiftY keeps its original −2e-6.
            row.ShiftX = "250 nm";
            row.Rotation = "45";
            var correction = row.GetAlignmentCorrection();
            Assert.Equal(2.5e-7, correction.ShiftX, 12);
            Assert.Equal(-2e-6, correction.ShiftY, 12);
            Assert.Equal(Math.PI / 4, correction.Rotation, 9);
        }

        [Fact]
        public void TilingDialogSplitsByModeAndSavesOnlyAfterAChange()
        {
            var dialog = OpenTilingDialog(d =>
            {
                // TEM rows are sorted by magnification, and EFTEM rows are split into their own
                // list.
                Assert.Equal(new[] { 3000, 8000 }, d.TemCorrections.Select(c => c.CorrectionKey.MagnificationValue));
                Assert.Single(d.EftemCorrections);
                Assert.Empty(d.StemCorrections);
                // Save stays disabled until a list changes.
                Assert.False(d.SaveChangesCommand.CanExecute(null));

                d.TemCorrections.RemoveAt(0);
                Assert.True(d.SaveChangesCommand.CanExecute(null));
                d.SaveChangesCommand.Execute(null);
            });

            Assert.True(dialog.IsClosed);
            // After 3000 is removed, the 8000 TEM and 2000 EFTEM corrections remain saved.
            Assert.Equal(2, tiling.GetCorrections().Count());
        }

        [Fact]
        public void TilingDialogExportsAndImportsThroughTheFilePrompts()
        {
            string file = Path.Combine(folder, "tiling.xml");
            dialogs.FileAnswers.Enqueue(file);
            dialogs.FileAnswers.Enqueue(file);
            OpenTilingDialog(d =>
            {
                d.ExportCommand.Execute(null);
                d.EftemCorrections.Clear();
                d.ImportCommand.Execute(null);
                Assert.Single(d.EftemCorrections);
                // The 0.5° angle survives the export and import round trip through the file.
                Assert.Equal(0.5, d.TemCorrections[0].Angle.Degrees, 9);
                d.CancelCommand.Execute(null);
            });

            Assert.Contains("Export: Tile corrections were successfully exported.", dialogs.Shown);
            Assert.Contains("Import: Tile corrections were successfully imported.", dialogs.Shown);
        }

        [Fact]
        public void TilingDialogReportsAFailedImportAndLeavesTheListsAlone()
        {
            // missing.xml is never created, so the first import fails. The second answer is null,
            // as when the prompt is cancelled, and Assert.Single shows that it adds no further
            // error.
            string file = Path.Combine(folder, "missing.xml");
            dialogs.FileAnswers.Enqueue(file);
            dialogs.FileAnswers.Enqueue(null);
            OpenTilingDialog(d =>
            {
                d.ImportCommand.Execute(null);
                d.ImportCommand.Execute(null);
                // The failed import leaves both TEM rows in place.
                Assert.Equal(2, d.TemCorrections.Count);
            });

            Assert.Single(dialogs.Shown, line => line.StartsWith("Import error: Tiling corrections could not be read"));
        }
    }
}
