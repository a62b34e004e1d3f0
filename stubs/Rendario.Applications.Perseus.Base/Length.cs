// Stand-in for Perseus's length value type: meters inside.
namespace Rendario.Applications.Perseus.Base.Types
{
    public struct Length
    {
        private Length(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Length FromMeters(double meters) => new Length(meters);
    }
}
