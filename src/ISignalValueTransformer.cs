/*
 * Maps a signal value to a double and exposes an IsTransformationError flag.
 */
namespace Syrofen.SCADA.Domain.Support
{
    public interface ISignalValueTransformer
    {
        double GetValue(ISignalValue signalValue);

        bool IsTransformationError { get; }
    }
}
