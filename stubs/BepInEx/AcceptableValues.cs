// Stand-in for BepInEx's acceptable-value constraints (BepInEx.Configuration): AcceptableValueBase, the
// rule a config entry's value must follow, and AcceptableValueRange<T>, which keeps a value between a
// minimum and a maximum by clamping it.
using System;
using System.Globalization;

namespace BepInEx.Configuration
{
    /// <summary>A rule on the values of one setting type.</summary>
    public abstract class AcceptableValueBase
    {
        protected AcceptableValueBase(Type valueType)
        {
            if (valueType == null)
            {
                throw new ArgumentNullException(nameof(valueType));
            }
            ValueType = valueType;
        }

        /// <summary>The setting type this rule applies to.</summary>
        public Type ValueType { get; }

        /// <summary>The nearest acceptable value to the one given (the value itself when it is acceptable).</summary>
        public abstract object Clamp(object value);

        public abstract bool IsValid(object value);

        /// <summary>The comment line the config file shows for this rule, starting with "# ".</summary>
        public abstract string ToDescriptionString();
    }

    /// <summary>Accepts the values from MinValue to MaxValue, both included; clamps the others.</summary>
    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue) : base(typeof(T))
        {
            if (minValue == null)
            {
                throw new ArgumentNullException(nameof(minValue));
            }
            if (maxValue == null)
            {
                throw new ArgumentNullException(nameof(maxValue));
            }
            if (minValue.CompareTo(maxValue) > 0)
            {
                throw new ArgumentException("The minimum (" + minValue + ") is greater than the maximum (" + maxValue + ").");
            }
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public virtual T MinValue { get; }

        public virtual T MaxValue { get; }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0)
            {
                return MinValue;
            }
            if (MaxValue.CompareTo(value) < 0)
            {
                return MaxValue;
            }
            return value;
        }

        public override bool IsValid(object value)
        {
            return MinValue.CompareTo(value) <= 0 && MaxValue.CompareTo(value) >= 0;
        }

        public override string ToDescriptionString()
        {
            return "# Acceptable value range: From " + Format(MinValue) + " to " + Format(MaxValue);
        }

        private static string Format(T value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
