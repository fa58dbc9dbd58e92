/*
 * Rule that matches a signal's raw value against a fixed text value, or matches everything when
 * built with Default.
 */
using System;
using System.Globalization;

namespace Syrofen.SCADA.Domain.Support
{
    public class SubstituteRule : TransformationRuleBase, ISignalRule
    {
        public SubstituteRule(
          RelationalOperator relationalOperator,
          object sourceValue,
          double result)
          : base(result)
        {
            this.SourceValue = sourceValue;
            // Only Default and Equal are accepted; any other operator throws
            // InvalidOperationException.
            switch (relationalOperator)
            {
                case RelationalOperator.Default:
                    this.CompareValue = new Predicate<object>(this.IsDefault);
                    break;
                case RelationalOperator.Equal:
                    this.CompareValue = new Predicate<object>(this.IsEqual);
                    break;
                default:
                    throw new InvalidOperationException(OPERATOR_NOT_HANDLED);
            }
        }

        /// <summary>
        /// Catch-all rule with no source value that always matches.
        /// </summary>
        public SubstituteRule(double result) : this(RelationalOperator.Default, null, result) { }

        private Predicate<object> CompareValue { get; set; }

        private object SourceValue { get; set; }

        /// <summary>
        /// Compares RawValue, not the numeric Value that ThresholdRule uses.
        /// </summary>
        public bool ApplyTransform(ISignalValue signalValue)
        {
            return this.CompareValue(signalValue.RawValue);
        }

        /// <summary>
        /// Both sides become invariant-culture strings, trimmed and compared ignoring case, so a
        /// source of "on" matches a raw value of " ON ".
        /// </summary>
        private bool IsEqual(object value)
        {
            return string.Compare(
              Convert.ToString(this.SourceValue, CultureInfo.InvariantCulture).Trim(),
              Convert.ToString(value, CultureInfo.InvariantCulture).Trim(),
              true) == 0;
        }

        private bool IsDefault(object value)
        {
            return true;
        }
    }
}
