// Stand-in for Perseus's scan resolution value type.
namespace Rendario.Applications.Perseus.Base.Types
{
    public struct ScanResolution
    {
        public ScanResolution(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }

        public static bool operator ==(ScanResolution a, ScanResolution b) => a.Width == b.Width && a.Height == b.Height;

        public static bool operator !=(ScanResolution a, ScanResolution b) => !(a == b);

        public override bool Equals(object obj) => obj is ScanResolution other && this == other;

        public override int GetHashCode() => (Width, Height).GetHashCode();

        public override string ToString() => $"{Width} x {Height}";
    }
}
