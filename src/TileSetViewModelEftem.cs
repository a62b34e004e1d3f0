/*
 * Exposes the energy-filter slit settings of an EFTEM tile set to the view by reading and writing
 * them straight through to the model, which is cast from the constructor argument. Changes to
 * optics or energy-filter parameters in the model raise change notifications for both slit
 * properties, so bound controls re-read them. A validation rule keeps the slit width inside the
 * model's allowed range while the slit is in use and acquisition parameters can be edited.
 */
using Rendario.Applications.Perseus.Plugin.TEM.Manager;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.AutoFunctions;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;
using Rendario.Applications.Perseus.Plugin.TEM.ViewModels.Properties;
using Maps.Common.PerseusBase;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService;
using System;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    public class TileSetViewModelEftem : TileSetViewModelTemEftemBase
    {
        private readonly ITileSetModelEftem tileSetModelEftem;

        public TileSetViewModelEftem(ITileSetModelTemEftem tileSetModel, ITemMicroscopeManager microscopeManager, 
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
            ITileSetTemplatesService tileSetTemplatesService) : 
            base(tileSetModel, microscopeManager, microscope, serviceFactory, tileLayer, tileLayerLimits, gridDetectionService, dispatcherService, viewerObjectsService, instrumentConfigurationModel, jobDirector, systemLockService, dialogFactoryService, layersManagerService, backgroundTask, workflowService, autoFunctionsDefaultTemplatesModel, tileSetTemplatesService)
        {
            // The cast yields null when the supplied model does not implement ITileSetModelEftem;
            // in that case only the optics event below is subscribed.
            tileSetModelEftem = tileSetModel as ITileSetModelEftem;

            // Optics changes are routed to the same handler, so the slit properties are also
            // re-read whenever optics parameters change.
            this.tileSetModel.OpticsParametersChanged += TileSetModelEftemOnEnergyFilterParametersChanged;
            if (tileSetModelEftem != null)
            {
                tileSetModelEftem.EnergyFilterParametersChanged += TileSetModelEftemOnEnergyFilterParametersChanged;
            }

            CreateValidationRules();
        }

        /// <summary>
        /// Notifies both slit properties whatever changed, because either event may alter them in
        /// the model.
        /// </summary>
        private void TileSetModelEftemOnEnergyFilterParametersChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("UseEnergyFilterSlit");
            OnPropertyChanged("EnergyFilterSlitWidth");
        }

        /// <summary>
        /// Registers the slit-width rule, named together with the two properties its check reads.
        /// </summary>
        private void CreateValidationRules()
        {
            // The check passes when editing is off or the slit is unused; otherwise the width must
            // lie in the inclusive range. With a range of (5, 50), a width of 60 fails and the
            // message shows 5 and 50, while a width of 50 passes.
            Rules.Add("EnergyFilterSlitWidth", new[] { "UseEnergyFilterSlit", "CanEditAcquisitionParameters" },
                () => { return string.Format(Resources.TileSetViewModelEftem_CreateValidationRules_EnergyFilterSlitValueOutsideRange, tileSetModelEftem.EnergyFilterSlitWidthRange.Item1, tileSetModelEftem.EnergyFilterSlitWidthRange.Item2); },
                () => { return !CanEditAcquisitionParameters || !UseEnergyFilterSlit || EnergyFilterSlitWidth >= tileSetModelEftem.EnergyFilterSlitWidthRange.Item1 && EnergyFilterSlitWidth <= tileSetModelEftem.EnergyFilterSlitWidthRange.Item2; }, false);
        }

        public bool UseEnergyFilterSlit
        {
            get { return tileSetModelEftem.UseEnergyFilterSlit; }
            set
            {
                // Writes and notifies only on a real change, so setting the same value raises no
                // event.
                if (tileSetModelEftem.UseEnergyFilterSlit != value)
                {
                    tileSetModelEftem.UseEnergyFilterSlit = value;
                    OnPropertyChanged("UseEnergyFilterSlit");
                }
            }
        }
        
        public double EnergyFilterSlitWidth
        {
            get { return tileSetModelEftem.EnergyFilterSlitWidth; }
            set
            {
                // Uses exact double equality, so any nonzero difference counts as a change and is
                // written to the model.
                if (tileSetModelEftem.EnergyFilterSlitWidth != value)
                {
                    tileSetModelEftem.EnergyFilterSlitWidth = value;
                    OnPropertyChanged("EnergyFilterSlitWidth");
                }
            }
        }
    }
}
