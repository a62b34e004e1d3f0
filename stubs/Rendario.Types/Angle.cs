// Stand-in for Rendario's angle value: radians inside.
using System;
using System.Globalization;

namespace Rendario.Types
{
    public enum AngleUnit
    {
        Radians,
        Degrees,
    }

    public class Angle
    {
        public Angle(double value, AngleUnit unit)
        {
            RawValue = unit == AngleUnit.Degrees ? value * Math.PI / 180 : value;
        }

        public double RawValue { get; }

        public double GetValue(AngleUnit unit) => unit == AngleUnit.Degrees ? RawValue * 180 / Math.PI : RawValue;

        public override string ToString() => GetValue(AngleUnit.Degrees).ToString("0.##", CultureInfo.CurrentCulture) + " °";
    }
}
