// Stand-in for the Syrofen.Support framework, which can't be had here: the text manager, the id
// collection and the sort and filter contexts that the library calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using Syrofen.Domain;

namespace Syrofen.Support.Support
{
   /// <summary>
   /// Looks a key up in the string resources of the loaded assemblies.
   /// </summary>
   public class TextManager
   {
      public static TextManager Current { get; } = new TextManager();

      /// <summary>
      /// The key's text with the arguments formatted into it, or the key itself when no resource
      /// holds it.
      /// </summary>
      public string this[string key, object[] args]
      {
         get
         {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
               foreach (string resource in assembly.GetManifestResourceNames().Where(n => n.EndsWith(".resources")))
               {
                  string text = new ResourceManager(resource.Substring(0, resource.Length - ".resources".Length), assembly).GetString(key);
                  if (text != null)
                     return string.Format(text, args);
               }
            return key;
         }
      }
   }

   public class HmIDCollection : List<int> { }
}

namespace Syrofen.Support.User
{
   public enum ComparisonOperator
   {
      Equal,
      NotEqual
   }

   /// <summary>
   /// Rows are selected in the order they were added; no sort is applied.
   /// </summary>
   public class SortContextCollection { }

   public class FilterContextCollection
   {
      readonly List<(IField Field, ComparisonOperator Operator, object Value)> _filters =
         new List<(IField Field, ComparisonOperator Operator, object Value)>();

      public void Add(IField field, ComparisonOperator comparisonOperator, object value) =>
         _filters.Add((field, comparisonOperator, value));

      /// <summary>
      /// True when every filter accepts the row; an enum and its int compare alike.
      /// </summary>
      internal bool Accepts(int id) =>
         _filters.All(f => Equals(Plain(f.Field.GetValue(id)), Plain(f.Value)) == (f.Operator == ComparisonOperator.Equal));

      static object Plain(object value) =>
         value is Enum ? Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType())) : value;
   }
}
