/*
 * Computes a derived signal by feeding the values of its source signals into a compiled formula.
 * The constructor compiles the formula once, so later calls only assign inputs and read the
 * result. GetValue reads every source at one instant and solves once. GetValues reads each source
 * over a range, aligns the samples through SignalValueSeriesSet and solves once per aligned time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Syrofen.SCADA.Domain.Support
{
   public class DerivedSignalHydrater
   {

      public DerivedSignalHydrater(string name, IFormulaExpressionData data, IDerivedFormulaHandler derivedFormulaHandler, IDataSource dataSource)
      {
         DataSource = dataSource;
         Formula = derivedFormulaHandler;
         // CompileFormula must run here, before any GetValue or GetValues call reaches
         // CalculateSignalValue, because the handler keeps the compiled state that every later
         // calculation uses.
         Formula.CompileFormula(data);
         SignalName = name;
         ExpressionData = data;
      }

      public ISignalValue GetValue(DateTime referenceTime)
      {
         return Solve(BuildValues(referenceTime), referenceTime);
      }

      private ISignalValue Solve(IList<IDerivedSignalFormulaParameterValue> pVals, DateTime referenceTime)
      {
         double result = Formula.CalculateSignalValue(pVals);
         return new DoubleSignalValue(result, referenceTime);
      }

      private IList<IDerivedSignalFormulaParameterValue> BuildValues(DateTime referenceTime)
      {
         // There is one value per formula parameter, in the order of ExpressionData.Parameters.
         // Each is read at the reference time and tagged with its parameter name so the handler
         // assigns it to the right input.
         return ExpressionData.Parameters.Select(paramData => GetParameterValue(paramData.ParameterName, paramData.SignalName)).ToList();
         
         IDerivedSignalFormulaParameterValue GetParameterValue(string paramName, string signalName) => new ParameterValue(paramName, GetSignalValue(signalName, referenceTime));
      }

      private double GetSignalValue(string signalName, DateTime refTime) => DataSource.ReadSignalValue(signalName, refTime).Value;

      public IEnumerable<ISignalValue> GetValues(DateTime startTime, DateTime stopTime)
      {
         SignalValueSeriesSet set = new SignalValueSeriesSet();

         foreach (IDerivedSignalFormulaParameter sigData in ExpressionData.Parameters)
            set.AddSeries(new SignalValueSeries(sigData, DataSource.ReadSignalValues(sigData.SignalName, startTime, stopTime)));

         var parameterValues = set.ParametersOverTime(BackwardToleranceInHours, ForwardToleranceInHours);

         // The data source reads above happen when GetValues is called, but this Select is lazy,
         // so no formula is solved until the caller enumerates the result.
         return parameterValues.Select(pset => Solve(pset.PVals, pset.ReferenceTime));
      }

      /// <summary>
      /// The data source gives tolerances in seconds, while SeriesIterator compares hours; for
      /// example, 1800 seconds becomes 0.5 hours.
      /// </summary>
      private double ForwardToleranceInHours => DataSource.TimeToleranceInSecondsForwards/3600d;

      private double BackwardToleranceInHours => DataSource.TimeToleranceInSecondsBackwards/3600d;

      public IDataSource DataSource { get; }

      public string SignalName { get; }

      #region Solving Data

      private IFormulaExpressionData ExpressionData { get; }

      private IDerivedFormulaHandler Formula { get; }

      #endregion
   }
}
