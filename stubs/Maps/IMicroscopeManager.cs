// Stand-in for the Maps host's interface of a plug-in's microscope manager.
using System;

namespace Maps.Plugins.Interfaces
{
    public interface IMicroscopeManager
    {
        event EventHandler IsConnectedChanged;

        bool IsConnected { get; }

        StagePosition CurrentStagePosition { get; }

        /// <summary>Gets the horizontal field width in meters.</summary>
        double Hfw { get; }

        Fov CurrentFov { get; }

        /// <summary>Acquires an image with the parameters and returns the path of its file.</summary>
        string GrabImage(object lockKey, IAcquisitionParameters parameters);

        /// <summary>Sets the microscope to the tile set's acquisition parameters.</summary>
        void ApplyTileSetDefinition(object sender, ITileLayer tileLayer);

        /// <summary>Sets the tile set's acquisition parameters to the microscope's current settings.</summary>
        void ApplyMicroscopeSettings(ITileLayer tileLayer);
    }
}
