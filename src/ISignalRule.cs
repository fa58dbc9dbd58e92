/*
 * ApplyTransform reports whether a signal value matches; ResultValue is the rule's configured
 * output.
 */
namespace Syrofen.SCADA.Domain.Support
{
    public interface ISignalRule
    {
        bool ApplyTransform(ISignalValue value);

        double ResultValue { get; }
    }
}
