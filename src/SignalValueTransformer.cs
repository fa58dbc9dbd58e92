/*
 * Transforms a signal value with the first rule whose ApplyTransform returns true, writing that
 * rule's result into both RawValue and Value of the passed signal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Syrofen.SCADA.Domain.Support
{
   public partial class SignalValueTransformer : ISignalValueTransformer
   {
      public SignalValueTransformer(IList<ISignalRule> rules)
      {
         Rules = rules;
      }

      public double GetValue(ISignalValue signalValue)
      {
         try
         {
            ISignalRule rule = Rules.FirstOrDefault(r => r.ApplyTransform(signalValue));
            IsTransformationError = rule == null;
            if (IsTransformationError)
               return double.NaN;
            signalValue.RawValue = rule.ResultValue;
            signalValue.Value = rule.ResultValue;
            return signalValue.Value;
         }
         catch (Exception)
         {
            // A rule that throws also flags the error.
            IsTransformationError = true;
            return double.NaN;
         }
      }

      /// <summary>
      /// The flag reflects only the most recent GetValue call: it is true when no rule matched or a
      /// rule threw, and both cases return NaN.
      /// </summary>
      public bool IsTransformationError { get; private set; }

      internal IList<ISignalRule> Rules { get; private set; }
   }
}
