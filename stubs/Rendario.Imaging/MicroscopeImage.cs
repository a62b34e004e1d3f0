// Stand-in for Rendario's shared microscope image: a raw image with its statistics and the microscope's state when it was taken.
using System.Linq;
using Rendario.Imaging;

namespace Rendario.SharedObjects
{
    public class StagePosition
    {
        /// <summary>Gets or sets the stage's alpha tilt in radians.</summary>
        public double A { get; set; }
    }

    public class StageData
    {
        public StagePosition Position { get; set; } = new StagePosition();
    }

    public class MicroscopeData
    {
        public StageData Stage { get; set; } = new StageData();
    }

    public class ImageStatistics
    {
        public int[] Histogram { get; set; }
    }

    public class MicroscopeImage
    {
        public MicroscopeImage(RawImage rawImage)
        {
            RawImage = rawImage;
            var histogram = new int[ushort.MaxValue + 1];
            foreach (var pixel in rawImage.Pixels)
            {
                histogram[pixel]++;
            }

            Statistics = new ImageStatistics { Histogram = histogram };
        }

        public MicroscopeImage(MicroscopeImage other)
        {
            RawImage = new RawImage(other.RawImage.Size.Width, other.RawImage.Size.Height, other.RawImage.Pixels.ToArray());
            Statistics = new ImageStatistics { Histogram = other.Statistics.Histogram.ToArray() };
            MicroscopeData = other.MicroscopeData;
            CustomData = other.CustomData;
        }

        public RawImage RawImage { get; }

        public ImageSize Size => RawImage.Size;

        public ImageStatistics Statistics { get; }

        public MicroscopeData MicroscopeData { get; set; } = new MicroscopeData();

        /// <summary>Gets or sets what the routine that took the image attached to it.</summary>
        public object CustomData { get; set; }
    }
}
