/*
 * Tests several TEM plug-in view-model helpers against the model objects they wrap. These cover
 * camera rows made by a factory, the instrument mode indicator and its display-string conversion,
 * the settings and status of the data exchange gRPC service, STEM detector rows, focus-point
 * markers in a viewer, and the tile selection workflow. Most tests change one side, model or view
 * model, and check that the other side follows and that PropertyChanged is raised, using Changes
 * to record property names. The gRPC tests first set the static ServerApiPointFactory.Port, since
 * whether a service counts as reachable depends on it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Maps.Grpc.Common;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Workflow;
using Maps.Plugins.ViewModels;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.TEM.Manager;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.AutoFunctions;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;
using Rendario.Applications.Perseus.Plugin.TEM.ViewModels;
using Rendario.Types;
using Xunit;

namespace Tests
{
    public class HelpersTests
    {
        /// <summary>
        /// The handler is attached before the list is returned, so only events raised after this
        /// call are recorded; each entry is the event's property name, and repeats are kept.
        /// </summary>
        private static List<string> Changes(System.ComponentModel.INotifyPropertyChanged source)
        {
            var changes = new List<string>();
            source.PropertyChanged += (_, e) => changes.Add(e.PropertyName);
            return changes;
        }

        [Fact]
        public void CameraFactoryGivesEachKindItsViewModelOnTheCameraModel()
        {
            var ceta = new CetaCameraModel("Ceta");
            var falcon = new FalconEcCameraModel("Falcon", isAlignIntegratedImageSupported: false);
            var bioQuantum = new BioQuantumCameraModel("BioQuantum");
            // The factory picks each view model by the model's type and keeps the input order; a
            // plain CameraModel gets a GenericCameraViewModel, whose ToString gives the camera's
            // name.
            var cameras = CameraViewModelFactory.Create(new ICameraModel[] { ceta, falcon, bioQuantum, new CameraModel("Other") });

            Assert.Equal(new[] { typeof(CetaCameraViewModel), typeof(FalconEcCameraViewModel), typeof(BioQuantumCameraViewModel), typeof(GenericCameraViewModel) }, cameras.Select(c => c.GetType()));
            Assert.Equal("Other", cameras[3].ToString());

            var cetaView = (CetaCameraViewModel)cameras[0];
            var changes = Changes(cetaView);
            // Values set on the view model are written to the CetaCameraModel, and IsSelected set
            // on the model is seen from the view model, so the binding works both ways.
            cetaView.FramesSummed = 4;
            cetaView.NoiseReduction = true;
            ceta.IsSelected = true;
            Assert.Equal(4, ceta.FramesSummed);
            Assert.True(ceta.NoiseReduction);
            Assert.True(cetaView.IsSelected);
            // Distinct drops repeated reports of a property, and Assert.Equal compares sequences
            // in order, so the test also fixes the order in which the names first appear.
            Assert.Equal(new[] { "IsSelected", "NoiseReduction", "FramesSummed" }, changes.Distinct());

            var falconView = (FalconEcCameraViewModel)cameras[1];
            falconView.ElectronCounting = true;
            falconView.AlignIntegratedImage = true;
            Assert.True(falcon.ElectronCounting);
            Assert.False(falcon.AlignIntegratedImage);
            Assert.False(falconView.IsAlignIntegratedImageVisible);

            ((BioQuantumCameraViewModel)cameras[2]).ElectronCounting = true;
            Assert.True(bioQuantum.ElectronCounting);
        }

        [Fact]
        public void FalconSetsAlignIntegratedImageWhereSupported()
        {
            var falcon = new FalconEcCameraModel("Falcon", isAlignIntegratedImageSupported: true);
            new FalconEcCameraViewModel(falcon).AlignIntegratedImage = true;
            Assert.True(falcon.AlignIntegratedImage);
        }

        [Fact]
        public void InstrumentModeIndicatorFollowsTheMicroscope()
        {
            // The Invalid mode gives an empty display value.
            var microscope = new Microscope { InstrumentMode = InstrumentMode.Invalid };
            var indicator = new InstrumentModeViewModel(microscope);
            Assert.Equal(string.Empty, indicator.CurrentInstrumentModeDisplayValue);

            var changes = Changes(indicator);
            // Changing the microscope's mode updates the indicator without any call on it, shows
            // Eftem as "EFTEM" and raises PropertyChanged for the display value.
            microscope.InstrumentMode = InstrumentMode.Eftem;

            Assert.Equal(InstrumentMode.Eftem, indicator.CurrentInstrumentMode);
            Assert.Equal("EFTEM", indicator.CurrentInstrumentModeDisplayValue);
            Assert.Contains("CurrentInstrumentModeDisplayValue", changes);
        }

        [Fact]
        public void DisplayStringsParseBackAndBadOnesAreRejected()
        {
            // A mode's display string parses back to the same mode; "SEM" and "Invalid" both throw
            // ValidationException with the same message.
            Assert.Equal(InstrumentMode.Stem, InstrumentModeConversion.FromDisplayString(InstrumentMode.Stem.ToDisplayString()));
            foreach (string bad in new[] { "SEM", "Invalid" })
            {
                var error = Assert.Throws<Maps.Plugins.ViewModels.ValidationException>(() => InstrumentModeConversion.FromDisplayString(bad));
                Assert.Equal("The instrument mode is not valid.", error.Message);
            }
        }

        [Fact]
        public void DataExchangeServiceStartsStopsAndTests()
        {
            // The port is static and shared, so each gRPC test sets its own value (50100 here,
            // 50200 below) before it builds services.
            ServerApiPointFactory.Port = 50100;
            // The service is installed but not yet running, so Start is allowed and Test is not.
            var service = new GrpcServiceManager(isInstalled: true) { Version = "2.3" };
            var status = new DataExchangeStatusViewModel(service);
            var statusChanges = Changes(status);
            var settings = new GrpcSettingsViewModel(service);
            settings.ImportSettings();
            Assert.Equal("Maps Data Exchange Service is not running.", settings.StatusMessage);
            Assert.True(settings.StartCommand.CanExecute(null));
            Assert.False(settings.TestCommand.CanExecute(null));

            // Starting sets the status view model's ServiceState to Running and raises an event
            // for it; the message includes the Version "2.3", and Start is then disabled.
            settings.StartCommand.Execute(null);
            Assert.Equal(ServiceState.Running, status.ServiceState);
            Assert.Contains("ServiceState", statusChanges);
            Assert.Equal("The gRPC server is running (version 2.3).", settings.StatusMessage);
            Assert.False(settings.StartCommand.CanExecute(null));

            settings.TestCommand.Execute(null);
            Assert.NotEmpty(settings.TestProgressMessage);

            // Stopping returns the state to Installed, and Stop is then disabled.
            settings.StopCommand.Execute(null);
            Assert.Equal(ServiceState.Installed, status.ServiceState);
            Assert.False(settings.StopCommand.CanExecute(null));
        }

        [Fact]
        public void DataExchangeReportsAServiceItCannotReachOrThatIsNotInstalled()
        {
            ServerApiPointFactory.Port = 50200;
            // The service runs on port 50201 while the factory's port is 50200. The settings
            // therefore see a running service they cannot reach, and Test stays disabled.
            var elsewhere = new GrpcServiceManager(isInstalled: true, port: 50201);
            elsewhere.StartService();
            var settings = new GrpcSettingsViewModel(elsewhere);
            settings.RefreshSettings();
            Assert.Equal(ServiceState.Running, elsewhere.CurrentServiceState);
            Assert.Equal("Could not access the gRPC server.", settings.StatusMessage);
            Assert.False(settings.TestCommand.CanExecute(null));

            // A service that is not installed reports so, and Start stays disabled.
            var missing = new GrpcSettingsViewModel(new GrpcServiceManager(isInstalled: false));
            missing.ImportSettings();
            Assert.Equal("Maps Data Exchange Service is not installed.", missing.StatusMessage);
            Assert.False(missing.StartCommand.CanExecute(null));
        }

        [Fact]
        public void StemDetectorRowShowsPercentWritesFractionsAndChecksItsRules()
        {
            // The detector holds fractions from 0 to 1 while the row shows percent, so 0.25 reads
            // as 25; IsSelectionAllowed false makes the row read-only.
            var detector = new StemDetectorParameters { Contrast = 0.25, IsSelectionAllowed = false };
            var row = new StemDetectorParametersViewModel("HAADF", detector);
            Assert.Equal(25, row.Contrast.RawValue, 9);
            Assert.True(row.IsReadOnly);

            // 40 % is written back to the detector as 0.4; setting IsSelected on the row still
            // reaches the detector although IsReadOnly is true.
            row.Brightness = new Percentage(40);
            row.IsSelected = true;
            Assert.Equal(0.4, detector.Brightness.Value, 9);
            Assert.True(detector.IsSelected);
            Assert.False(row.HasErrors);

            // 120 % is outside 0 to 100 and gives exactly one error on Contrast.
            row.Contrast = new Percentage(120);
            Assert.Equal("The contrast must be between 0 and 100%.", row.GetErrors("Contrast").Single().Message);

            // A null brightness on both the detector and the row is reported as one validation
            // error.
            detector.Brightness = null;
            row.Brightness = null;
            Assert.Equal("The brightness value is not valid.", row.GetErrors("Brightness").Single().Message);
        }

        [Fact]
        public void FocusPointMarkersFollowTheSetPoints()
        {
            var viewer = new ViewerObjectsService();
            var layer = new TileLayer();
            var interpolation = new Interpolation();

            // With points 1 and 3 set, four objects are added, all under the given layer; two of
            // them are labels, named after their point numbers.
            interpolation.ShowFpInterpolation(viewer, new TemFocusInterpolationData { Point1Position = new PointF(1, 2), Point3Position = new PointF(5, 6) }, layer);
            Assert.Equal(4, viewer.Objects.Count);
            Assert.All(viewer.Objects.Values, parent => Assert.Same(layer, parent));
            Assert.Equal(new[] { "Focus Point 1", "Focus Point 3" }, viewer.Objects.Keys.OfType<ILabelViewerObject>().Select(l => l.Text).OrderBy(t => t));

            // Showing again replaces the earlier markers rather than adding to them: with only
            // Point1 set, a single ellipse remains, at the new position.
            interpolation.ShowFpInterpolation(viewer, new TemFocusInterpolationData { Point1Position = new PointF(3, 4) }, layer);
            Assert.Equal(new PointF(3, 4), viewer.Objects.Keys.OfType<IEllipseViewerObject>().Single().Position);

            // Hiding removes every marker from the viewer.
            interpolation.HideFpInterpolation(viewer);
            Assert.Empty(viewer.Objects);
        }

        [Fact]
        public void TileSelectionStartsOrReusesTheWorkflowAndChecksListNames()
        {
            var workflows = new WorkflowService();
            var helper = new TileSelectorHelper(workflows);
            var focus = new AutoFunction(new AutoFunctionDefinition { DisplayName = "Auto Focus" });
            var container = new AutoFunctionsContainer();
            var own = new SelectedTileList(Guid.NewGuid(), "Custom List 1");
            container.AutoFunctionSelectedTileLists.Add(own);
            container.AutoFunctionSelectedTileLists.Add(new SelectedTileList(Guid.NewGuid(), "Custom List 2"));
            var layer = new TileLayer();

            // With requestOpen false and no workflow running, no workflow is started.
            helper.StartSelection(focus, layer, own, container, requestOpen: false);
            Assert.Null(workflows.CurrentWorkflow);

            // requestOpen true starts a TileSelectionWorkflow on the given layer, titled with the
            // auto function's display name.
            helper.StartSelection(focus, layer, own, container, requestOpen: true);
            var workflow = (TileSelectionWorkflow)workflows.CurrentWorkflow;
            Assert.Same(layer, workflow.TileLayer);
            Assert.Equal("Auto Focus", workflow.Title);
            // A name is valid if it is the edited list's own name; another list's name in the
            // container is rejected, and so is an empty name.
            Assert.True(workflow.IsNameValid("Custom List 1"));
            Assert.False(workflow.IsNameValid("Custom List 2"));
            Assert.False(workflow.IsNameValid(""));

            // While a workflow is running, a later call with requestOpen false keeps that same
            // workflow.
            helper.StartSelection(focus, layer, own, container, requestOpen: false);
            Assert.Same(workflow, workflows.CurrentWorkflow);

            // FinishSelection clears the current workflow.
            helper.FinishSelection();
            Assert.Null(workflows.CurrentWorkflow);
        }
    }
}
