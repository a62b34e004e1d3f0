/*
 * Starts and ends the tile-selection workflow used to pick tiles for an auto function, and checks
 * that a selection name is unique across the container. StartSelection reuses a running
 * tile-selection workflow or starts one, but only when starting is allowed and requested.
 * FinishSelection ends the current workflow only if it is a tile-selection workflow.
 */
using System;
using System.Linq;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.AutoFunctions;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Workflow;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    internal class TileSelectorHelper
    {
        private readonly IWorkflowService workflowService;

        /// <summary>
        /// Reassigned on every StartSelection call; it is null when no workflow was found or
        /// started.
        /// </summary>
        private ITileSelectionWorkflow tileSelectionWorkflow;

        public TileSelectorHelper(IWorkflowService workflowService)
        {
            this.workflowService = workflowService;
        }

        /// <summary>
        /// If no tile-selection workflow is running and starting is either not allowed or not
        /// requested, this returns without doing anything. The name check is passed as a lambda
        /// bound to this tile list and container.
        /// </summary>
        public void StartSelection(IAutoFunction autofunction, ITileLayer tileLayer, ISelectedTileList tileList, IAutoFunctionsContainer autoFunctionsContainer, bool requestOpen)
        {
            tileSelectionWorkflow = workflowService.CurrentWorkflow as ITileSelectionWorkflow;
            if (tileSelectionWorkflow == null)
            {
                if (!workflowService.CanStartWorkflow)
                    return;

                if (!requestOpen)
                    return;
                
                tileSelectionWorkflow = workflowService.StartTileSelectionWorkflow();
            }

            tileSelectionWorkflow.StartTileSelection(tileLayer, autofunction.Definition.DisplayName, tileList, name => IsTileSelectionNameUnique(name, tileList, autoFunctionsContainer));
        }

        public void FinishSelection()
        {
            // Workflows of any other type are left running.
            if (workflowService.CurrentWorkflow is ITileSelectionWorkflow)
                workflowService.EndWorkflow();
        }

        /// <summary>
        /// A null or empty name is rejected. A list keeping its own name passes, because only lists
        /// with a different Guid count. For example, renaming list A to "B" fails if another list
        /// is already named "B".
        /// </summary>
        private bool IsTileSelectionNameUnique(string value, ISelectedTileList selectedTileList, IAutoFunctionsContainer autoFunctionsContainer)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            return !autoFunctionsContainer.AutoFunctionSelectedTileLists.Any(list => list.Guid != selectedTileList.Guid && list.Name == value);
        }
    }
}
