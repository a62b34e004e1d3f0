/*
 * Builds one connected set of services, engines and view models so tests can work against the
 * plug-in as the host would assemble it. The constructor creates the dependent objects in order,
 * because each one takes earlier fields as arguments. It also sets up the microscope's TEM
 * acquisition (camera, magnification, resolutions) and the snapshot exposure before the snapshot
 * engine receives them. The factory methods create a fresh view model on each call, and every one
 * shares the same Host services, so state changed through one is visible to the others. TemTileSet
 * registers an acquired layer with both the tile-layer manager and the layer service.
 */
using Maps.Common.PerseusBase;
using Maps.Common.Services.Metadata.Interfaces;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.Interfaces.Services.NotificationsService;
using Maps.Plugins.Services.Layers.DataCache;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.TEM.Manager;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.AutoFunctions;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;
using Rendario.Applications.Perseus.Plugin.TEM.ViewModels;

namespace Tests
{
    /// <summary>The host's part: the stand-ins, and the plug-in's engines and menus created as the host's container would.</summary>
    public class Host
    {
        /// <summary>
        /// Starts in TEM mode; the constructor configures only this microscope's TEM acquisition.
        /// </summary>
        public readonly Microscope Microscope = new Microscope { InstrumentMode = InstrumentMode.Tem };
        public readonly DialogService Dialogs = new DialogService();
        public readonly DialogFactoryService DialogFactory = new DialogFactoryService();
        public readonly SelectionService Selection = new SelectionService();
        public readonly SystemLockService Lock = new SystemLockService();
        public readonly JobDirector Jobs = new JobDirector();
        public readonly ProjectWatcher Project = new ProjectWatcher();
        public readonly MetadataService Metadata = new MetadataService();
        public readonly WorkflowService Workflows = new WorkflowService();
        public readonly ViewerService Viewer = new ViewerService();
        public readonly NotificationsService Notifications = new NotificationsService();
        public readonly TemAppSettings Settings = new TemAppSettings();
        /// <summary>
        /// Assigned in the constructor rather than inline, because it needs TileLayers, and a C#
        /// field initializer cannot read another instance field.
        /// </summary>
        public readonly AutoFunctionsDefaultTemplatesModel Templates;
        public readonly TemTileSetTemplateManager TemplateManager = new TemTileSetTemplateManager();
        public readonly LayerDataCache<AcquisitionParametersStem> StemLayers = new LayerDataCache<AcquisitionParametersStem>();
        public readonly TilingCorrectionsService TilingCorrections = new TilingCorrectionsService();
        public readonly StitchingService Stitching = new StitchingService();
        public readonly IdpcProcessingService Idpc = new IdpcProcessingService();
        /// <summary>
        /// These fields take other fields as constructor arguments, so they can only be assigned
        /// inside the constructor body.
        /// </summary>
        public readonly LayersManagerService Layers;
        public readonly ImageDataService Images;
        public readonly TemTileLayerManager TileLayers;
        public readonly TemMicroscopeManager MicroscopeManager;
        public readonly SnapshotAcquisitionEngine Snapshots;
        public readonly MagnificationAlignmentEngine Alignment;

        public Host()
        {
            // The order matters: each line reads a field set on an earlier line, and a readonly
            // field read before its assignment would still be null.
            Layers = new LayersManagerService(Project);
            Images = new ImageDataService(Layers);
            TileLayers = new TemTileLayerManager(StemLayers);
            MicroscopeManager = new TemMicroscopeManager(Microscope, TileLayers);
            Templates = new AutoFunctionsDefaultTemplatesModel(new TileSetTemplatesService(), TileLayers);
            // The cast throws InvalidCastException if the microscope exposes a different
            // acquisition type, and it is needed to reach the settable camera and magnification
            // members.
            var tem = (AcquisitionTem)Microscope.AcquisitionTem;
            tem.CurrentCamera = "Ceta";
            tem.CurrentMagnification = new MagnificationTem(12, 5000, MagnificationModeTem.SA);
            // The key matches CurrentCamera, so the current camera has exactly these three
            // resolutions, including the non-square 128×96.
            tem.SupportedResolutions["Ceta"] = new() { new ScanResolution(64, 64), new ScanResolution(128, 96), new ScanResolution(96, 96) };
            // Set before Settings is passed to the snapshot engine on the next line.
            Settings.SnapshotAcquisitionParameters.ExposureTime = 0.5;
            Snapshots = new SnapshotAcquisitionEngine(MicroscopeManager, Microscope, Images, Dialogs, Settings, Lock, DialogFactory, Jobs, Project, Metadata, new BackgroundRunner());
            // The last constructor argument is passed as null.
            Alignment = new MagnificationAlignmentEngine(TileLayers, Microscope, Workflows, Selection, null);
        }

        /// <summary>
        /// Each call creates its own DispatcherService but reuses every shared Host service; the
        /// last two arguments are null.
        /// </summary>
        public ToolbarViewModel Toolbar() => new ToolbarViewModel(MicroscopeManager, Snapshots, Alignment, Selection, new DispatcherService(), Lock, Jobs, Project, Layers,
            Microscope, DialogFactory, Notifications, Templates, Settings, null, null);

        public ViewerContextMenuViewModel ViewerMenu() => new ViewerContextMenuViewModel(MicroscopeManager, Microscope, TileLayers, TemplateManager, Settings, Selection,
            new DispatcherService(), Lock, Viewer, Jobs, Snapshots, Layers, StemLayers);

        public LayerTreeTileLayerContextMenuViewModel LayerTreeMenu() => new LayerTreeTileLayerContextMenuViewModel(MicroscopeManager, Microscope, TileLayers, Alignment,
            Selection, new DispatcherService(), Lock, Jobs, Dialogs, Layers, TilingCorrections, Stitching, Idpc);

        /// <summary>Adds an acquired TEM tile set of the plug-in to the project.</summary>
        public TileLayer TemTileSet(uint columns = 4, uint rows = 3)
        {
            // The defaults give a 4×3 grid of 12 tiles, each with a 4e-6 m horizontal field width.
            var layer = new TileLayer(columns, rows) { DisplayName = "Grid 1", TileHfw = Length.FromMeters(4e-6) };
            // Tiles are marked acquired before the layer is registered anywhere.
            layer.AcquireAll();
            // The parameters record magnification 7999.6, not the microscope's current 5000, with
            // the same camera name configured above.
            TileLayers.Add(layer, InstrumentMode.Tem, new AcquisitionParametersTem
            {
                CameraName = "Ceta", Magnification = 7999.6, MagnificationMode = MagnificationModeTem.SA, ProbeMode = ProbeModeTem.Microprobe,
            });
            // The same instance is added to both managers, so lookups through either one find this
            // layer.
            Layers.Add(layer);
            return layer;
        }
    }
}
