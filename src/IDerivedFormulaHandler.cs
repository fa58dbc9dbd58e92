/*
 * Interfaces for formulas over signals: each parameter ties a parameter name to a signal name, and
 * a handler compiles the expression, then calculates one double from values given per parameter
 * name.
 */
using System;
using System.Collections.Generic;

namespace Syrofen.SCADA.Domain.Support
{
   /// <summary>
   /// A formula whose signals are replaced by the parameters P0, P1 and so on.
   /// </summary>
   public interface IFormulaExpressionData
   {
      string Expression { get; }

      IList<IDerivedSignalFormulaParameter> Parameters { get; }
   }

   public interface IDerivedSignalFormulaParameter
   {
      string ParameterName { get; }

      string SignalName { get; }
   }

   public interface IDerivedSignalFormulaParameterValue
   {
      string Parameter { get; }

      double Value { get; }
   }

   public interface IDerivedFormulaHandler
   {
      void CompileFormula(IFormulaExpressionData expData);

      /// <summary>
      /// Each value is matched to its parameter by the Parameter name.
      /// </summary>
      double CalculateSignalValue(IList<IDerivedSignalFormulaParameterValue> paramData);

      bool Validate(out string message, Func<string, bool> signalChecker);
   }
}
