/*
 * Builds an in-memory source of two flow signals, parses a formula that subtracts one from the
 * other, and prints the derived signal at one time and over an hour. The parsed data, a formula
 * handler and the source all go into the hydrater, and that same handler is then validated against
 * the source's signal names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syrofen.SCADA.Domain.Support;

namespace Example
{
   /// <summary>
   /// Two flow signals, sampled at different times, held in memory.
   /// </summary>
   class MemoryDataSource : IDataSource
   {
      /// <summary>
      /// Readings per signal name, kept in time order so that LastOrDefault finds the latest one at
      /// or before a time; an unknown name makes both read methods throw from the dictionary
      /// indexer.
      /// </summary>
      public Dictionary<string, List<ISignalValue>> Signals { get; } = new Dictionary<string, List<ISignalValue>>();

      /// <summary>
      /// The last reading at or before the time.
      /// </summary>
      public ISignalValue ReadSignalValue(string signalName, DateTime time) =>
         Signals[signalName].LastOrDefault(v => v.TimeStamp <= time) ?? SignalValue.None;

      public IEnumerable<ISignalValue> ReadSignalValues(string signalName, DateTime start, DateTime stop) =>
         Signals[signalName].Where(v => v.TimeStamp >= start && v.TimeStamp <= stop);

      /// <summary>
      /// 600 seconds is ten minutes each way.
      /// </summary>
      public double TimeToleranceInSecondsForwards => 600;

      public double TimeToleranceInSecondsBackwards => 600;
   }

   static class Program
   {
      static void Main()
      {
         DateTime start = new DateTime(2026, 12, 1, 10, 0, 0);
         MemoryDataSource dataSource = new MemoryDataSource();
         // Flow In reads 100 to 140 every 15 minutes from the start, and Flow Out reads 90 to 110
         // five minutes later each step, so the last readings at minute 20 are 110 and 95.
         dataSource.Signals["Flow In"] = Enumerable.Range(0, 5)
            .Select(i => (ISignalValue)new DoubleSignalValue(100 + 10 * i, start.AddMinutes(15 * i))).ToList();
         dataSource.Signals["Flow Out"] = Enumerable.Range(0, 5)
            .Select(i => (ISignalValue)new DoubleSignalValue(90 + 5 * i, start.AddMinutes(15 * i + 5))).ToList();

         const string formula = "<Flow In> - <Flow Out>";
         IFormulaExpressionData data = new ExpressionParser().ParseExpression(formula);
         Console.WriteLine($"{formula} parsed as {data.Expression}");

         ECFormulaHandler handler = new ECFormulaHandler();
         DerivedSignalHydrater hydrater = new DerivedSignalHydrater("Net Flow", data, handler, dataSource);
         // ContainsKey as a method group tells Validate which signal names exist.
         bool valid = handler.Validate(out string message, dataSource.Signals.ContainsKey);
         Console.WriteLine(valid ? "The formula is valid." : message);

         Console.WriteLine($"{hydrater.SignalName} at {start.AddMinutes(20):t}: {hydrater.GetValue(start.AddMinutes(20)).Value}");
         foreach (ISignalValue value in hydrater.GetValues(start, start.AddHours(1)))
            Console.WriteLine($"{hydrater.SignalName} at {value.TimeStamp:t}: {value.Value}");
      }
   }
}
