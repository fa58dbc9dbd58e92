/*
 * Turns a formula written with bracketed signal names into parameter data and an expression that
 * uses generated names. FindSignals collects the distinct names, and BuildExpressionString swaps
 * each bracketed name for its parameter name, so <Flow A> * 2 becomes P0 * 2.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Syrofen.SCADA.Domain.Support
{
   public class ExpressionParser
   {
      /// <summary>
      /// Matches a bracketed name of at least two characters whose first and last characters are
      /// neither a space nor a caret.
      /// </summary>
      string Pattern { get; } = @"<([^ ^].*?[^ ^])>";

      public IFormulaExpressionData ParseExpression(string expression)
      {
         IList<IDerivedSignalFormulaParameter> parameters = FindSignals(expression);

         return new ExpressionData
         {
            Parameters = parameters,
            Expression = BuildExpressionString(expression, parameters)
         };
      }

      IList<IDerivedSignalFormulaParameter> FindSignals(string expression)
      {
         Regex rg = new Regex(Pattern);
         var matches = rg.Matches(expression);

         HashSet<string> uniqueSignals = new HashSet<string>();
         foreach (object s in matches)
            uniqueSignals.Add(StripOffBrackets(s.ToString()));

         // Each distinct signal is named P plus its position in the set, so repeated mentions of a
         // signal share one parameter.
         return (from signal in uniqueSignals
                 select new ExpressionData.ParamData(string.Format("P{0}", uniqueSignals.ToList().IndexOf(signal)), signal))
                 .Cast<IDerivedSignalFormulaParameter>()
                 .ToList();
      }

      string BuildExpressionString(string expression, IList<IDerivedSignalFormulaParameter> parameters)
      {
         string newExp = expression;
         foreach (IDerivedSignalFormulaParameter dp in parameters)
            newExp = newExp.Replace("<" + dp.SignalName + ">", dp.ParameterName);

         return newExp;
      }

      internal static string StripOffBrackets(string bracketString) => bracketString.Substring(1, bracketString.Length - 2);
   }

   public class ParameterValue : IDerivedSignalFormulaParameterValue
   {
      public ParameterValue(string paramName, double val)
      {
         Parameter = paramName;
         Value = val;
      }

      public string Parameter { get; }

      public double Value { get; }
   }
}
