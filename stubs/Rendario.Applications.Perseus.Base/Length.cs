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

        public double Micrometers => Meters * 1e6;

        public static Length FromMeters(double meters) => new Length(meters);

        public static Length FromMicrometers(double micrometers) => new Length(micrometers * 1e-6);
    }
}
