// Stand-in for the Maps host's conversions between Perseus's value types and Rendario's.
using Rendario.Applications.Perseus.Base.Types;

namespace Maps.Common.Extensions
{
    public static class BaseTypesConversions
    {
        public static Rendario.Types.Length ToRendarioType(this Length length) => new Rendario.Types.Length(length.Meters);

        public static Rendario.Types.Angle ToRendarioType(this Angle angle) => new Rendario.Types.Angle(angle.Radians, Rendario.Types.AngleUnit.Radians);

        public static Angle ToBaseType(this Rendario.Types.Angle angle) => Angle.FromRadians(angle.RawValue);
    }
}
