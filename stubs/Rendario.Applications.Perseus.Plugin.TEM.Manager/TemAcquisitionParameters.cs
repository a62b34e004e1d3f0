// Stand-in for the plug-in back end's older acquisition parameters of TEM and STEM tile sets, its acquisition job and job check.
using System;
using Rendario.Applications.Perseus.Base.Interfaces;
using Rendario.Applications.Perseus.Base.Types;

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager
{
    public class TemAcquisitionParameters
    {
        public string CameraName { get; set; }

        public double Magnification { get; set; }

        public MagnificationModeTem MagnificationMode { get; set; }

        public ScanResolution Resolution { get; set; } = new ScanResolution(1024, 1024);

        /// <summary>Gets or sets the exposure time in seconds.</summary>
        public double ExposureTime { get; set; } = 1;

        public uint? SpotSize { get; set; }

        public double? IlluminatedArea { get; set; }

        public double? Intensity { get; set; }

        public double? Focus { get; set; }

        public double? Defocus { get; set; }

        public double? StageZ { get; set; }
    }

    public class StemAcquisitionParameters
    {
        public string ModeName { get; set; }

        public double FieldOfView { get; set; }

        public ScanResolution Resolution { get; set; }

        public double DwellTime { get; set; }

        public string DetectorName { get; set; }

        public double FrameTime { get; set; }

        public uint? SpotSize { get; set; }

        public double? CameraLength { get; set; }

        public double? Contrast { get; set; }

        public double? Brightness { get; set; }

        public double? Focus { get; set; }

        public double? Defocus { get; set; }

        public double? StageZ { get; set; }
    }

    /// <summary>The job that acquires a tile set's tiles.</summary>
    public class TemTileSetAcquistionJob : IJob
    {
        public Guid TileLayerGuid { get; set; }

        public string DisplayName { get; set; }

        /// <summary>Gets or sets the disk space the tiles need, in bytes.</summary>
        public long DataSpaceNeeded { get; set; }
    }

    public static class TemBackgroundTask
    {
        public static bool IsAcquistionJobRunning(IJobDirector jobDirector) => jobDirector.State == JobState.Running;
    }

    /// <summary>The older name of a TEM magnification.</summary>
    public class TemMagnification : MagnificationTem
    {
        public TemMagnification(int index, double magnificationValue, MagnificationModeTem magnificationMode)
            : base(index, magnificationValue, magnificationMode)
        {
        }
    }
}
