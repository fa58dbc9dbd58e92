using System;
using System.Collections.Generic;

namespace Syrofen.SCADA.Domain.Support
{
    /// <summary>
    /// Evaluates rules in order; the first match wins.
    /// </summary>
    internal class SignalValueTransformer : ISignalValueTransformer
    {
        private IEnumerable<ISignalRule> _rules;

        public SignalValueTransformer(IEnumerable<ISignalRule> rules)
        {
            this._rules = rules;
        }

        public double GetValue(ISignalValue signalValue)
        {
            try
            {
                foreach (ISignalRule rule in _rules)
                {
                    // When no rule matches, the value stays untouched and no error is flagged.
                    if (rule.ApplyTransform(signalValue))
                    {
                        // Both raw and parsed values are overwritten, so a second call sees the
                        // substituted value, not the original reading.
                        signalValue.RawValue = rule.ResultValue;
                        signalValue.Value = rule.ResultValue;
                        break;
                    }
                }
                this.IsTransformationError = false;
            }
            catch (Exception)
            {
                this.IsTransformationError = true;
            }
            return signalValue.Value;
        }

        public bool IsTransformationError { get; private set; }
    }
}
