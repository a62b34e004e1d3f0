// Stand-in for the Maps host's interface of a settings page.
using System;

namespace Maps.Plugins.ViewModels.Interfaces
{
    public enum ApplySettingsResult
    {
        Success,
        Applied = Success,
    }

    public interface ISettings
    {
        event EventHandler AreSettingsChanged;

        bool IsValid { get; }

        bool IsDirty { get; }

        ApplySettingsResult Apply();

        void ImportSettings();

        void RefreshSettings();
    }
}
