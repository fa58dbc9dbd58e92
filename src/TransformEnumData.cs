/*
 * Enumerations read from stored transform rows: the rule kind, the target element type, and the
 * status values used as rule results.
 */
namespace Syrofen.SCADA.Domain.Support
{
    public enum TransformType
    {
        NoTransform,
        ThresholdTransform,
        SubstituteTransform,
        ChangeRateTransform
    }

    public enum TransformTargetElementType
    {
        Pipe = 68,
        Pump = 59,
        Valve = 58,
        Tank = 312,
    }

    public enum TransformPipeStatus
    {
        Open,
        Closed,
    }

    public enum TransformPumpStatus
    {
        PumpOn,
        PumpOff,
    }

    /// <summary>
    /// Rows with Inactive are filtered out when building a GPVStatus transformer.
    /// </summary>
    public enum TransformValveStatus
    {
        Active,
        Inactive,
        Closed,
    }

    public enum TransformTankStatus
    {
        Empty,
        Emptying,
        Filling,
        Full,
        Stagnant,
    }
}
