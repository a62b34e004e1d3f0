// Stand-in for Rendario's dwell-time value: seconds inside, formatted with an SI prefix.
using System;
using System.Globalization;

namespace Rendario.Types
{
    public enum TimeUnit
    {
        Seconds,
        Milliseconds,
        Microseconds,
    }

    public class Dwell
    {
        private static readonly (string Symbol, double Factor)[] Prefixes = { ("s", 1), ("ms", 1e-3), ("µs", 1e-6), ("ns", 1e-9) };

        public Dwell(double value, TimeUnit unit)
        {
            RawValue = value * Factor(unit);
        }

        /// <summary>Gets the time in seconds.</summary>
        public double RawValue { get; }

        public double GetValue(TimeUnit unit) => RawValue / Factor(unit);

        public override string ToString() => ToString("0.###");

        public string ToString(string format)
        {
            var prefix = Array.Find(Prefixes, p => Math.Abs(RawValue) >= p.Factor * 0.9995);
            if (prefix.Symbol == null)
            {
                prefix = RawValue == 0 ? Prefixes[0] : Prefixes[Prefixes.Length - 1];
            }

            return (RawValue / prefix.Factor).ToString(format, CultureInfo.CurrentCulture) + " " + prefix.Symbol;
        }

        public static bool operator <(Dwell a, Dwell b) => a.RawValue < b.RawValue;

        public static bool operator >(Dwell a, Dwell b) => a.RawValue > b.RawValue;

        public static bool operator <=(Dwell a, Dwell b) => a.RawValue <= b.RawValue;

        public static bool operator >=(Dwell a, Dwell b) => a.RawValue >= b.RawValue;

        private static double Factor(TimeUnit unit)
        {
            switch (unit)
            {
                case TimeUnit.Milliseconds: return 1e-3;
                case TimeUnit.Microseconds: return 1e-6;
                default: return 1;
            }
        }
    }
}
