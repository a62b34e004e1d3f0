/*
 * Defines a tile set view model that has no members of its own beyond a constructor, so all of its
 * state and behaviour come from TileSetViewModelTemEftemBase, and the constructor's only job is to
 * forward its dependencies to that base.
 */
using Rendario.Applications.Perseus.Plugin.TEM.Manager;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.AutoFunctions;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;
using Rendario.Types;
using Maps.Common;
using Maps.Common.PerseusBase;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService;
using Maps.Plugins.ViewModels;
using System.Collections.Concurrent;
using System.Drawing;
using System.Windows;
using Point = System.Windows.Point;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    /// <summary>
    /// Has no fields, properties or overrides, so a change to this type's behaviour goes either
    /// here as a new member or into the base class, which also affects every other class deriving
    /// from it.
    /// </summary>
    public class TileSetViewModelTem : TileSetViewModelTemEftemBase
    {
        #region Constructor

        /// <summary>
        /// Passes all eighteen arguments to the base constructor unchanged and in the same order.
        /// The body is empty, so this level adds no null checks or setup.
        /// </summary>
        public TileSetViewModelTem(
            ITileSetModelTemEftem tileSetModel,
            ITemMicroscopeManager microscopeManager,
            IMicroscope microscope,
            IServiceLocator serviceFactory,
            ITileLayer tileLayer,
            ITileLayerLimits tileLayerLimits,
            IGridDetectionService gridDetectionService,
            IDispatcherService dispatcherService,
            IViewerObjectsService viewerObjectsService,
            IInstrumentConfigurationModel instrumentConfigurationModel,
            IJobDirector jobDirector,
            ISystemLockService systemLockService,
            IDialogFactoryService dialogFactoryService,
            ILayersManagerService layersManagerService,
            IBackgroundRunnable backgroundTask,
            IWorkflowService workflowService,
            IAutoFunctionsDefaultTemplatesModel autoFunctionsDefaultTemplatesModel,
            ITileSetTemplatesService tileSetTemplatesService)
            : base(tileSetModel, microscopeManager, microscope, serviceFactory, tileLayer,
                    tileLayerLimits, gridDetectionService, dispatcherService, viewerObjectsService,
                    instrumentConfigurationModel, jobDirector, systemLockService, dialogFactoryService,
                    layersManagerService, backgroundTask, workflowService, autoFunctionsDefaultTemplatesModel, tileSetTemplatesService)
        {

        }

        #endregion Constructor
    }
}
