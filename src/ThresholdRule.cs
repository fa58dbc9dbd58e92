/*
 * Rule that compares a signal's numeric Value with a fixed threshold using the chosen relational
 * operator, or matches everything when built with Default.
 */
using System;

namespace Syrofen.SCADA.Domain.Support
{
    public class ThresholdRule : TransformationRuleBase, ISignalRule
    {
        public ThresholdRule(
          RelationalOperator relationalOperator,
          double threshold,
          double result)
          : base(result)
        {
            this.Threshold = threshold;
            // The comparison is bound once here, so ApplyTransform only invokes the stored
            // predicate. An operator value outside the enum throws.
            switch (relationalOperator)
            {
                case RelationalOperator.Default:
                    this.CompareThreshold = new Predicate<double>(this.IsDefault);
                    break;
                case RelationalOperator.Equal:
                    this.CompareThreshold = new Predicate<double>(this.IsEqual);
                    break;
                case RelationalOperator.NotEqual:
                    this.CompareThreshold = new Predicate<double>(this.IsNotEqual);
                    break;
                case RelationalOperator.Greater:
                    this.CompareThreshold = new Predicate<double>(this.IsGreater);
                    break;
                case RelationalOperator.GreaterOrEqual:
                    this.CompareThreshold = new Predicate<double>(this.IsGreaterOrEqual);
                    break;
                case RelationalOperator.Less:
                    this.CompareThreshold = new Predicate<double>(this.IsLess);
                    break;
                case RelationalOperator.LessOrEqual:
                    this.CompareThreshold = new Predicate<double>(this.IsLessOrEqual);
                    break;
                default:
                    throw new InvalidOperationException(OPERATOR_NOT_HANDLED);
            }
        }

        /// <summary>
        /// Catch-all rule; its 0.0 threshold is never read because the Default predicate ignores
        /// it.
        /// </summary>
        public ThresholdRule(double result) : this(RelationalOperator.Default, 0.0, result) { }

        private Predicate<double> CompareThreshold { get; set; }

        private double Threshold { get; set; }

        /// <summary>
        /// Uses Value, not RawValue. With threshold 5 and Greater, 5.1 matches and 5.0 does not.
        /// </summary>
        public bool ApplyTransform(ISignalValue signalValue)
        {
            return this.CompareThreshold(signalValue.Value);
        }

        /// <summary>
        /// Strict comparison: with threshold 5, a value of 5 fails Less but passes LessOrEqual.
        /// </summary>
        private bool IsLess(double value)
        {
            return value < this.Threshold;
        }

        private bool IsLessOrEqual(double value)
        {
            return value <= this.Threshold;
        }

        private bool IsGreater(double value)
        {
            return value > this.Threshold;
        }

        private bool IsGreaterOrEqual(double value)
        {
            return value >= this.Threshold;
        }

        /// <summary>
        /// Exact floating-point equality, so 0.1 + 0.2 does not match a threshold of 0.3.
        /// </summary>
        private bool IsEqual(double value)
        {
            return value == this.Threshold;
        }

        /// <summary>
        /// A NaN value matches NotEqual but fails Equal and every ordered comparison.
        /// </summary>
        private bool IsNotEqual(double value)
        {
            return value != this.Threshold;
        }

        /// <summary>
        /// Ignores the value and always returns true.
        /// </summary>
        private bool IsDefault(double value)
        {
            return true;
        }
    }
}
