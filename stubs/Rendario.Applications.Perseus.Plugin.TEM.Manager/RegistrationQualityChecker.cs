// Stand-in for the plug-in back end's check of a stitched tile set's registration quality before it becomes a tiling correction.
using System.Collections.Generic;
using Maps.Plugins.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager
{
    public interface IRegistrationQuality
    {
        IReadOnlyList<string> Warnings { get; }
    }

    public class RegistrationQuality : IRegistrationQuality
    {
        public RegistrationQuality(IReadOnlyList<string> warnings)
        {
            Warnings = warnings;
        }

        public IReadOnlyList<string> Warnings { get; }
    }

    public class RegistrationQualityChecker
    {
        private readonly List<string> warnings = new List<string>();

        public void Reset() => warnings.Clear();

        public RegistrationQualityChecker CheckInvalidRegistrationCount(int invalidRegistrations) =>
            Check(invalidRegistrations == 0, $"{invalidRegistrations} tile overlaps could not be registered.");

        public RegistrationQualityChecker CheckTileSetOverlapSize(ITileLayer tileLayer) =>
            Check(tileLayer.HorizontalOverlap >= 0.1 && tileLayer.VerticalOverlap >= 0.1, "The tile overlap is below 10%.");

        public RegistrationQualityChecker CheckTileSetDimensions(ITileLayer tileLayer) =>
            Check(tileLayer.Columns >= 3 && tileLayer.Rows >= 3, "The tile set is smaller than 3 x 3 tiles.");

        public RegistrationQualityChecker CheckCorrectionErrorMargin(ITileLayer tileLayer, double maxErrorMargin) =>
            Check(maxErrorMargin <= 0.01, $"The correction's error margin is {maxErrorMargin:P1} of a tile.");

        public RegistrationQualityChecker CheckTilingErrorSize(ITileLayer tileLayer, double averageRelativePositionDiffSize) =>
            Check(averageRelativePositionDiffSize <= 0.05, $"The tiles lie {averageRelativePositionDiffSize:P1} of a tile away from their positions on average.");

        public RegistrationQuality GetResult() => new RegistrationQuality(warnings.ToArray());

        private RegistrationQualityChecker Check(bool passed, string warning)
        {
            if (!passed)
            {
                warnings.Add(warning);
            }

            return this;
        }
    }
}
