// Stand-in for the Maps host's analytics (e.g. EDS) datasets attached to tile layers.
using System;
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
        /// <summary>Gets whether the tile layer has an analytics dataset: none has, as no analytics detector is attached here.</summary>
        public static bool IsAnalyticsAvailable(this ITileLayer tileLayer) => GetAnalyticsDataset(tileLayer) != null;

        public static AnalyticsDataset GetAnalyticsDataset(this ITileLayer tileLayer) => null;
    }
}
