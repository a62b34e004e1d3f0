/*
 * Drives the TEM plugin's toolbar, viewer menu and layer tree menu through a Host test double and
 * checks the effects on the microscope, project, dialogs and job and processing queues. Tests
 * queue dialog answers on the host before executing a command, since the commands take them in
 * order while they run. Snapshot, eucentric and magnification-alignment commands are checked for
 * when they may run and what they refuse. The menus are checked for rotating the viewer,
 * sub-tiling a STEM tile, copying settings between grid and microscope, saving tiling corrections
 * and queuing iDPC processing.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Maps.Common.PerseusBase;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Rendario.Applications.Common.Tasks;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.TEM.Manager;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;
using Rendario.Applications.Perseus.Plugin.TEM.ViewModels;
using Xunit;
using Result = Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog.Result;

namespace Tests
{
    public class ToolbarAndMenusTests
    {
        /// <summary>
        /// Built anew for every test by xUnit, so state set in one test does not reach another.
        /// </summary>
        private readonly Host host = new Host();

        /// <summary>
        /// Runs the eucentric command and blocks until the system lock is released, which marks the
        /// end of the run; the 10 s timeout fails the test instead of hanging if the lock is never
        /// released.
        /// </summary>
        private void RunEucentric(ToolbarViewModel toolbar)
        {
            using var released = new ManualResetEventSlim();
            EventHandler onLockChanged = (_, _) =>
            {
                // Set only on release, since the event also fires when the run takes the lock.
                if (!host.Lock.IsLocked)
                {
                    released.Set();
                }
            };
            host.Lock.IsLockedChanged += onLockChanged;
            toolbar.RunEucentricCommand.Execute(null);
            Assert.True(released.Wait(TimeSpan.FromSeconds(10)));
            // Unsubscribed so a later run in the same test gets its own handler and event.
            host.Lock.IsLockedChanged -= onLockChanged;
        }

        [Fact]
        public void SnapshotAddsItsImageToTheProjectOnce()
        {
            // Default host state lets a snapshot be taken.
            var toolbar = host.Toolbar();
            Assert.True(toolbar.SnapshotCommand.CanExecute(null));

            toolbar.SnapshotCommand.Execute(null);

            // The snapshot adds exactly one image, paired with the file it was written to; the
            // progress dialog is shown and closed again.
            var (layer, file) = host.Images.Images.Single();
            Assert.StartsWith("TEM", layer.DisplayName);
            Assert.Contains("Please wait: Taking snapshot...", host.DialogFactory.Shown);
            Assert.Empty(host.DialogFactory.OpenProgressDialogs);
            // Adding the layer to the project stores its metadata once.
            host.Project.AddLayer(layer);
            Assert.Equal(1, host.Metadata.Stored[layer.Guid]);
            // Removes the image file so the test leaves nothing on disk.
            File.Delete(file);
        }

        [Fact]
        public void SnapshotIsRefusedWhenLockedRunningHiddenOrUnsupported()
        {
            var toolbar = host.Toolbar();
            var group = new GroupLayer();
            var layer = new Layer();
            host.Layers.Add(group);
            host.Layers.Add(layer, group);
            host.Selection.SelectLayer(layer);
            // A selected layer inside a hidden group blocks the snapshot; showing the group allows
            // it again.
            host.Project.SetVisible(group, false);
            Assert.False(toolbar.SnapshotCommand.CanExecute(null));
            host.Project.SetVisible(group, true);
            Assert.True(toolbar.SnapshotCommand.CanExecute(null));

            // Holding the system lock, a running job, or a microscope without TEM mode each refuse
            // a snapshot.
            using (host.Lock.Lock(this))
            {
                Assert.False(host.Snapshots.CanTakeSnapshot());
            }

            host.Jobs.State = JobState.Running;
            Assert.False(host.Snapshots.CanTakeSnapshot());
            host.Jobs.State = JobState.Idle;
            host.Microscope.SupportedModes.Remove(InstrumentMode.Tem);
            Assert.False(host.Snapshots.CanTakeSnapshot());
        }

        [Fact]
        public void SnapshotStopsAtClosedValvesAndRefusesAnUncalibratedFieldOfView()
        {
            ((Column)host.Microscope.Column).ColumnValvesAreClosed = true;
            // With the valves closed, cancelling the open-valves prompt stops the snapshot,
            // leaving the valves closed and no image.
            host.Dialogs.Answers.Enqueue(Result.Cancel);
            host.Snapshots.TakeSnapshotWithoutStageMove();
            Assert.True(host.Microscope.Column.ColumnValvesAreClosed);
            Assert.Empty(host.Images.Images);

            ((AcquisitionTem)host.Microscope.AcquisitionTem).UncalibratedMagnifications.Add(5000);
            host.Dialogs.Answers.Enqueue(Result.Ok);
            host.Snapshots.TakeSnapshotWithoutStageMove();
            Assert.False(host.Microscope.Column.ColumnValvesAreClosed);
            Assert.Equal("Calibration Error: An uncalibrated mode or field of view is selected for TEM. Please select a calibrated mode or field of view.", host.Dialogs.Shown.Last());
            Assert.Empty(host.Images.Images);
        }

        [Fact]
        public void StemSnapshotNeedsADetector()
        {
            // In STEM mode with no default detector the snapshot does nothing and leaves no
            // progress dialog open; setting a detector lets it produce the first STEM snapshot.
            host.Microscope.InstrumentMode = InstrumentMode.Stem;
            host.Snapshots.TakeSnapshotWithoutStageMove();
            Assert.Empty(host.Images.Images);
            Assert.Empty(host.DialogFactory.OpenProgressDialogs);

            host.Settings.SnapshotStemAcquisitionParameters.DefaultStemDetectorName = "HAADF";
            host.Snapshots.TakeSnapshotWithoutStageMove();
            Assert.Equal("STEM Snapshot 1", host.Images.Images.Single().Key.DisplayName);
        }

        [Fact]
        public void EucentricRunsLockedForTheModeAndReportsAFailure()
        {
            var toolbar = host.Toolbar();
            var statuses = new System.Collections.Generic.List<bool>();
            // Records each IsEucentricRunning change so the test can see it go on and then off.
            toolbar.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(toolbar.IsEucentricRunning))
                {
                    statuses.Add(toolbar.IsEucentricRunning);
                }
            };
            host.Jobs.State = JobState.Idle;
            host.Microscope.InstrumentMode = InstrumentMode.Eftem;
            // The double's auto-eucentric reports this failure, which is appended to the error
            // dialog text.
            host.Microscope.AutoEucentricFailure = "Stage did not settle.";

            RunEucentric(toolbar);

            Assert.Equal(new[] { true, false }, statuses);
            Assert.Equal("Eucentric Error: The eucentric auto function failed. Stage did not settle.", host.DialogFactory.Shown.Single());
            // The notification pipeline name carries the mode, EFTEM here.
            Assert.Equal("Toolbar Eucentric Height (EFTEM)", host.Notifications.Pipelines.Single().Name);
        }

        [Fact]
        public void EucentricStopsWhenStoppedOrWhenClosedValvesStayClosed()
        {
            var toolbar = host.Toolbar();
            toolbar.StopEucentricCommand.Execute(null);
            host.Microscope.AutoEucentricFailure = "not reached";
            // The run is stopped from this handler once the auto function reports Running, so its
            // failure text is never shown.
            host.Microscope.AutoEucentricTemEftemExecutionStatusChanged += (_, e) =>
            {
                if (e.Data == TaskExecutionStatus.Running)
                {
                    toolbar.StopEucentricCommand.Execute(null);
                }
            };
            RunEucentric(toolbar);
            Assert.Empty(host.DialogFactory.Shown);

            ((Column)host.Microscope.Column).ColumnValvesAreClosed = true;
            // With valves closed, answering No to the open-valves warning ends the run with that
            // single dialog.
            host.DialogFactory.Answers.Enqueue(Result.No);
            RunEucentric(toolbar);
            Assert.Equal("Warning: The column valves are closed. Do you want to open them?", host.DialogFactory.Shown.Single());
        }

        [Fact]
        public void MagnificationAlignmentStartsTheWorkflowForAlignableSelections()
        {
            var toolbar = host.Toolbar();
            var first = host.TemTileSet();
            var second = host.TemTileSet();
            // Two TEM tile sets form an alignable selection.
            host.Selection.SelectLayers(first, second);
            Assert.True(toolbar.MagnificationAlignCommand.CanExecute(null));

            toolbar.MagnificationAlignCommand.Execute(null);
            // The workflow keeps the layer guids in selection order, and while it runs no second
            // alignment can start.
            var workflow = (LayerAlignmentWorkflow)host.Workflows.CurrentWorkflow;
            Assert.Equal(new[] { first.Guid, second.Guid }, workflow.LayerGuids);
            Assert.True(host.Alignment.IsMagnificationAlignmentBusy);
            Assert.False(host.Alignment.CanMagnificationAlign());
            host.Workflows.EndWorkflow();

            // Mixing in a plain tile layer makes the selection unalignable, and calling
            // MagnificationAlign anyway throws.
            host.Selection.SelectLayers(first, new TileLayer());
            Assert.False(host.Alignment.CanMagnificationAlign());
            Assert.Equal("The current selection cannot be magnification aligned.", Assert.Throws<InvalidOperationException>(() => host.Alignment.MagnificationAlign()).Message);
            host.Selection.SelectLayers(first);
            // A disconnected microscope disables the command.
            host.Microscope.IsConnected = false;
            Assert.False(toolbar.MagnificationAlignCommand.CanExecute(null));
        }

        [Fact]
        public void ViewerMenuRotatesTheViewerAndSubTilesAStemTile()
        {
            var menu = host.ViewerMenu();
            // The viewer rotation is the scan rotation rounded to one decimal: 12.345 becomes
            // 12.3, and later -30.06 becomes -30.1.
            host.MicroscopeManager.ScanRotation = new Rendario.Types.Angle(12.345, Rendario.Types.AngleUnit.Degrees);
            menu.RotateViewerToFovCommand.Execute(null);
            Assert.Equal(12.3f, host.Viewer.Rotation);

            var group = new GroupLayer();
            host.Layers.Add(group);
            // A 2 by 2 STEM tile set with a 6 µm field of view per tile, placed in a group so the
            // sub-tile layer's parent can be checked.
            var stem = new TileLayer(2, 2) { TileHfw = Length.FromMeters(6e-6), ScanRotation = new Rendario.Types.Angle(-30.06, Rendario.Types.AngleUnit.Degrees) };
            host.Layers.Add(stem, group);
            host.StemLayers.GetOrCreateParameters(stem).StemDetectorName = "HAADF";
            host.TemplateManager.ActiveTemplateMode = InstrumentMode.Stem;
            host.Selection.SelectLayer(stem);
            Assert.True(menu.RotateViewerToTileSetVisible);
            // Sub-tiling stays disabled with only the layer selected; selecting one of its tiles
            // enables it.
            Assert.False(menu.SubTileEnabled);
            host.Selection.SelectTiles(stem.Tiles[1, 0]);
            Assert.True(menu.SubTileCommand.CanExecute("3"));

            menu.RotateViewerToTileSetCommand.Execute(null);
            Assert.Equal(-30.1f, host.Viewer.Rotation);
            // Splitting the selected tile by 3 gives a new 3 by 3 layer in the same group with all
            // 9 tiles queued, the source's detector, and a 6 µm / 3 = 2 µm field of view; the new
            // layer becomes the selection.
            menu.SubTileCommand.Execute("3");

            var subTiles = (ITileLayer)host.Selection.CurrentLayer;
            Assert.Contains(subTiles, group.Children);
            Assert.Equal(9, subTiles.Tiles.Cast<ITile>().Count(t => t.Queued));
            Assert.Equal("HAADF", host.StemLayers.GetParameters(subTiles).StemDetectorName);
            Assert.Equal(2e-6, host.StemLayers.GetParameters(subTiles).ScanFieldOfView.Value, 12);
            // SubTileEnabled is false again for the new layer.
            Assert.False(menu.SubTileEnabled);
        }

        [Fact]
        public void LayerTreeMenuAppliesSettingsBothWaysAndShowsErrors()
        {
            var menu = host.LayerTreeMenu();
            // A tile set from the host helper can push its settings to the microscope but not take
            // them; the fresh EFTEM layer can take them.
            var tiles = host.TemTileSet();
            var fresh = new TileLayer(2, 2);
            host.TileLayers.Add(fresh, InstrumentMode.Eftem, new AcquisitionParametersTem());
            host.Selection.SelectLayer(tiles);
            Assert.True(menu.CanApplyGridSettingsToMicroscope);
            Assert.False(menu.CanApplyMicroscopeSettingsToGrid);

            menu.ApplyGridSettingsToMicroscopeCommand.Execute(null);
            Assert.Equal(7999.6, host.Microscope.AcquisitionTem.CurrentMagnification.MagnificationValue);

            host.Selection.SelectLayer(fresh);
            Assert.True(menu.CanApplyMicroscopeSettingsToGrid);
            ((AcquisitionTem)host.Microscope.AcquisitionEftem).CurrentCamera = "BioQuantum";
            menu.ApplyMicroscopeSettingsToGridCommand.Execute(null);
            Assert.Equal("BioQuantum", ((AcquisitionParametersTem)host.TileLayers.GetTileLayerParametersWithMode(fresh).Item1).CameraName);
            // A layer with only Show permission cannot take the microscope's settings.
            var readOnly = new TileLayer(2, 2) { Permissions = Maps.Plugins.DataTypes.LayerPermission.Show };
            host.TileLayers.Add(readOnly, InstrumentMode.Eftem, new AcquisitionParametersTem());
            host.Selection.SelectLayer(readOnly);
            Assert.False(menu.CanApplyMicroscopeSettingsToGrid);

            // Disconnected, the command reports itself unavailable, and executing it anyway shows
            // an error naming the cause.
            host.Microscope.IsConnected = false;
            Assert.False(menu.CanApplyGridSettingsToMicroscope);
            menu.ApplyGridSettingsToMicroscopeCommand.Execute(null);
            Assert.Equal("Error: Unable to apply the grid settings to the microscope. (The microscope is not connected.)", host.Dialogs.Shown.Single());
        }

        [Fact]
        public void SaveAsTilingCorrectionShowsTheQualityAndAsksBeforeOverwriting()
        {
            var menu = host.LayerTreeMenu();
            var tiles = host.TemTileSet();
            host.Stitching.Results[tiles] = new StitchingResult { HfwCorrection = 1.02, ScanRotationOffset = Angle.FromDegrees(0.4), ValidRegistrationCount = 17, InvalidRegistrationCount = 1 };
            host.Selection.SelectLayer(tiles);
            CreateTilingCorrectionDialogViewModel shown = null;
            // Captures the tiling-correction dialog when it is shown; the queued Ok confirms it.
            host.Dialogs.DialogActions.Enqueue(content => shown = (CreateTilingCorrectionDialogViewModel)content);
            host.Dialogs.Answers.Enqueue(Result.Ok);

            menu.SaveAsTilingCorrectionCommand.Execute(null);

            // The dialog shows the stitching result's scale and rotation offset and a quality
            // value.
            Assert.Equal(1.02, shown.Scale);
            Assert.Equal(0.4, shown.Angle.Degrees, 9);
            Assert.NotNull(shown.Quality);
            var saved = host.TilingCorrections.GetCorrections().Single();
            Assert.Equal(new TilingCorrectionKey(InstrumentMode.Tem, "Ceta", 8000, ProbeModeTem.Microprobe, MagnificationRange.High), saved.CorrectionKey);

            // Saving again for the same key: Ok confirms the dialog, No declines the overwrite, so
            // the stored scale stays 1.02.
            host.Stitching.Results[tiles].HfwCorrection = 0.9;
            host.Dialogs.Answers.Enqueue(Result.Ok);
            host.Dialogs.Answers.Enqueue(Result.No);
            menu.SaveAsTilingCorrectionCommand.Execute(null);
            Assert.Equal("Correction already exists: Correction for this mode and magnification already exists. Do you wish to overwrite it?", host.Dialogs.Shown.Last());
            Assert.Equal(1.02, host.TilingCorrections.GetCorrections().Single().Scale);
        }

        [Fact]
        public void UnfitTileSetIsNotSavedAsTilingCorrection()
        {
            var menu = host.LayerTreeMenu();
            // A single tile with one registration is refused, the reason is shown in one dialog,
            // and nothing is saved.
            var single = host.TemTileSet(1, 1);
            host.Stitching.Results[single] = new StitchingResult { ValidRegistrationCount = 1 };
            host.Selection.SelectLayer(single);

            menu.SaveAsTilingCorrectionCommand.Execute(null);

            Assert.StartsWith("Tiling correction cannot be saved: ", host.Dialogs.Shown.Single());
            Assert.Empty(host.TilingCorrections.GetCorrections());
        }

        [Fact]
        public void IdpcProcessingIsQueuedForDpcTileSetsAfterAskingToReplace()
        {
            var menu = host.LayerTreeMenu();
            var tiles = host.TemTileSet();
            host.Selection.SelectLayer(tiles);
            // Not yet a DPC layer: the command is unavailable and executing it shows why.
            Assert.False(menu.CanProcessIdpcImage);
            menu.ProcessIdpcImageCommand.Execute(null);
            Assert.StartsWith("Processing iDPC : iDPC Processing job cannot be queued for Grid 1.", host.Dialogs.Shown.Single());

            // Registering the layer as DPC and giving it an existing iDPC channel makes processing
            // available; selecting it again refreshes the menu state.
            host.Idpc.DpcLayers.Add(tiles);
            tiles.ChannelDefinitions.Add(new ChannelDefinition { DisplayName = "iDPC" });
            host.Selection.SelectLayer(tiles);
            Assert.True(menu.CanProcessIdpcImage);
            // The existing channel brings up a replace prompt: No queues nothing, Yes queues the
            // tile set.
            host.Dialogs.Answers.Enqueue(Result.No);
            menu.ProcessIdpcImageCommand.Execute(null);
            Assert.Empty(host.Idpc.Queued);
            host.Dialogs.Answers.Enqueue(Result.Yes);
            menu.ProcessIdpcImageCommand.Execute(null);
            Assert.Same(tiles, host.Idpc.Queued.Single());
        }
    }
}
