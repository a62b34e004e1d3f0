// Stand-in for the Maps host's workflow service: holds the running workflow and what it was started with.
using System;
using System.Collections.Generic;
using Maps.Plugins.Interfaces.Workflow;

namespace Maps.Plugins.Interfaces.Workflow
{
    public interface IWorkflow
    {
    }

    public interface ITileSelectionWorkflow : IWorkflow
    {
        void StartTileSelection(ITileLayer tileLayer, string title, ISelectedTileList tileList, Func<string, bool> isNameValid);
    }

    public class TileSelectionWorkflow : ITileSelectionWorkflow
    {
        public ITileLayer TileLayer { get; private set; }

        public string Title { get; private set; }

        public Func<string, bool> IsNameValid { get; private set; }

        public void StartTileSelection(ITileLayer tileLayer, string title, ISelectedTileList tileList, Func<string, bool> isNameValid)
        {
            TileLayer = tileLayer;
            Title = title;
            IsNameValid = isNameValid;
        }
    }
}

namespace Maps.Plugins.Interfaces.Services
{
    public interface ILayoutService
    {
    }

    public interface IWorkflowService
    {
        event EventHandler WorkflowStarted;

        event EventHandler WorkflowEnded;

        IWorkflow CurrentWorkflow { get; }

        bool CanStartWorkflow { get; }

        ITileSelectionWorkflow StartTileSelectionWorkflow();

        void StartLayerAlignment(IList<Guid> layerGuids, ILayer referenceLayer, int alignmentPoints, Guid pluginGuid);

        void EndWorkflow();
    }

    /// <summary>The host's workflow that aligns layers on each other.</summary>
    public class LayerAlignmentWorkflow : IWorkflow
    {
        public IList<Guid> LayerGuids { get; set; }
    }

    public class WorkflowService : IWorkflowService
    {
        public event EventHandler WorkflowStarted;

        public event EventHandler WorkflowEnded;

        public IWorkflow CurrentWorkflow { get; private set; }

        public bool CanStartWorkflow => CurrentWorkflow == null;

        public ITileSelectionWorkflow StartTileSelectionWorkflow() => Start(new TileSelectionWorkflow());

        public void StartLayerAlignment(IList<Guid> layerGuids, ILayer referenceLayer, int alignmentPoints, Guid pluginGuid)
        {
            Start(new LayerAlignmentWorkflow { LayerGuids = layerGuids });
        }

        public void EndWorkflow()
        {
            CurrentWorkflow = null;
            WorkflowEnded?.Invoke(this, EventArgs.Empty);
        }

        private T Start<T>(T workflow)
            where T : IWorkflow
        {
            CurrentWorkflow = workflow;
            WorkflowStarted?.Invoke(this, EventArgs.Empty);
            return workflow;
        }
    }
}
