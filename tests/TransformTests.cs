/*
 * Tests how transform rows stored per element turn a raw reading into a status number. Rows are
 * added to a domain data set under an element type and id, and the factory builds a transformer
 * from the rows that fit the value type. The transformer tries its rules in turn and gives the
 * first match's output, or NaN with an error flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syrofen.Domain;
using Syrofen.SCADA.Domain.Support;
using Xunit;

namespace Syrofen.SCADA.Domain.Support.Tests
{
   public class TransformTests
   {
      /// <summary>
      /// A reading with no time; its parsed value defaults to NaN where only the raw value matters.
      /// </summary>
      static ISignalValue Reading(object raw, double value = double.NaN) => new SignalValue(raw, value, DateTime.MinValue);

      /// <summary>
      /// The transform type picks the match or threshold column and the status column is passed in,
      /// so each row has five columns, with enums stored as they are.
      /// </summary>
      static void AddRow(DomainDataSet set, SupportElementType owner, int id, TransformTargetElementType target, TransformType type,
         RelationalOperator op, object matchOrThreshold, string statusColumn, object status) =>
         set.AddSignalTransform(owner, id, new Dictionary<string, object>
         {
            ["TransformTargetElementType"] = target,
            ["TransformType"] = type,
            ["RelationalOperator"] = op,
            [type == TransformType.SubstituteTransform ? "SubstituteTransformType_MatchingValue" : "ThresholdTransformType_ThresholdValue"] = matchOrThreshold,
            [statusColumn] = status
         });

      [Fact]
      public void SignalTransformerUsesTheRowsOfItsElementType()
      {
         DomainDataSet set = new DomainDataSet();
         AddRow(set, SupportElementType.ScadaSignal, 7, TransformTargetElementType.Pump, TransformType.SubstituteTransform, RelationalOperator.Equal, "on", "TransformPumpStatus", TransformPumpStatus.PumpOn);
         AddRow(set, SupportElementType.ScadaSignal, 7, TransformTargetElementType.Pipe, TransformType.SubstituteTransform, RelationalOperator.Equal, "open", "TransformPipeStatus", TransformPipeStatus.Open);
         AddRow(set, SupportElementType.ScadaSignal, 7, TransformTargetElementType.Pipe, TransformType.ThresholdTransform, RelationalOperator.Default, null, "TransformPipeStatus", TransformPipeStatus.Closed);

         // Only the two pipe rows apply: " OPEN " matches "open" once trimmed and with case
         // ignored, and "on" falls through to the Default threshold row, which gives Closed.
         ISignalValueTransformer pipe = SignalValueTransformerFactory.NewSignalTransformer(set, 7, ScadaValueType.PipeStatus);
         Assert.Equal((double)TransformPipeStatus.Open, pipe.GetValue(Reading(" OPEN ")));
         Assert.Equal((double)TransformPipeStatus.Closed, pipe.GetValue(Reading("on")));

         // The pump has one substitute row, so "open" matches nothing and gives NaN with the error
         // flag set.
         ISignalValueTransformer pump = SignalValueTransformerFactory.NewSignalTransformer(set, 7, ScadaValueType.PumpStatus);
         Assert.Equal((double)TransformPumpStatus.PumpOn, pump.GetValue(Reading("On")));
         Assert.Equal(double.NaN, pump.GetValue(Reading("open")));
         Assert.True(pump.IsTransformationError);

         // The data source with the same id has rows of its own: none.
         Assert.Null(SignalValueTransformerFactory.NewDatasourceSignalTransformer(set, 7, ScadaValueType.PipeStatus));
         // No rows fit the Normal or tank value types here, and the factory returns null for both.
         Assert.Null(SignalValueTransformerFactory.NewSignalTransformer(set, 7, ScadaValueType.Normal));
         Assert.Null(SignalValueTransformerFactory.NewSignalTransformer(set, 7, ScadaValueType.TankStatus));
      }

      [Fact]
      public void DataSourceValveRulesKeepDefaultLastAndGpvNeverInactive()
      {
         DomainDataSet set = new DomainDataSet();
         AddRow(set, SupportElementType.DataSource, 3, TransformTargetElementType.Valve, TransformType.ThresholdTransform, RelationalOperator.Default, null, "TransformValveStatus", TransformValveStatus.Active);
         AddRow(set, SupportElementType.DataSource, 3, TransformTargetElementType.Valve, TransformType.ThresholdTransform, RelationalOperator.Less, 1.0, "TransformValveStatus", TransformValveStatus.Closed);
         AddRow(set, SupportElementType.DataSource, 3, TransformTargetElementType.Valve, TransformType.ThresholdTransform, RelationalOperator.Less, 5.0, "TransformValveStatus", TransformValveStatus.Inactive);

         // Although the Default row was added first, 0.5 and 3 are caught by the Less rows before
         // it, and only 10 reaches it and gives Active.
         ISignalValueTransformer valve = SignalValueTransformerFactory.NewDatasourceSignalTransformer(set, 3, ScadaValueType.ValveStatus);
         Assert.Equal(new[] { TransformValveStatus.Closed, TransformValveStatus.Inactive, TransformValveStatus.Active },
            new[] { 0.5, 3, 10 }.Select(v => (TransformValveStatus)valve.GetValue(Reading(v, v))));

         // The same rows give Active for a GPV reading of 3, where the valve transformer gives
         // Inactive.
         ISignalValueTransformer gpv = SignalValueTransformerFactory.NewDatasourceSignalTransformer(set, 3, ScadaValueType.GPVStatus);
         Assert.Equal((double)TransformValveStatus.Active, gpv.GetValue(Reading(3.0, 3)));
      }

      [Fact]
      public void NoTransformFirstGivesNullAndChangeRateThrows()
      {
         DomainDataSet set = new DomainDataSet();
         AddRow(set, SupportElementType.ScadaSignal, 1, TransformTargetElementType.Pipe, TransformType.NoTransform, RelationalOperator.Default, null, "TransformPipeStatus", TransformPipeStatus.Open);
         AddRow(set, SupportElementType.ScadaSignal, 1, TransformTargetElementType.Pipe, TransformType.ThresholdTransform, RelationalOperator.Default, null, "TransformPipeStatus", TransformPipeStatus.Open);
         AddRow(set, SupportElementType.ScadaSignal, 2, TransformTargetElementType.Pipe, TransformType.ChangeRateTransform, RelationalOperator.Default, null, "TransformPipeStatus", TransformPipeStatus.Open);

         // A NoTransform row in first place gives no transformer, even with a threshold row after
         // it.
         Assert.Null(SignalValueTransformerFactory.NewSignalTransformer(set, 1, ScadaValueType.PipeStatus));
         // A change rate row makes the factory throw rather than build a transformer.
         Assert.Throws<InvalidOperationException>(() => SignalValueTransformerFactory.NewSignalTransformer(set, 2, ScadaValueType.PipeStatus));
      }

      // The expected matches for the readings 1, 2 and 3 against a threshold of 2.
      [Theory]
      [InlineData(RelationalOperator.Equal, "-+-")]
      [InlineData(RelationalOperator.NotEqual, "+-+")]
      [InlineData(RelationalOperator.Less, "+--")]
      [InlineData(RelationalOperator.LessOrEqual, "++-")]
      [InlineData(RelationalOperator.Greater, "--+")]
      [InlineData(RelationalOperator.GreaterOrEqual, "-++")]
      [InlineData(RelationalOperator.Default, "+++")]
      public void ThresholdRuleComparesByItsOperator(RelationalOperator op, string expected)
      {
         // Threshold 2 and output 9; ApplyTransform only reports whether the reading's parsed
         // value matches.
         ThresholdRule rule = new ThresholdRule(op, 2, 9);

         Assert.Equal(expected, string.Concat(new[] { 1.0, 2, 3 }.Select(v => rule.ApplyTransform(Reading(null, v)) ? '+' : '-')));
      }

      [Fact]
      public void SubstituteRuleMatchesTrimmedTextIgnoringCase()
      {
         // The pattern and the reading are both trimmed and compared with case ignored, so
         // "opened" does not match.
         SubstituteRule rule = new SubstituteRule(RelationalOperator.Equal, " Open", 1);

         Assert.True(rule.ApplyTransform(Reading("OPEN  ")));
         Assert.False(rule.ApplyTransform(Reading("opened")));
         // The one-argument constructor makes a rule that matches any text, while an ordering
         // operator such as Less is refused when the rule is built.
         Assert.True(new SubstituteRule(5).ApplyTransform(Reading("anything")));
         Assert.Throws<InvalidOperationException>(() => new SubstituteRule(RelationalOperator.Less, "1", 1));
      }

      [Fact]
      public void TransformerTakesTheFirstMatchAndFlagsNoMatchOrFailure()
      {
         SignalValueTransformer transformer = new SignalValueTransformer(new ISignalRule[]
         {
            new ThresholdRule(RelationalOperator.Greater, 10, 1),
            new ThresholdRule(RelationalOperator.Greater, 5, 2)
         }.AsEnumerable());
         // 20 is above both thresholds, so the first rule wins with 1, and that result is also
         // written back into the reading's raw value.
         ISignalValue reading = Reading(20.0, 20);

         Assert.Equal(1.0, transformer.GetValue(reading));
         Assert.Equal(1.0, reading.RawValue);
         Assert.False(transformer.IsTransformationError);

         // 3 matches neither rule, which gives NaN and sets the error flag; the next match clears
         // the flag again.
         Assert.Equal(double.NaN, transformer.GetValue(Reading(3.0, 3)));
         Assert.True(transformer.IsTransformationError);

         Assert.Equal(2.0, transformer.GetValue(Reading(7.0, 7)));
         Assert.False(transformer.IsTransformationError);

         // A null reading counts as no match instead of throwing.
         Assert.Equal(double.NaN, transformer.GetValue(null));
         Assert.True(transformer.IsTransformationError);
      }
   }
}
