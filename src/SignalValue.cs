using System;

namespace Syrofen.SCADA.Domain.Support
{
   public enum SignalValueQuality
   {
      None,
      Good
   }

   /// <summary>
   /// One reading of a signal: its parsed value and the raw value it was read as.
   /// </summary>
   public interface ISignalValue
   {
      DateTime TimeStamp { get; }

      double Value { get; set; }

      object RawValue { get; set; }
   }

   public class SignalValue : ISignalValue
   {
      public SignalValue(object rawValue, double value, DateTime timeStamp)
      {
         RawValue = rawValue;
         Value = value;
         TimeStamp = timeStamp;
      }

      /// <summary>
      /// The bad reading, whose Value is NaN; a new one each time, as a reading can be changed.
      /// </summary>
      public static ISignalValue None => new SignalValue(null, double.NaN, DateTime.MinValue);

      public DateTime TimeStamp { get; }

      public double Value { get; set; }

      public object RawValue { get; set; }
   }

   public class DoubleSignalValue : SignalValue
   {
      public DoubleSignalValue(double value, DateTime timeStamp) : base(value, value, timeStamp) { }
   }
}
