// Stand-in for the plug-in back end's stitching results: holds, per tile layer, what its stitching found.
using System.Collections.Generic;
using Maps.Plugins.Interfaces;
using Rendario.Applications.Perseus.Base.Types;

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager
{
    public interface IStitchingService
    {
        Angle GetScanRotationOffset(ITileLayer tileLayer);

        double GetHfwCorrection(ITileLayer tileLayer);

        double GetMaxErrorMargin(ITileLayer tileLayer);

        int GetInvalidRegistrationCount(ITileLayer tileLayer);

        int GetValidRegistrationCount(ITileLayer tileLayer);

        double GetAverageRelativePositionDiffSize(ITileLayer tileLayer);
    }

    public class StitchingResult
    {
        public Angle ScanRotationOffset { get; set; }

        public double HfwCorrection { get; set; } = 1;

        /// <summary>Gets or sets the largest error of the correction, relative to the tile size.</summary>
        public double MaxErrorMargin { get; set; }

        public int InvalidRegistrationCount { get; set; }

        public int ValidRegistrationCount { get; set; }

        /// <summary>Gets or sets the average difference of the registered tile positions from the expected ones, relative to the tile size.</summary>
        public double AverageRelativePositionDiffSize { get; set; }
    }

    public class StitchingService : IStitchingService
    {
        public Dictionary<ITileLayer, StitchingResult> Results { get; } = new Dictionary<ITileLayer, StitchingResult>();

        public Angle GetScanRotationOffset(ITileLayer tileLayer) => Result(tileLayer).ScanRotationOffset;

        public double GetHfwCorrection(ITileLayer tileLayer) => Result(tileLayer).HfwCorrection;

        public double GetMaxErrorMargin(ITileLayer tileLayer) => Result(tileLayer).MaxErrorMargin;

        public int GetInvalidRegistrationCount(ITileLayer tileLayer) => Result(tileLayer).InvalidRegistrationCount;

        public int GetValidRegistrationCount(ITileLayer tileLayer) => Result(tileLayer).ValidRegistrationCount;

        public double GetAverageRelativePositionDiffSize(ITileLayer tileLayer) => Result(tileLayer).AverageRelativePositionDiffSize;

        private StitchingResult Result(ITileLayer tileLayer) => Results.TryGetValue(tileLayer, out var result) ? result : new StitchingResult();
    }
}
