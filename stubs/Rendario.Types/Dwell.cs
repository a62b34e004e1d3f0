// Stand-in for Rendario's dwell-time value: seconds inside, formatted with an SI prefix.
using System;
using System.Globalization;

namespace Rendario.Types
{
    public enum TimeUnit
    {
        Seconds,
    }

    public class Dwell
    {
        private static readonly (string Symbol, double Factor)[] Prefixes = { ("s", 1), ("ms", 1e-3), ("µs", 1e-6), ("ns", 1e-9) };

        public Dwell(double seconds)
            : this(seconds, TimeUnit.Seconds)
        {
        }

        /// <summary>Parses a time such as "2 ms"; a blank text is no time, shown as blank.</summary>
        public Dwell(string text)
        {
            var match = System.Text.RegularExpressions.Regex.Match(text ?? string.Empty, @"^\s*(\S+?)\s*(s|ms|us|µs|ns)?\s*$");
            if (string.IsNullOrWhiteSpace(text))
            {
                RawValue = double.NaN;
                return;
            }

            if (!match.Success)
            {
                throw new FormatException($"'{text}' is not a time.");
            }

            string unit = match.Groups[2].Success ? match.Groups[2].Value.Replace("us", "µs") : "s";
            RawValue = double.Parse(match.Groups[1].Value, NumberStyles.Float, CultureInfo.CurrentCulture) * Array.Find(Prefixes, p => p.Symbol == unit).Factor;
        }

        /// <param name="unit">The value's unit: seconds, the only one the callers use.</param>
        public Dwell(double value, TimeUnit unit)
        {
            RawValue = value;
        }

        /// <summary>Gets the time in seconds.</summary>
        public double RawValue { get; }

        public double GetValue(TimeUnit unit) => RawValue;

        public override string ToString() => ToString("0.###");

        public string ToString(string format)
        {
            if (double.IsNaN(RawValue))
            {
                return string.Empty;
            }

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
    }
}
