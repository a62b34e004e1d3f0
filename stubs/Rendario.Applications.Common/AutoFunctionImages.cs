// Stand-in for the auto-function library's image messages, focus measurements, cross-correlation display data and unit helpers.
using System;
using Maps.Plugins.Interfaces.Services;
using Rendario.SharedObjects;

namespace Rendario.Applications.AutoFunctions.BusinessLogic.Tasks
{
    public class CommunicateImageEventArgs : EventArgs
    {
        public CommunicateImageEventArgs(MicroscopeImage image, string description)
        {
            Image = image;
            Description = description;
        }

        public MicroscopeImage Image { get; }

        /// <summary>Gets what the image is: "PositiveImage", "NegativeImage" or "CrossCorrelationImage".</summary>
        public string Description { get; }
    }

    /// <summary>One step of a STEM focus series: its defocus (meters) and the measured image quality.</summary>
    public class DefocusPoint
    {
        public int StepNumber { get; set; }

        public double MeasuredQuality { get; set; }

        public double Defocus { get; set; }
    }
}

namespace Rendario.Applications.Common.Types
{
    public static class UnitConversions
    {
        public static double ToMicro(this double value) => value * 1e6;

        public static double ToDegrees(this double radians) => radians * 180 / Math.PI;
    }

    public static class RangeComparer
    {
        /// <summary>Compares two values, taking values within a relative 1e-9 of each other as equal.</summary>
        public static int Compare(double a, double b) => Math.Abs(a - b) <= 1e-9 * Math.Max(Math.Abs(a), Math.Abs(b)) ? 0 : a.CompareTo(b);
    }
}

namespace Rendario.Applications.Common.Services
{
    /// <summary>The graphics drawn over a cross-correlation image.</summary>
    public class ImageGraphicData
    {
    }

    public interface ICrossCorrelationHelper
    {
        ImageGraphicData GetCorrelationData(object customData, MicroscopeImage negativeImage, MicroscopeImage positiveImage);
    }

    public interface ICrossCorrelationImageDataModel
    {
        MicroscopeImage MicroscopeImage { get; set; }

        ImageGraphicData ImageGraphicData { get; set; }

        void Reset();
    }

    public class CrossCorrelationImageDataModel : ICrossCorrelationImageDataModel
    {
        private readonly IDispatcherService dispatcherService;

        public CrossCorrelationImageDataModel(IDispatcherService dispatcherService)
        {
            this.dispatcherService = dispatcherService;
        }

        public MicroscopeImage MicroscopeImage { get; set; }

        public ImageGraphicData ImageGraphicData { get; set; }

        public void Reset() => dispatcherService.Invoke(() =>
        {
            MicroscopeImage = null;
            ImageGraphicData = null;
        });
    }
}
