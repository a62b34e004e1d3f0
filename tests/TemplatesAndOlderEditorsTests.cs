/*
 * Exercises the TEM and STEM template view models, the older tile-set editors and the STEM
 * auto-focus dialog against a shared Host test double. Each test builds its view model from the
 * host's microscope, microscope manager, settings and job director. It then changes state through
 * the model, the host or the queued message answers, and checks what the view model shows or what
 * reaches the host. xUnit creates a new instance of the class for every test, so the host, message
 * service, layer lock service and 4 by 3 tile layer start fresh each time.
 */
using System;
using System.Linq;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.ViewModels.Messaging;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.Interfaces.Services;
using Rendario.Applications.Perseus.Plugin.TEM.Manager;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;
using Rendario.Applications.Perseus.Plugin.TEM.ViewModels;
using Xunit;
using JobState = Maps.Common.PerseusBase.JobState;
using OldJobDirector = Rendario.Applications.Perseus.Base.Interfaces.IJobDirector;

namespace Tests
{
    public class TemplatesAndOlderEditorsTests
    {
        /// <summary>
        /// Shared test double whose microscope, system lock, jobs, settings and layer caches every
        /// test reads and changes.
        /// </summary>
        private readonly Host host = new Host();
        /// <summary>
        /// Records the messages the editors show and hands back the answers a test queues, in the
        /// order they were queued.
        /// </summary>
        private readonly MessageService messages = new MessageService();
        private readonly LayerLockService layerLocks = new LayerLockService();
        /// <summary>
        /// Four columns by three rows with a 4 µm tile width; the 2048 by 1024 pixel tile makes
        /// each tile 2 µm high, which the area asserts below depend on.
        /// </summary>
        private readonly TileLayer layer = new TileLayer(4, 3) { DisplayName = "Grid 2", TileHfw = Length.FromMeters(4e-6), TilePixelWidth = 2048, TilePixelHeight = 1024 };

        /// <summary>
        /// Builds a new locator for an older editor, registering the host's system lock and job
        /// director with this test's message and layer lock services, so the editors' prompts and
        /// locks land where the asserts look; each call makes a new event aggregator.
        /// </summary>
        private ServiceLocator Services() => new ServiceLocator()
            .Register<IEventAggregator>(new EventAggregator())
            .Register<IViewLookupService>(new ViewLookupService())
            .Register<Rendario.Applications.Perseus.Plugin.Interfaces.Services.ISystemLockService>(host.Lock)
            .Register<OldJobDirector>(host.Jobs)
            .Register<IMessageService>(messages)
            .Register<ILayerLockService>(layerLocks);

        [Fact]
        public void TemTemplateShowsTheTemplatesValues()
        {
            // The Ceta camera is marked selected so both the model and the camera view model built
            // from it use it.
            var model = new TileSetModelTemEftem(InstrumentMode.Tem, host.Microscope, host.MicroscopeManager, layer, host.Settings, new CetaCameraModel("Ceta") { IsSelected = true });
            model.SetMagnification(MagnificationModeTem.SA, 8000);
            // A null resolution is shown as Maximum and a null settling time as an empty string,
            // as the asserts below check.
            model.Resolution = null;
            model.StageSettlingTime = null;
            // Picks the second C2 aperture offered, which the view shows as 50.
            model.SelectedC2Diameter = model.AvailableC2Values[1].Diameter;
            var view = new TileSetTemplateViewModelTem(new TileSetTemplate { TileLayer = layer }, model, CameraViewModelFactory.Create(model.Camera));

            Assert.Equal("4, 3", view.TileColumnsRows);
            Assert.Equal("10 %, 10 %", view.TileOverlap);
            Assert.Equal("Maximum", view.Resolution);
            Assert.Equal("8000x (SA)", view.Magnification);
            Assert.Equal("50", view.SelectedC2Value);
            Assert.Equal("1 s", view.ExposureTime.ToString());
            Assert.Equal(string.Empty, view.StageSettlingTime.ToString());
            // Pixel size is tile width over pixel width: 4e-6 / 2048, about 1.95 nm.
            Assert.Equal(4e-6 / 2048, view.TilePixelSize.RawValue, 15);
            // Width: 4 tiles of 4 µm less 3 overlaps of 10 % (0.4 µm each) gives 16 - 1.2 = 14.8
            // µm. Height: 3 tiles of 2 µm less 2 overlaps of 0.2 µm gives 5.6 µm.
            Assert.Equal(14.8e-6, view.TotalArea.Width.RawValue, 12);
            Assert.Equal(5.6e-6, view.TotalArea.Height.RawValue, 12);
        }

        [Fact]
        public void StemTemplateNeedsItsValuesUnlessItIsAFactoryTemplate()
        {
            // Scan resolution and magnification mode are both cleared so the template has no value
            // for either.
            var model = new TileSetModelStem(host.Microscope, host.MicroscopeManager, layer, host.Settings, "HAADF", "BF") { ScanResolution = null, StemMagnificationMode = null };
            var template = new TileSetTemplate { TileLayer = layer };
            var view = new TileSetTemplateViewModelStem(template, model);

            // A user template with missing values throws from these getters instead of returning
            // null.
            Assert.Equal("The resolution is required.", Assert.Throws<InvalidOperationException>(() => view.Resolution).Message);
            Assert.Equal("The STEM magnification mode is required.", Assert.Throws<InvalidOperationException>(() => view.SelectedMagnificationMode).Message);
            Assert.Equal(10e-6, view.ScanFieldOfView.RawValue, 12);
            Assert.Equal(new[] { "HAADF", "BF" }, view.SelectedStemDetectorParameters.Select(d => d.DetectorName));

            // Marking the same template as factory turns the missing mode into null instead of an
            // exception; a template without a tile layer has no total area.
            template.IsFactory = true;
            Assert.Null(view.SelectedMagnificationMode);
            Assert.Null(new TileSetTemplateViewModelStem(new TileSetTemplate(), model).TotalArea);
        }

        [Fact]
        public void OlderTemEditorEditsTheCachedParametersAndAcquires()
        {
            // The Ceta sensor width and two SA magnifications, indexes 11 and 12, give the editor
            // a list to choose from.
            host.MicroscopeManager.SensorWidths["Ceta"] = 0.032;
            host.MicroscopeManager.Magnifications.Add(new TemMagnification(11, 4000, MagnificationModeTem.SA));
            host.MicroscopeManager.Magnifications.Add(new TemMagnification(12, 8000, MagnificationModeTem.SA));
            // The editor reads and writes this cached parameters object, so changes made through
            // the editor show up here.
            var parameters = host.TileLayers.TileLayerDataCache.GetOrCreateParameters(layer);
            parameters.CameraName = "Ceta";
            parameters.Magnification = 4000;
            parameters.MagnificationMode = MagnificationModeTem.SA;
            parameters.Defocus = -2e-6;
            var editor = new TileSetEditViewModel(host.MicroscopeManager, host.TileLayers, Services(), layer, null, host.TileLayers.TileLayerDataCache, null);

            // A defocus of -2e-6 is shown as -2, so the editor presents it in micrometres.
            Assert.Equal(-2, editor.Defocus.Value, 9);
            Assert.Equal(11, editor.Magnification.Index);
            // Choosing the last entry writes 8000 back to the cached parameters while the layer's
            // tile width stays 4 µm.
            editor.Magnification = editor.AvailableMagnifications.Last();
            Assert.Equal(8000, parameters.Magnification);
            Assert.Equal(4e-6, layer.TileHfw.Meters, 12);
            editor.StageZEnabled = true;
            Assert.Equal(0, editor.StageZ);
            // With three-lens condenser mode and intensity enabled, a null value goes to the
            // illuminated area.
            host.MicroscopeManager.IsThreeLensCondensorMode = true;
            editor.IntensityEnabled = true;
            editor.IllAreaOrIntensity = null;
            Assert.Null(parameters.IlluminatedArea);
            Assert.True(editor.AcquireEnabled);

            // Acquiring starts a job named after the layer and turns the acquire button off while
            // it runs; the disk estimate covers the 12 tiles.
            editor.AcquireCommand.Execute(null);

            Assert.Equal(JobState.Running, host.Jobs.State);
            Assert.Equal("Acquire Grid 2", host.Jobs.CurrentJob.DisplayName);
            Assert.Equal("48 MB", editor.TileAcquisitionDiskSpaceNeededInfo);
            Assert.False(editor.AcquireEnabled);
        }

        [Fact]
        public void OlderEditorsAskBeforeClearingAQueueAndKeepItWhenToldNo()
        {
            // Creates STEM parameters for the layer so the STEM editor has settings to load; its
            // detector shows as BF.
            host.StemLayers.GetOrCreateParameters(layer);
            var waiting = new TemTileSetAcquistionJob { DisplayName = "Other" };
            // A job already in the queue makes acquisition ask whether to clear it.
            host.Jobs.QueueJob(waiting);
            var editor = new TileSetEditStemViewModel(host.MicroscopeManager, host.TileLayers, Services(), layer, null, null);
            Assert.Equal("BF", editor.SelectedDetector);

            // Answering No appends the new job behind the waiting one and leaves the director
            // idle; Yes replaces the queue and starts the new job.
            messages.Answers.Enqueue(ShowMessageResult.No);
            editor.AcquireTiles();
            Assert.Equal(new[] { "Other", "Acquire Grid 2" }, host.Jobs.QueuedJobs.Select(j => j.DisplayName));
            Assert.Equal(JobState.Idle, host.Jobs.State);

            messages.Answers.Enqueue(ShowMessageResult.Yes);
            editor.AcquireTiles();
            Assert.Equal("Acquire Grid 2", host.Jobs.CurrentJob.DisplayName);
            Assert.Equal(new[] { "Acquire Grid 2" }, host.Jobs.QueuedJobs.Select(j => j.DisplayName));
            // One prompt for each AcquireTiles call.
            Assert.Equal(2, messages.Shown.Count);

            // After Dispose, queue changes no longer raise PropertyChanged on the editor, so it
            // has stopped listening to the job director.
            editor.Dispose();
            var changes = 0;
            editor.PropertyChanged += (sender, e) => changes++;
            host.Jobs.QueueJob(waiting);
            Assert.Equal(0, changes);
        }

        [Fact]
        public void StemAutoFocusDialogLoadsChecksAndAppliesTheFourValues()
        {
            var model = new TileSetModelStem(host.Microscope, host.MicroscopeManager, layer, host.Settings, "HAADF")
            {
                AutoFocusCoarseStep = 2e-6, AutoFocusFineStep = 2e-7, AutoFocusNumberOfSteps = 5, AutoFocusDwellTime = 2e-6,
            };
            // The dialog reads the four auto-focus values from the model when it is built.
            var dialog = new AutofunctionDetailedSettingViewModelStem("Auto Focus", true, true, model, new InstrumentConfigurationModel(host.Microscope), null, host.Dialogs);
            Assert.Equal(2e-7, dialog.AutoFocusFineStep.RawValue, 15);
            Assert.Equal(5, dialog.AutoFocusNumberOfSteps);

            // Zero steps and a 1 s dwell are both invalid; the dwell must lie between 100 ns and 1
            // ms.
            dialog.AutoFocusNumberOfSteps = 0;
            dialog.AutoFocusDwellTime = new Rendario.Types.Dwell(1, Rendario.Types.TimeUnit.Seconds);
            Assert.Equal("Autofocus Dwell Time value must be between 100 ns and 1 ms", dialog.GetErrors("AutoFocusDwellTime").Single().Message);
            // Applying while errors remain leaves the dialog open and the model unchanged.
            dialog.ApplyAutofocusParametersCommand.Execute(null);
            Assert.False(dialog.IsClosing);
            Assert.Equal(5, model.AutoFocusNumberOfSteps);

            // Valid values are written to the model and the dialog closes.
            dialog.AutoFocusNumberOfSteps = 8;
            dialog.AutoFocusDwellTime = new Rendario.Types.Dwell(5e-6);
            dialog.ApplyAutofocusParametersCommand.Execute(null);
            Assert.True(dialog.IsClosing);
            Assert.Equal(8, model.AutoFocusNumberOfSteps);
            Assert.Equal(5e-6, model.AutoFocusDwellTime);
        }

        [Fact]
        public void OlderEditorDisablesAcquireWhileDisconnectedOrLocked()
        {
            // A camera name on the cached parameters is enough for acquire to be enabled while
            // connected and unlocked.
            host.TileLayers.TileLayerDataCache.GetOrCreateParameters(layer).CameraName = "Ceta";
            var editor = new TileSetEditViewModel(host.MicroscopeManager, host.TileLayers, Services(), layer, null, host.TileLayers.TileLayerDataCache, null);
            Assert.True(editor.AcquireEnabled);

            // Acquire follows the connection state both ways.
            host.Microscope.IsConnected = false;
            Assert.False(editor.AcquireEnabled);
            host.Microscope.IsConnected = true;
            Assert.True(editor.AcquireEnabled);

            // Holding the system lock disables acquire until the lock is disposed.
            using (host.Lock.Lock(this))
            {
                Assert.False(editor.AcquireEnabled);
            }

            Assert.True(editor.AcquireEnabled);
            // Locking the layer itself blocks the acquire command even with the microscope
            // connected.
            layerLocks.SetLocked(layer.Guid, true);
            host.Microscope.IsConnected = true;
            Assert.False(editor.AcquireCommand.CanExecute(null));
        }
    }
}
