// Stand-in for the plug-in back end's microscope manager, the host's access to the microscope (a device): holds the stage and
// field of view, copies settings between tile sets and the microscope, and writes a blank image file for a grab.
using System;
using System.Collections.Generic;
using System.IO;
using Maps.Plugins.Interfaces;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.Helper;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;
using OmpInstrumentMode = Rendario.Applications.Common.Omp.Interface.InstrumentMode;

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager
{
    public interface ITemMicroscopeManager : IMicroscopeManager
    {
        /// <summary>Raised when the host asks the tile sets of a mode to write their parameters to the microscope.</summary>
        event EventHandler<EventArgs<OmpInstrumentMode>> WriteToMicroscope;

        IMicroscope Microscope { get; }

        IEnumerable<string> AvailableCameras { get; }

        IEnumerable<uint> AvailableSpotSizes { get; }

        uint? SpotSize { get; }

        double? Focus { get; }

        double? Defocus { get; }

        /// <summary>Gets the stage height in meters.</summary>
        double? StageZ { get; }

        double? Intensity { get; }

        double? IlluminatedArea { get; }

        /// <summary>Gets whether the condenser has three lenses, so the illuminated area is set instead of the intensity.</summary>
        bool IsThreeLensCondensorMode { get; }

        IEnumerable<TemMagnification> GetMagnificationsForCamera(string cameraName);

        Length GetHfwAtMagnification(string cameraName, double magnification, MagnificationModeTem magnificationMode);

        Rendario.Types.Angle GetFovOrientationAtMagnification(string cameraName, double magnification, MagnificationModeTem magnificationMode);
    }

    public class TemMicroscopeManager : ITemMicroscopeManager
    {
        private readonly Microscope microscope;
        private readonly TemTileLayerManager tileLayers;

        public TemMicroscopeManager(Microscope microscope, TemTileLayerManager tileLayers)
        {
            this.microscope = microscope;
            this.tileLayers = tileLayers;
            microscope.IsConnectedChanged += (sender, e) => IsConnectedChanged?.Invoke(this, e);
        }

        public event EventHandler IsConnectedChanged;

        public event EventHandler<EventArgs<OmpInstrumentMode>> WriteToMicroscope;

        public bool IsConnected => microscope.IsConnected;

        public StagePosition CurrentStagePosition { get; set; } = new StagePosition(0, 0, 0);

        public double Hfw { get; set; } = 10e-6;

        public Rendario.Types.Angle ScanRotation { get; set; } = new Rendario.Types.Angle(0, Rendario.Types.AngleUnit.Radians);

        public Fov CurrentFov => new Fov(CurrentStagePosition.X, CurrentStagePosition.Y, Hfw, Hfw, ScanRotation);

        public IMicroscope Microscope => microscope;

        public IEnumerable<string> AvailableCameras => SensorWidths.Keys;

        public IEnumerable<uint> AvailableSpotSizes { get; } = new uint[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 };

        /// <summary>Gets the width of each camera's sensor in meters, by camera name.</summary>
        public Dictionary<string, double> SensorWidths { get; } = new Dictionary<string, double>();

        /// <summary>Gets the magnifications of the microscope's magnification table.</summary>
        public List<TemMagnification> Magnifications { get; } = new List<TemMagnification>();

        public double? StageZ => CurrentStagePosition.Z;

        public bool IsThreeLensCondensorMode { get; set; }

        public IEnumerable<TemMagnification> GetMagnificationsForCamera(string cameraName) => Magnifications;

        /// <summary>Gets the field width at the magnification: the sensor's width divided by it.</summary>
        public Length GetHfwAtMagnification(string cameraName, double magnification, MagnificationModeTem magnificationMode) => Length.FromMeters(SensorWidths[cameraName] / magnification);

        public Rendario.Types.Angle GetFovOrientationAtMagnification(string cameraName, double magnification, MagnificationModeTem magnificationMode) => ScanRotation;

        public double? Focus { get; set; } = 0;

        /// <summary>Gets or sets the defocus in meters.</summary>
        public double? Defocus { get; set; } = 0;

        public uint? SpotSize { get; set; } = 3;

        public double? Intensity { get; set; } = 0.5;

        /// <summary>Gets or sets the illuminated area's diameter in meters.</summary>
        public double? IlluminatedArea { get; set; } = 5e-6;

        public ProbeModeTem? ProbeMode { get; set; } = ProbeModeTem.Microprobe;

        /// <summary>Gets or sets the diameter of the inserted C2 aperture in micrometres; 0 when none is inserted.</summary>
        public double? C2ApertureDiameter { get; set; } = 0;

        public bool EnergyFilterSlitInserted { get; set; }

        /// <summary>Gets or sets the energy-filter slit's width in electronvolts.</summary>
        public double EnergyFilterSlitWidth { get; set; } = 10;

        public MagnificationModeStem? StemMagnificationMode { get; set; } = MagnificationModeStem.HighMag;

        /// <summary>Gets or sets the STEM camera length in meters.</summary>
        public double? CameraLength { get; set; } = 0.1;

        public string GrabImage(object lockKey, IAcquisitionParameters parameters)
        {
            CheckConnected();
            var resolution = (parameters as AcquisitionParametersTem)?.Resolution ?? (parameters as AcquisitionParametersStem)?.Resolution ?? new ScanResolution(512, 512);
            string path = Path.Combine(Path.GetTempPath(), $"grab_{Guid.NewGuid():N}.pgm");
            using (var file = File.Create(path))
            {
                byte[] header = System.Text.Encoding.ASCII.GetBytes($"P5\n{resolution.Width} {resolution.Height}\n255\n");
                file.Write(header, 0, header.Length);
                file.SetLength(header.Length + ((long)resolution.Width * resolution.Height));
            }

            return path;
        }

        public void ApplyTileSetDefinition(object sender, ITileLayer tileLayer)
        {
            CheckConnected();
            var (parameters, mode) = tileLayers.GetTileLayerParametersWithMode(tileLayer);
            microscope.InstrumentMode = mode;
            if (parameters is AcquisitionParametersTem tem)
            {
                var acquisition = Acquisition(mode);
                acquisition.CurrentCamera = tem.CameraName;
                acquisition.CurrentMagnification = tem.Magnification == null ? acquisition.CurrentMagnification
                    : new MagnificationTem(-1, tem.Magnification.Value, tem.MagnificationMode ?? acquisition.CurrentMagnification.MagnificationMode);
            }
            else if (parameters is AcquisitionParametersStem stem)
            {
                Hfw = stem.ScanFieldOfView ?? Hfw;
            }
            else
            {
                throw new InvalidOperationException($"{tileLayer.DisplayName} is not a tile set of the TEM plug-in.");
            }
        }

        public void ApplyMicroscopeSettings(ITileLayer tileLayer)
        {
            CheckConnected();
            if (tileLayer.HasAcquiredTiles)
            {
                throw new InvalidOperationException($"{tileLayer.DisplayName} has acquired tiles.");
            }

            var (parameters, mode) = tileLayers.GetTileLayerParametersWithMode(tileLayer);
            if (parameters is AcquisitionParametersTem tem)
            {
                var acquisition = Acquisition(mode);
                tem.CameraName = acquisition.CurrentCamera;
                tem.Magnification = acquisition.CurrentMagnification?.MagnificationValue;
                tem.MagnificationMode = acquisition.CurrentMagnification?.MagnificationMode;
            }
            else if (parameters is AcquisitionParametersStem stem)
            {
                stem.ScanFieldOfView = Hfw;
            }
            else
            {
                throw new InvalidOperationException($"{tileLayer.DisplayName} is not a tile set of the TEM plug-in.");
            }
        }

        private AcquisitionTem Acquisition(InstrumentMode mode) => (AcquisitionTem)(mode == InstrumentMode.Eftem ? microscope.AcquisitionEftem : microscope.AcquisitionTem);

        private void CheckConnected()
        {
            if (!microscope.IsConnected)
            {
                throw new InvalidOperationException("The microscope is not connected.");
            }
        }
    }
}

namespace Rendario.Applications.Common.Omp.Interface
{
    /// <summary>The instrument modes of the host's workflows.</summary>
    public enum InstrumentMode
    {
        CryoImaging,
        Eftem = CryoImaging,
        STEM,
    }
}
