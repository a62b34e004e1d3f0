/*
 * Tracks whether a workflow is running and starts the layer-alignment workflow for the selected
 * tile layers. The busy flag becomes true on the workflow service's WorkflowStarted and false on
 * WorkflowEnded, for any workflow the service reports. IsMagnificationAlignmentBusyChanged is
 * raised only when the flag actually flips. CanMagnificationAlign needs a connected microscope, no
 * running workflow and a selection that can be fully aligned, while MagnificationAlign checks the
 * selection again and throws if it fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rendario.Applications.Perseus.Plugin.TEM.Manager;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;
using Rendario.Applications.Perseus.Plugin.TEM.ViewModels.Properties;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    public class MagnificationAlignmentEngine
    {
        private readonly ITemTileLayerManager tileLayerManager;
        private readonly IMicroscope microscope;
        private readonly IWorkflowService workflowService;
        private bool alignmentBusy;
        private readonly ISelectionService selectionService;
        private readonly ILayoutService layoutService;

        public event EventHandler IsMagnificationAlignmentBusyChanged;

        public MagnificationAlignmentEngine(ITemTileLayerManager tileLayerManager, IMicroscope microscope,
            IWorkflowService workflowService, ISelectionService selectionService, ILayoutService layoutService)
        {
            this.tileLayerManager = tileLayerManager;
            this.microscope = microscope;
            this.workflowService = workflowService;
            this.selectionService = selectionService;
            this.layoutService = layoutService;

            this.workflowService.WorkflowStarted += WorkflowServiceOnWorkflowStarted;
            this.workflowService.WorkflowEnded += WorkflowServiceOnWorkflowEnded;
        }

        public bool IsMagnificationAlignmentBusy
        {
            get { return alignmentBusy; }
            set
            {
                // Skipping equal values means that repeated Started or Ended notifications raise
                // no extra event.
                if (alignmentBusy == value)
                {
                    return;
                }

                alignmentBusy = value;
                OnIsMagnificationAlignmentBusyChanged();
            }
        }

        /// <summary>
        /// Unlike the public check, this does not test the connection or the busy flag; it throws
        /// InvalidOperationException when the selection cannot be aligned, and passes on only the
        /// tile layers.
        /// </summary>
        public void MagnificationAlign()
        {
            IList<ILayer> allSelectedLayers = selectionService.SelectedLayers;
            if (!CanMagnificationAlign(allSelectedLayers))
            {
                throw new InvalidOperationException(Resources.MagnificationAlignmentEngine_MagnificationAlign_CurrentSelectionCannotBeMagnificationAligned);
            }

            ShowMagnificationAlignmentView(allSelectedLayers.OfType<ITileLayer>());
        }

        public bool CanMagnificationAlign()
        {
            if (!microscope.IsConnected)
            {
                return false;
            }

            if (IsMagnificationAlignmentBusy)
            {
                return false;
            }

            IList<ILayer> layersToAlign = selectionService.SelectedLayers;
            return CanMagnificationAlign(layersToAlign);
        }

        private bool CanMagnificationAlign(ITileLayer layer)
        {
            return tileLayerManager.CanServe(layer) &&
                   tileLayerManager.CanAlign(AlignmentType.Magnification, layer);
        }

        /// <summary>
        /// Layers that are not tile layers are left out of the count, so the two counts differ. For
        /// example, 3 selected layers made of 2 alignable tile layers and 1 other layer give 2 ≠ 3,
        /// which returns false. An empty selection also returns false.
        /// </summary>
        private bool CanMagnificationAlign(IList<ILayer> layers)
        {
            if (layers.Count == 0)
            {
                return false;
            }

            int alignableCount = layers.OfType<ITileLayer>().Count(tileLayer => CanMagnificationAlign(tileLayer));
            return layers.Count == alignableCount;
        }

        private void ShowMagnificationAlignmentView(IEnumerable<ITileLayer> layersToAlign)
        {
            // Passes the layers' Guids to the workflow service as a new list.
            workflowService.StartLayerAlignment(layersToAlign.Select(x => x.Guid).ToList(), null, 1, PluginGuidHolder.Guid);
        }

        private void WorkflowServiceOnWorkflowEnded(object sender, EventArgs e)
        {
            IsMagnificationAlignmentBusy = false;
        }

        private void WorkflowServiceOnWorkflowStarted(object sender, EventArgs e)
        {
            IsMagnificationAlignmentBusy = true;
        }

        private void OnIsMagnificationAlignmentBusyChanged()
        {
            IsMagnificationAlignmentBusyChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
