/*
 * Adds a constructor that copies any rule sequence into a list and forwards it to the list-taking
 * constructor.
 */
using System.Collections.Generic;
using System.Linq;

namespace Syrofen.SCADA.Domain.Support
{
    public partial class SignalValueTransformer : ISignalValueTransformer
    {
        public SignalValueTransformer(IEnumerable<ISignalRule> rules) : this(rules.ToList())
        {
        }
    }
}
