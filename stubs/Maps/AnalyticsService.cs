// Stand-in for the Maps host's analytics (e.g. EDS) datasets attached to tile layers.
using System;
using System.Runtime.CompilerServices;
using Maps.Plugins.Interfaces;

namespace Maps.Plugins.Services.AnalyticsService
{
    public class AnalyticsDataset
    {
        private bool isAcquisitionEnabled;

        public event EventHandler IsAcquisitionEnabledChanged;

        public bool IsAcquisitionEnabled
        {
            get => isAcquisitionEnabled;
            set
            {
                isAcquisitionEnabled = value;
                IsAcquisitionEnabledChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public static class AnalyticsService
    {
        private static readonly ConditionalWeakTable<ITileLayer, AnalyticsDataset> Datasets = new ConditionalWeakTable<ITileLayer, AnalyticsDataset>();

        public static void AttachAnalyticsDataset(this ITileLayer tileLayer, AnalyticsDataset dataset) => Datasets.Add(tileLayer, dataset);

        public static bool IsAnalyticsAvailable(this ITileLayer tileLayer) => Datasets.TryGetValue(tileLayer, out _);

        public static AnalyticsDataset GetAnalyticsDataset(this ITileLayer tileLayer) => Datasets.TryGetValue(tileLayer, out var dataset) ? dataset : null;
    }
}
