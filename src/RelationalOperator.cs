/*
 * Comparison used by a rule; Default matches every value unconditionally.
 */
namespace Syrofen.SCADA.Domain.Support
{
    public enum RelationalOperator
    {
        Equal,
        NotEqual,
        Less,
        LessOrEqual,
        Greater,
        GreaterOrEqual,
        Default
    }
}
