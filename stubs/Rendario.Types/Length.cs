// Stand-in for Rendario's length value: meters inside, formatted and parsed with an SI prefix.
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Rendario.Types
{
    public enum LinearUnit
    {
        Meters,
    }

    public class Length
    {
        private static readonly (string Symbol, double Factor)[] Prefixes = { ("m", 1), ("mm", 1e-3), ("µm", 1e-6), ("nm", 1e-9), ("pm", 1e-12) };

        public Length(double meters)
        {
            RawValue = meters;
        }

        /// <param name="unit">The value's unit: meters, the only one the callers use.</param>
        public Length(double value, LinearUnit unit)
        {
            RawValue = value;
        }

        public Length(string text)
        {
            var match = Regex.Match(text ?? string.Empty, @"^\s*(\S+?)\s*(m|mm|um|µm|nm|pm)?\s*$");
            if (!match.Success)
            {
                throw new FormatException($"'{text}' is not a length.");
            }

            string unit = match.Groups[2].Success ? match.Groups[2].Value.Replace("um", "µm") : "m";
            RawValue = double.Parse(match.Groups[1].Value, NumberStyles.Float, CultureInfo.CurrentCulture) * Array.Find(Prefixes, p => p.Symbol == unit).Factor;
        }

        public double RawValue { get; }

        public double GetValue(LinearUnit unit) => RawValue;

        public override string ToString() => ToString("0.###");

        public string ToString(string format)
        {
            var prefix = Array.Find(Prefixes, p => Math.Abs(RawValue) >= p.Factor * 0.9995) ;
            if (prefix.Symbol == null)
            {
                prefix = RawValue == 0 ? Prefixes[0] : Prefixes[Prefixes.Length - 1];
            }

            return (RawValue / prefix.Factor).ToString(format, CultureInfo.CurrentCulture) + " " + prefix.Symbol;
        }

        public static Length operator *(double factor, Length length) => new Length(factor * length.RawValue);

        public static Length operator *(Length length, double factor) => new Length(factor * length.RawValue);

        public static Length operator /(Length length, double divisor) => new Length(length.RawValue / divisor);

        public static Length operator -(Length a, Length b) => new Length(a.RawValue - b.RawValue);

        public static bool operator <=(Length a, Length b) => a.RawValue <= b.RawValue;

        public static bool operator >=(Length a, Length b) => a.RawValue >= b.RawValue;
    }
}

namespace Rendario.Types
{
    /// <summary>A width and a height.</summary>
    public class SizeLength
    {
        public SizeLength(Length width, Length height)
        {
            Width = width;
            Height = height;
        }

        public Length Width { get; }

        public Length Height { get; }

        public override string ToString() => $"{Width} x {Height}";
    }
}
