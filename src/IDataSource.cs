using System;
using System.Collections.Generic;

namespace Syrofen.SCADA.Domain.Support
{
   /// <summary>
   /// Where signal readings come from; the caller hands it in.
   /// </summary>
   public interface IDataSource
   {
      ISignalValue ReadSignalValue(string signalName, DateTime time);

      IEnumerable<ISignalValue> ReadSignalValues(string signalName, DateTime start, DateTime stop);

      double TimeToleranceInSecondsForwards { get; }

      double TimeToleranceInSecondsBackwards { get; }
   }
}
