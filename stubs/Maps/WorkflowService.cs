// Stand-in for the Maps host's workflow service: holds the running workflow and what it was started with.
using System;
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

        public ISelectedTileList TileList { get; private set; }

        public Func<string, bool> IsNameValid { get; private set; }

        public void StartTileSelection(ITileLayer tileLayer, string title, ISelectedTileList tileList, Func<string, bool> isNameValid)
        {
            TileLayer = tileLayer;
            Title = title;
            TileList = tileList;
            IsNameValid = isNameValid;
        }
    }
}

namespace Maps.Plugins.Interfaces.Services
{
    public interface IWorkflowService
    {
        IWorkflow CurrentWorkflow { get; }

        bool CanStartWorkflow { get; }

        ITileSelectionWorkflow StartTileSelectionWorkflow();

        void EndWorkflow();
    }

    public class WorkflowService : IWorkflowService
    {
        public IWorkflow CurrentWorkflow { get; private set; }

        public bool CanStartWorkflow => CurrentWorkflow == null;

        public ITileSelectionWorkflow StartTileSelectionWorkflow()
        {
            var workflow = new TileSelectionWorkflow();
            CurrentWorkflow = workflow;
            return workflow;
        }

        public void EndWorkflow()
        {
            CurrentWorkflow = null;
        }
    }
}
