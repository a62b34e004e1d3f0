// Stand-in for Rendario's percentage value.
using System.Globalization;

namespace Rendario.Types
{
    public class Percentage
    {
        public static readonly Percentage Zero = new Percentage(0);

        public Percentage(double value)
        {
            RawValue = value;
        }

        /// <summary>Gets the value in percent.</summary>
        public double RawValue { get; }

        public static bool operator <(Percentage a, Percentage b) => a != null && b != null && a.RawValue < b.RawValue;

        public static bool operator >(Percentage a, Percentage b) => a != null && b != null && a.RawValue > b.RawValue;

        public override string ToString() => RawValue.ToString("0.#", CultureInfo.CurrentCulture) + " %";
    }
}
