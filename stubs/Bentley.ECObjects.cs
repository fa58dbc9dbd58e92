// Stand-in for the Bentley.ECObjects framework, which can't be had here: the members that
// ECFormulaHandler calls, with expressions evaluated by DynamicExpresso (C# expression syntax).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using Bentley.ECObjects.Instance;
using Bentley.ECObjects.Schema;
using Bentley.ECObjects.Standards;
using DynamicExpresso;

namespace Bentley.ECObjects
{
   public static class ECObjects
   {
      public static readonly Type DoubleType = typeof(double);

      public static readonly Type StringType = typeof(string);
   }
}

namespace Bentley.ECObjects.Schema
{
   public class ECProperty
   {
      public ECProperty(string name, Type type)
      {
         Name = name;
         Type = type;
      }

      internal string Name { get; }

      internal Type Type { get; }

      internal CalculatedECPropertySpecification Calculation { get; set; }
   }

   /// <summary>
   /// A set of properties; each instance it creates holds a value per property.
   /// </summary>
   public class ECClass
   {
      readonly List<ECProperty> _properties = new List<ECProperty>();

      public ECClass(string name) { }

      public void Add(ECProperty property) => _properties.Add(property);

      public IECInstance CreateInstance() => new ECInstance(_properties);
   }
}

namespace Bentley.ECObjects.Standards
{
   /// <summary>
   /// Makes a property read as its expression evaluated over the instance's other property
   /// values; an evaluation that fails reads as the failure value. The interpreter already knows
   /// Math and String, so the symbol sets add nothing here.
   /// </summary>
   public class CalculatedECPropertySpecification
   {
      public CalculatedECPropertySpecification(string expression, string failureValue, string parserRegularExpression, string[] symbolSets)
      {
         Expression = expression;
         FailureValue = failureValue;
      }

      internal string Expression { get; }

      internal string FailureValue { get; }

      public void ApplyTo(ECProperty property) => property.Calculation = this;
   }
}

namespace Bentley.ECObjects.Instance
{
   public interface IECPropertyValue
   {
      double DoubleValue { get; set; }

      string StringValue { get; }
   }

   public interface IECValueContainer
   {
      /// <summary>
      /// Null when the instance's class has no property of that name.
      /// </summary>
      IECPropertyValue this[string propertyName] { get; }
   }

   public interface IECInstance : IECValueContainer
   {
      string InstanceId { get; set; }
   }

   public class ECInstanceList : List<IECInstance> { }

   /// <summary>
   /// Dynamic, so that an expression can read a property as Instance.Name.
   /// </summary>
   internal class ECInstance : DynamicObject, IECInstance
   {
      readonly Dictionary<string, ECProperty> _properties = new Dictionary<string, ECProperty>();
      readonly Dictionary<string, object> _values = new Dictionary<string, object>();
      readonly Dictionary<string, Lambda> _calculations = new Dictionary<string, Lambda>();
      readonly ECProperty[] _inputs;

      internal ECInstance(IEnumerable<ECProperty> properties)
      {
         foreach (ECProperty property in properties)
         {
            _properties[property.Name] = property;
            _values[property.Name] = property.Type.IsValueType ? Activator.CreateInstance(property.Type) : null;
         }
         _inputs = _properties.Values.Where(p => p.Calculation == null).ToArray();
      }

      public string InstanceId { get; set; }

      public IECPropertyValue this[string propertyName] =>
         _properties.TryGetValue(propertyName, out ECProperty property) ? new PropertyValue(this, property) : null;

      public override bool TryGetMember(GetMemberBinder binder, out object result)
      {
         bool found = _properties.TryGetValue(binder.Name, out ECProperty property);
         result = found ? Read(property) : null;
         return found;
      }

      object Read(ECProperty property)
      {
         if (property.Calculation == null)
            return _values[property.Name];

         try
         {
            // Parsed once per property, as the inputs of an instance do not change.
            if (!_calculations.TryGetValue(property.Name, out Lambda calculation))
               _calculations[property.Name] = calculation = new Interpreter().Parse(
                  property.Calculation.Expression, _inputs.Select(p => new Parameter(p.Name, p.Type)).ToArray());
            return calculation.Invoke(_inputs.Select(p => new Parameter(p.Name, p.Type, _values[p.Name])).ToArray());
         }
         catch (Exception)
         {
            return property.Calculation.FailureValue;
         }
      }

      class PropertyValue : IECPropertyValue
      {
         readonly ECInstance _instance;
         readonly ECProperty _property;

         public PropertyValue(ECInstance instance, ECProperty property)
         {
            _instance = instance;
            _property = property;
         }

         public double DoubleValue
         {
            get => Convert.ToDouble(_instance.Read(_property), CultureInfo.CurrentCulture);
            set => _instance._values[_property.Name] = value;
         }

         public string StringValue => Convert.ToString(_instance.Read(_property), CultureInfo.CurrentCulture);
      }
   }
}

namespace Bentley.ECObjects.Expressions
{
   /// <summary>
   /// Makes Name.Property read the property of the list's first instance.
   /// </summary>
   public class InstanceListSymbol
   {
      public InstanceListSymbol(string name, ECInstanceList instances)
      {
         Name = name;
         Instances = instances;
      }

      internal string Name { get; }

      internal ECInstanceList Instances { get; }
   }

   public class ECContext
   {
      public static readonly ECContext Globals = new ECContext(null);

      readonly ECContext _parent;
      readonly List<InstanceListSymbol> _symbols = new List<InstanceListSymbol>();

      public ECContext(ECContext parent)
      {
         _parent = parent;
      }

      public void AddSymbol(InstanceListSymbol symbol) => _symbols.Add(symbol);

      internal void PublishTo(Interpreter interpreter)
      {
         _parent?.PublishTo(interpreter);
         foreach (InstanceListSymbol symbol in _symbols)
            interpreter.SetVariable(symbol.Name, symbol.Instances[0], symbol.Instances[0].GetType());
      }
   }

   public class ECGlobalSymbolProvider
   {
      /// <summary>
      /// The interpreter already knows Math and String, so there is nothing to publish.
      /// </summary>
      public void PublishSymbols(ref ECContext context, object options, StringCollection symbolSets) { }
   }

   public class ECEvaluationResult
   {
      internal ECEvaluationResult(object value)
      {
         Value = value;
      }

      public object Value { get; }
   }

   public class ECEvaluator
   {
      readonly ECContext _context;

      public ECEvaluator(ECContext context)
      {
         _context = context;
      }

      /// <summary>
      /// Throws when the expression does not parse or names what is not there.
      /// </summary>
      public ECEvaluationResult EvaluateValueExpression(string expression)
      {
         Interpreter interpreter = new Interpreter();
         _context.PublishTo(interpreter);
         return new ECEvaluationResult(interpreter.Eval(expression));
      }
   }
}
