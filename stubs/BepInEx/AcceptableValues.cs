// Stand-in for BepInEx's acceptable-value constraints (BepInEx.Configuration): AcceptableValueBase, the
// rule a config entry's value must follow, and AcceptableValueRange<T>, which keeps a value between a
// minimum and a maximum by clamping it.
using System;
using System.Globalization;

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        /// <summary>The nearest acceptable value to the one given (the value itself when it is acceptable).</summary>
        public abstract object Clamp(object value);

        /// <summary>The comment line the config file shows for this rule.</summary>
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }

        public T MaxValue { get; }

        public override object Clamp(object value)
        {
            return MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
        }

        public override string ToDescriptionString()
        {
            return "# Acceptable value range: From " + Convert.ToString(MinValue, CultureInfo.InvariantCulture)
                + " to " + Convert.ToString(MaxValue, CultureInfo.InvariantCulture);
        }
    }
}
