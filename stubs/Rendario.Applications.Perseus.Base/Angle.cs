// Stand-in for Perseus's angle value type: radians inside.
using System;

namespace Rendario.Applications.Perseus.Base.Types
{
    public struct Angle
    {
        private Angle(double radians)
        {
            Radians = radians;
        }

        public double Radians { get; }

        public double Degrees => Radians * 180 / Math.PI;

        public static Angle FromRadians(double radians) => new Angle(radians);

        public static Angle FromDegrees(double degrees) => new Angle(degrees * Math.PI / 180);

        public static Angle operator +(Angle a, Angle b) => new Angle(a.Radians + b.Radians);

        public override string ToString() => $"{Degrees:0.##} °";
    }
}
