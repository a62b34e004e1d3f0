// Stand-in for the Maps host's conversions between Perseus's value types and Rendario's.
using Rendario.Applications.Perseus.Base.Types;

namespace Maps.Common.Extensions
{
    public static class BaseTypesConversions
    {
        public static Rendario.Types.Length ToRendarioType(this Length length) => new Rendario.Types.Length(length.Meters);

        public static Rendario.Types.Angle ToRendarioType(this Angle angle) => new Rendario.Types.Angle(angle.Radians, Rendario.Types.AngleUnit.Radians);

        /// <summary>Converts a fraction (such as a tile overlap) to a percentage.</summary>
        public static Rendario.Types.Percentage ToRendarioType(this double fraction) => new Rendario.Types.Percentage(fraction * 100);

        public static Angle ToBaseType(this Rendario.Types.Angle angle) => Angle.FromRadians(angle.RawValue);
    }
}

namespace Rendario.Applications.Perseus.Base.Types.Conversions
{
    /// <summary>The older name of the host's value-type conversions.</summary>
    public static class BaseTypesConversions
    {
        public static Rendario.Types.Length ToRendarioType(this Length length) => Maps.Common.Extensions.BaseTypesConversions.ToRendarioType(length);
    }
}
