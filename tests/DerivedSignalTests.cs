/*
 * Tests formula parsing, calculation and validation, and the building of derived values from
 * signal samples matched in time. Samples sit at minute offsets from one reference time, and the
 * tolerances are 30 minutes unless a test passes its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syrofen.SCADA.Domain.Support;
using Xunit;

namespace Syrofen.SCADA.Domain.Support.Tests
{
   public class DerivedSignalTests
   {
      static readonly DateTime T0 = new DateTime(2026, 1, 1, 10, 0, 0);

      /// <summary>
      /// Unlike a last-at-or-before lookup, ReadSignalValue here finds only a reading at exactly
      /// the given time and gives the NaN reading otherwise.
      /// </summary>
      class MemoryDataSource : IDataSource
      {
         public Dictionary<string, List<ISignalValue>> Signals { get; } = new Dictionary<string, List<ISignalValue>>();

         public ISignalValue ReadSignalValue(string signalName, DateTime time) =>
            Signals[signalName].FirstOrDefault(v => v.TimeStamp == time) ?? SignalValue.None;

         public IEnumerable<ISignalValue> ReadSignalValues(string signalName, DateTime start, DateTime stop) =>
            Signals[signalName].Where(v => v.TimeStamp >= start && v.TimeStamp <= stop);

         /// <summary>
         /// 1800 seconds is the 30-minute tolerance that the range test's expectations count on.
         /// </summary>
         public double TimeToleranceInSecondsForwards => 1800;

         public double TimeToleranceInSecondsBackwards => 1800;
      }

      /// <summary>
      /// Turns (minutes, value) pairs into double readings, in the order given.
      /// </summary>
      static List<ISignalValue> Samples(params (double Minutes, double Value)[] samples) =>
         samples.Select(s => (ISignalValue)new DoubleSignalValue(s.Value, T0.AddMinutes(s.Minutes))).ToList();

      /// <summary>
      /// Parses the formula and compiles it into a fresh handler, the order in which Validate and
      /// CalculateSignalValue are used below.
      /// </summary>
      static ECFormulaHandler Compile(string formula)
      {
         ECFormulaHandler handler = new ECFormulaHandler();
         handler.CompileFormula(new ExpressionParser().ParseExpression(formula));
         return handler;
      }

      [Fact]
      public void ParsingGivesARepeatedSignalOneParameter()
      {
         IFormulaExpressionData data = new ExpressionParser().ParseExpression("<Flow In> - <Flow Out> / <Flow In>");

         // Each signal gets one parameter, numbered by first appearance, so the second <Flow In>
         // becomes P0 again.
         Assert.Equal("P0 - P1 / P0", data.Expression);
         Assert.Equal(new[] { "P0:Flow In", "P1:Flow Out" }, data.Parameters.Select(p => p.ParameterName + ":" + p.SignalName));
      }

      [Fact]
      public void CompiledFormulaIsCalculatedFromParameterValues()
      {
         ECFormulaHandler handler = Compile("Math.Max(<Head>, <Flow>) - <Flow> * 2");

         // Head is P0 and Flow is P1: Math.Max(10, 3) - 3 * 2 = 4, and Math.Max(1, 3) - 3 * 2 =
         // -3.
         Assert.Equal(4.0, handler.CalculateSignalValue(new IDerivedSignalFormulaParameterValue[] { new ParameterValue("P0", 10), new ParameterValue("P1", 3) }));
         Assert.Equal(-3.0, handler.CalculateSignalValue(new IDerivedSignalFormulaParameterValue[] { new ParameterValue("P0", 1), new ParameterValue("P1", 3) }));
         // An evaluation that fails is no number, not 0.
         Assert.Equal(double.NaN, Compile("(int)<Head> / (int)<Flow>").CalculateSignalValue(new IDerivedSignalFormulaParameterValue[] { new ParameterValue("P0", 1), new ParameterValue("P1", 0) }));
      }

      [Fact]
      public void ValidationReportsUnknownSignalsAndFailedEvaluation()
      {
         Func<string, bool> known = name => name == "Head" || name == "Flow";

         // With all signals known, Validate returns true and an empty message.
         Assert.True(Compile("<Head> / <Flow>").Validate(out string message, known));
         Assert.Equal(string.Empty, message);

         // Unknown names follow the fixed prefix, joined by a comma and a space in formula order.
         Assert.False(Compile("<Head> + <Ghost> + <Spook>").Validate(out message, known));
         Assert.Equal("The formula is not valid: These signals do not exist: Ghost, Spook", message);

         // A formula that does not parse also fails; only its prefix is checked.
         Assert.False(Compile("<Head> +* <Flow>").Validate(out message, known));
         Assert.StartsWith("The formula is not valid: ", message);

         // P1 is part of P10, and each must still be read as itself.
         Assert.True(Compile(string.Join(" + ", Enumerable.Range(0, 11).Select(i => "<S" + i + ">"))).Validate(out message, name => true), message);
      }

      [Fact]
      public void ValueAtOneTimeIsCalculatedFromTheReadingsAtThatTime()
      {
         MemoryDataSource source = new MemoryDataSource();
         source.Signals["Head"] = Samples((0, 5), (60, 7));
         source.Signals["Flow"] = Samples((0, 2), (60, 4));
         DerivedSignalHydrater hydrater = new DerivedSignalHydrater("Sum", new ExpressionParser().ParseExpression("<Head> * <Flow>"), new ECFormulaHandler(), source);

         // Both signals have samples at minute 60, so the value is 7 * 4 = 28, stamped with the
         // requested time.
         ISignalValue value = hydrater.GetValue(T0.AddMinutes(60));

         Assert.Equal(28.0, value.Value);
         Assert.Equal(T0.AddMinutes(60), value.TimeStamp);
      }

      [Fact]
      public void ValuesOverARangeMatchTheSeriesInTime()
      {
         MemoryDataSource source = new MemoryDataSource();
         source.Signals["Head"] = Samples((0, 10), (60, 20), (120, 30));
         source.Signals["Flow"] = Samples((10, 1), (80, 2));
         DerivedSignalHydrater hydrater = new DerivedSignalHydrater("Diff", new ExpressionParser().ParseExpression("<Head> - <Flow>"), new ECFormulaHandler(), source);

         List<ISignalValue> values = hydrater.GetValues(T0, T0.AddMinutes(120)).ToList();

         // The time stamps are the union of both series' sample times. At 60, Flow's sample at 80
         // is 20 minutes away against 50 for the one at 10, so 20 - 2 = 18; at 80, Head's sample
         // at 60 is nearer than the one at 120, again 20 - 2.
         Assert.Equal(new[] { 0.0, 10, 60, 80, 120 }, values.Select(v => (v.TimeStamp - T0).TotalMinutes));
         // Flow at 120 is 40 minutes past its last sample, beyond the 30-minute tolerance.
         Assert.Equal(new[] { 9.0, 9, 18, 18, double.NaN }, values.Select(v => v.Value));

         // A series of one sample still matches it within tolerance.
         source.Signals["Level"] = Samples((50, 5));
         hydrater = new DerivedSignalHydrater("Drop", new ExpressionParser().ParseExpression("<Head> - <Level>"), new ECFormulaHandler(), source);
         // Times are 0, 50, 60 and 120: Level's only sample lies 50 minutes from 0 and 70 from
         // 120, both past tolerance, while at 50 Head takes its nearer sample at 60, so 20 - 5 =
         // 15.
         Assert.Equal(new[] { double.NaN, 15, 15, double.NaN }, hydrater.GetValues(T0, T0.AddMinutes(120)).Select(v => v.Value));
      }

      [Fact]
      public void SingleSeriesPassesEachSampleThrough()
      {
         SignalValueSeriesSet set = new SignalValueSeriesSet();
         set.AddSeries(new SignalValueSeries(new ExpressionData.ParamData("P0", "A"), Samples((0, 1), (7, 2))));

         // Even with zero tolerances, each sample yields one set at its own time.
         List<ParameterValsAtTime> sets = set.ParametersOverTime(0, 0).ToList();

         Assert.Equal(new[] { T0, T0.AddMinutes(7) }, sets.Select(s => s.ReferenceTime));
         Assert.Equal(new[] { 1.0, 2 }, sets.Select(s => s.PVals.Single().Value));
      }

      [Theory]
      [InlineData(40, 1, 1, 2)]         // the nearer neighbour
      [InlineData(30, 1, 1, 1)]         // a tie goes to the earlier
      [InlineData(20, 0.25, 1, 2)]      // only the later is within tolerance
      [InlineData(30, 0.25, 0.25, double.NaN)]
      [InlineData(-20, 1, 0.5, 1)]      // before the first, within the forward tolerance
      [InlineData(-40, 1, 0.5, double.NaN)]
      [InlineData(80, 0.5, 1, 2)]       // after the last, within the back tolerance
      [InlineData(100, 0.5, 1, double.NaN)]
      public void SeriesIteratorPicksTheSampleWithinTolerance(double minutes, double backHours, double forwardHours, double expected)
      {
         // Samples are 1 at minute 0 and 2 at minute 60; the tolerances here are in hours, so 0.25
         // is 15 minutes and 0.5 is 30.
         SeriesIterator iterator = new SeriesIterator(new ExpressionData.ParamData("P0", "A"), Samples((0, 1), (60, 2)), backHours, forwardHours);

         Assert.Equal(expected, iterator.NextBestSignalForDateTime(T0.AddMinutes(minutes)).Value);
      }

      [Fact]
      public void AggregateQualityIsGoodOnlyWithoutNaN()
      {
         // Good for the values 1 and 2, None once one of them is NaN.
         Assert.Equal(SignalValueQuality.Good, new ParameterValsAtTime(T0, new IDerivedSignalFormulaParameterValue[] { new ParameterValue("P0", 1), new ParameterValue("P1", 2) }).GetAggregateQuality());
         Assert.Equal(SignalValueQuality.None, new ParameterValsAtTime(T0, new IDerivedSignalFormulaParameterValue[] { new ParameterValue("P0", 1), new ParameterValue("P1", double.NaN) }).GetAggregateQuality());
      }
   }
}
