// Stand-in for the plug-in back end's auto functions of a tile set: definitions, settings that raise their changes, and their container.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Maps.Plugins.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager.AutoFunctions
{
    /// <summary>Auto-function types; names for the same function are aliases.</summary>
    public enum AutoFunctionType
    {
        AutoFocus,
        Focus = AutoFocus,
        AutoEucentric,
        Eucentric = AutoEucentric,
        OptiStem,
        Autofocus3D,
    }

    /// <summary>Where an auto function runs; the names for not running are aliases.</summary>
    public enum AutoFunctionMode
    {
        None,
        Unused = None,
        Off = None,
        FirstTile,
        EveryTile,
        Custom,
    }

    /// <summary>The older names of <see cref="AutoFunctionMode"/> values.</summary>
    public static class AutoFunctionModeType
    {
        public const AutoFunctionMode Deactivated = AutoFunctionMode.None;
    }

    public interface IAutoFunctionDefinition
    {
        string DisplayName { get; }

        AutoFunctionType Type { get; }

        IList<AutoFunctionMode> AllowedModes { get; }
    }

    public interface IAutoFunctionSettings : INotifyPropertyChanged
    {
        AutoFunctionMode Mode { get; set; }

        Guid? SelectedTileListGuid { get; set; }
    }

    public interface IAutoFunction : INotifyPropertyChanged
    {
        IAutoFunctionDefinition Definition { get; }

        IAutoFunctionSettings Settings { get; }
    }

    public interface IAutoFunctionsCommonLists
    {
        IList<ISelectedTileList> AutoFunctionSelectedTileLists { get; }
    }

    public interface IAutoFunctionsContainer : IAutoFunctionsCommonLists, INotifyPropertyChanged
    {
        IList<IAutoFunction> AutoFunctions { get; }

        AutoFunctionTemplatesSettings AutoFunctionTemplatesSettings { get; }

        void AddAutoFunctionSelectedTileList(ISelectedTileList tileList);
    }

    /// <summary>The templates a tile set's auto functions use; null where the default template is used.</summary>
    public class AutoFunctionTemplatesSettings
    {
        public AutoFunctionTemplateSettings AutoFocusTemplateSettings { get; set; }

        public AutoFunctionTemplateSettings AutoEucentricTemplateSettings { get; set; }

        public AutoFunctionTemplateSettings OptiStemTemplateSettings { get; set; }
    }

    public class AutoFunctionTemplateChangedEventArgs : EventArgs
    {
        public AutoFunctionTemplateChangedEventArgs(AutoFunctionTemplateSettings autoFunctionTemplateSettings)
        {
            AutoFunctionTemplateSettings = autoFunctionTemplateSettings;
        }

        public AutoFunctionTemplateSettings AutoFunctionTemplateSettings { get; }
    }

    public class AutoFunctionDefinition : IAutoFunctionDefinition
    {
        public string DisplayName { get; set; }

        public AutoFunctionType Type { get; set; }

        public IList<AutoFunctionMode> AllowedModes { get; set; } = new List<AutoFunctionMode>();
    }

    public class AutoFunctionSettings : IAutoFunctionSettings
    {
        private AutoFunctionMode mode;
        private Guid? selectedTileListGuid;

        public event PropertyChangedEventHandler PropertyChanged;

        public AutoFunctionMode Mode
        {
            get => mode;
            set => Set(ref mode, value);
        }

        public Guid? SelectedTileListGuid
        {
            get => selectedTileListGuid;
            set => Set(ref selectedTileListGuid, value);
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    public class AutoFunction : IAutoFunction
    {
        public AutoFunction(AutoFunctionDefinition definition)
        {
            Definition = definition;
            Settings.PropertyChanged += (_, e) => PropertyChanged?.Invoke(this, e);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IAutoFunctionDefinition Definition { get; }

        public IAutoFunctionSettings Settings { get; } = new AutoFunctionSettings();
    }

    public class AutoFunctionsContainer : IAutoFunctionsContainer
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public IList<IAutoFunction> AutoFunctions { get; } = new List<IAutoFunction>();

        public IList<ISelectedTileList> AutoFunctionSelectedTileLists { get; } = new List<ISelectedTileList>();

        public AutoFunctionTemplatesSettings AutoFunctionTemplatesSettings { get; } = new AutoFunctionTemplatesSettings();

        public void AddAutoFunctionSelectedTileList(ISelectedTileList tileList)
        {
            AutoFunctionSelectedTileLists.Add(tileList);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AutoFunctionSelectedTileLists)));
        }
    }
}
