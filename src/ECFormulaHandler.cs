/*
 * Evaluates derived signal formulas with the ECObjects expression engine. CompileFormula builds a
 * class with one double property per parameter plus a string property calculated from the
 * expression, and keeps a single instance of it. CalculateSignalValue writes inputs into that
 * instance and reads the calculated property back. Validate builds a separate test class and
 * evaluates the expression once with every input at 1.0. CompileFormula must run before either of
 * the other two methods.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Bentley.ECObjects;
using Bentley.ECObjects.Expressions;
using Bentley.ECObjects.Instance;
using Bentley.ECObjects.Schema;
using Bentley.ECObjects.Standards;
using Syrofen.Support.Support;
using IECValueContainer = Bentley.ECObjects.Instance.IECValueContainer;

namespace Syrofen.SCADA.Domain.Support
{
   public class ECFormulaHandler : IDerivedFormulaHandler
   {
      public const string ECPropertyResultName = "HMIECEResult";

      IECInstance _CalcInstance;
      IFormulaExpressionData _ExpData;

      public double CalculateSignalValue(IList<IDerivedSignalFormulaParameterValue> paramData)
      {
         // Inputs are assigned on the one shared instance, so a parameter left out of paramData
         // keeps its value from the previous call.
         foreach (IDerivedSignalFormulaParameterValue val in paramData)
         {
            IECValueContainer cont = _CalcInstance;
            cont[val.Parameter].DoubleValue = val.Value;
         }

         // The result property carries the calculated specification applied in CompileFormula; its
         // string is parsed with NumberStyles.Any in the current culture.
         IECPropertyValue result = _CalcInstance[ECPropertyResultName];
         if (result != null)
         {
            double results;
            // A result that is no number, such as a failed evaluation, is NaN rather than 0.
            if (!double.TryParse(result.StringValue, NumberStyles.Any, CultureInfo.CurrentCulture, out results))
               return double.NaN;
            return results;
         }

         return double.NaN;
      }

      public void CompileFormula(IFormulaExpressionData expData)
      {
         _ExpData = expData;

         // Create the ECClass
         ECClass ecClass = new ECClass("ECClass");

         // Add our inputs to the ECClass
         _ExpData.Parameters.ToList().ForEach(pd => ecClass.Add(new ECProperty(pd.ParameterName, ECObjects.DoubleType)));

         var resultProp = new ECProperty(ECPropertyResultName, ECObjects.StringType);
         ecClass.Add(resultProp);
         // The expression refers to inputs by their parameter names, which match the double
         // properties added above.
         var customattribute = new CalculatedECPropertySpecification(_ExpData.Expression, null, null, GetDefaultECESymbolSet());
         customattribute.ApplyTo(resultProp);

         // The instance gets a fresh id on each compile and is then reused for every later
         // calculation.
         _CalcInstance = ecClass.CreateInstance();
         _CalcInstance.InstanceId = Guid.NewGuid().ToString();
      }

      public bool Validate(out string message, Func<string, bool> signalChecker)
      {
         try
         {
            #region Signal Validation
            
            // Every parameter whose signal fails signalChecker is gathered. Throwing here lands in
            // the catch below, so the list of missing names reaches the caller through message
            // rather than as an exception.
            List<IDerivedSignalFormulaParameter> invalidSignals = _ExpData.Parameters.Where(pd => !signalChecker(pd.SignalName)).ToList();

            if (invalidSignals.Count > 0)
            {
               string formattedSignals = string.Join(", ", invalidSignals.Select(pd => pd.SignalName).ToArray());
               throw new ApplicationException(TextManager.Current["signalMissingInFormula", new[]{formattedSignals}]);
            }

            #endregion

            // We need to compile the ec class and do a test calculation
            ECClass ecClass = new ECClass("ECClass");

            string testFormula = _ExpData.Expression;
            _ExpData.Parameters.ToList().ForEach(pd => ecClass.Add(new ECProperty(pd.ParameterName, ECObjects.DoubleType)));

            // Each parameter name is prefixed with TestInstance so it resolves through the
            // instance list symbol added below. The lookbehind skips names that follow a dot or
            // word character, and the word boundary keeps P1 from matching inside P10. For
            // example, P0 + P1 becomes TestInstance.P0 + TestInstance.P1.
            foreach (IDerivedSignalFormulaParameter pd in _ExpData.Parameters)
               testFormula = Regex.Replace(testFormula, string.Format(@"(?<![\w.]){0}\b", Regex.Escape(pd.ParameterName)), string.Format("TestInstance.{0}", pd.ParameterName));

            StringCollection symbolSet = new StringCollection { "System.Math", "System.Path", "System.String", "System.Environment" };
            ECContext context = new ECContext(ECContext.Globals);
            ECGlobalSymbolProvider provider = new ECGlobalSymbolProvider();
            provider.PublishSymbols(ref context, null, symbolSet);

            IECInstance testInstance = ecClass.CreateInstance();
            testInstance.InstanceId = Guid.NewGuid().ToString();
            var instanceLst = new ECInstanceList { testInstance };

            var tInst = new InstanceListSymbol("TestInstance", instanceLst);
            context.AddSymbol(tInst);

            // Every input is set to 1.0, giving the test evaluation concrete numbers to work with.
            foreach (var p in _ExpData.Parameters.Select(pdata => new ParameterValue(pdata.ParameterName, 1.0)))
            {
               IECValueContainer cont = testInstance;
               cont[p.Parameter].DoubleValue = p.Value;
            }

            // Any exception from parsing or evaluation is caught below and turned into a false
            // result, with the error text in message.
            ECEvaluator eval = new ECEvaluator(context);
            eval.EvaluateValueExpression(testFormula);
         }
         catch (Exception ex)
         {
            message = TextManager.Current["hdm.error.ECExpressionError", new[] {ex.Message}];
            return false;
         }

         message = string.Empty;
         return true;
      }

      public static string[] GetDefaultECESymbolSet() => new[] { "System.Math", "System.String", "System.Environment", "System.Path" };
   }

   public class ExpressionData : IFormulaExpressionData
   {
      public class ParamData : IDerivedSignalFormulaParameter
      {
         public ParamData(string paramName, string signalName)
         {
            ParameterName = paramName;
            SignalName = signalName;
         }
         public string ParameterName { get; }

         public string SignalName { get; }
      }
      public string Expression { get; set; }

      public IList<IDerivedSignalFormulaParameter> Parameters { get; set; }
   }
}
