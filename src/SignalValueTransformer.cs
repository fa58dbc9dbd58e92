using System.Collections.Generic;
using System.Linq;

namespace Syrofen.SCADA.Domain.Support
{
   public class SignalValueTransformer : ISignalValueTransformer
   {
      public SignalValueTransformer(IList<ISignalRule> rules)
      {
         Rules = rules;
      }

      public double GetValue(ISignalValue signalValue)
      {
         // The first rule that accepts the value is used, so the order of the rules sets their
         // priority.
         ISignalRule rule = Rules.FirstOrDefault(r => r.ApplyTransform(signalValue));
         // No matching rule gives NaN and sets the error flag, which is overwritten by each call.
         IsTransformationError = rule == null;
         return IsTransformationError ? double.NaN : rule.ResultValue;
      }

      public bool IsTransformationError { get; private set; }

      internal IList<ISignalRule> Rules { get; private set; }
   }
}
