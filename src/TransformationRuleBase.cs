/*
 * Shared base for rules, holding the result a matching rule produces and a common
 * unhandled-operator message.
 */
namespace Syrofen.SCADA.Domain.Support
{
    public abstract class TransformationRuleBase
    {
        protected const string OPERATOR_NOT_HANDLED =
          "The relational operator passed to a constructor for a transformation rule was not handled.";

        public double ResultValue { get; protected set; }

        public TransformationRuleBase(double value)
        {
            this.ResultValue = value;
        }
    }
}
