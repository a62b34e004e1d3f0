// Stand-in for the plug-in back end's auto functions of a tile set and their container.
using System.Collections.Generic;
using Maps.Plugins.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager.AutoFunctions
{
    public interface IAutoFunctionDefinition
    {
        string DisplayName { get; }
    }

    public interface IAutoFunction
    {
        IAutoFunctionDefinition Definition { get; }
    }

    public interface IAutoFunctionsContainer
    {
        IList<ISelectedTileList> AutoFunctionSelectedTileLists { get; }
    }

    public class AutoFunctionDefinition : IAutoFunctionDefinition
    {
        public string DisplayName { get; set; }
    }

    public class AutoFunction : IAutoFunction
    {
        public AutoFunction(AutoFunctionDefinition definition)
        {
            Definition = definition;
        }

        public IAutoFunctionDefinition Definition { get; }
    }

    public class AutoFunctionsContainer : IAutoFunctionsContainer
    {
        public IList<ISelectedTileList> AutoFunctionSelectedTileLists { get; } = new List<ISelectedTileList>();
    }
}
