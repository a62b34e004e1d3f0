// Stand-in for Rendario's imaging: raw images, the WPF renderer (a plain stand-in) and the calculation of display levels.
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Rendario.Imaging
{
    public struct ImageSize
    {
        public ImageSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }
    }

    /// <summary>A 16-bit gray image.</summary>
    public class RawImage
    {
        public RawImage(int width, int height, ushort[] pixels)
        {
            Size = new ImageSize(width, height);
            Pixels = pixels;
        }

        public ImageSize Size { get; }

        public ushort[] Pixels { get; }
    }
}

namespace Rendario.Imaging.Wpf
{
    /// <summary>How outliers are left out when display levels are set automatically.</summary>
    public class AutoLevelsOption
    {
        public static readonly AutoLevelsOption Default = new AutoLevelsOption { BlackLevelOutlierFraction = 0.001, WhiteLevelOutlierFraction = 0.001 };

        public double BlackLevelOutlierFraction { get; private set; }

        public double WhiteLevelOutlierFraction { get; private set; }
    }

    public struct ImageLevels
    {
        public ImageLevels(double blackLevel, double whiteLevel, double gammaLevel)
        {
            BlackLevel = blackLevel;
            WhiteLevel = whiteLevel;
            GammaLevel = gammaLevel;
        }

        public double BlackLevel { get; }

        public double WhiteLevel { get; }

        public double GammaLevel { get; }
    }

    public static class ImageLevelsCalculator
    {
        /// <summary>
        /// Gets the levels that leave the given fractions of the image's pixels below black and above white.
        /// </summary>
        public static ImageLevels CalculateLevels(double blackLevelOutlierFraction, double whiteLevelOutlierFraction, int[] histogram, double width, double height, double gamma)
        {
            double pixels = width * height;
            int black = 0;
            for (long count = 0; black < histogram.Length - 1 && (count += histogram[black]) <= blackLevelOutlierFraction * pixels; black++)
            {
            }

            int white = histogram.Length - 1;
            for (long count = 0; white > black && (count += histogram[white]) <= whiteLevelOutlierFraction * pixels; white--)
            {
            }

            return new ImageLevels(black, Math.Max(white, black + 1), gamma);
        }
    }

    /// <summary>Shows a raw image in a WPF bitmap with black level, white level and gamma (a plain stand-in: it keeps the image and levels).</summary>
    public class RawImageRenderer
    {
        public RawImageRenderer(int width, int height)
        {
            Resize(new System.Windows.Size(width, height));
        }

        public WriteableBitmap Image { get; private set; }

        public RawImage RawImage { get; private set; }

        public double BlackLevel { get; set; }

        public double WhiteLevel { get; set; } = ushort.MaxValue;

        public double Gamma { get; set; } = 1;

        public void Resize(System.Windows.Size size) => Image = new WriteableBitmap((int)size.Width, (int)size.Height, 96, 96, PixelFormats.Gray16, null);

        public void Connect(RawImage rawImage) => RawImage = rawImage;
    }
}
