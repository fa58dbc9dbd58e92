// Stand-in for the Syrofen.Domain framework, which can't be had here: an in-memory domain data set
// of transform rows and a file data source connection.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using Syrofen.Support.Support;
using Syrofen.Support.User;

namespace Syrofen.Domain
{
   public enum SupportElementType
   {
      DataSource,
      ScadaSignal
   }

   public interface IDomainDataSet
   {
      ISupportElementManager SupportElementManager(int supportElementType);
   }

   public interface ISupportElementManager
   {
      IField SupportElementField(string fieldName);
   }

   public interface IField
   {
      object GetValue(int id);
   }

   public interface IEditField : IField { }

   public interface ICollectionFieldListManager
   {
      IField Field(string fieldName);
   }

   public interface ISelectableManager
   {
      HmIDCollection SelectElementIDs(SortContextCollection sortContexts, FilterContextCollection filterContexts);
   }

   /// <summary>
   /// Each element's transform rows, kept apart by element type and element id.
   /// </summary>
   public class DomainDataSet : IDomainDataSet
   {
      readonly Dictionary<int, ElementManager> _managers = new Dictionary<int, ElementManager>();

      public ISupportElementManager SupportElementManager(int supportElementType) => Manager(supportElementType);

      /// <summary>
      /// Adds one transform row, its values by column name, to the element's rows.
      /// </summary>
      public void AddSignalTransform(SupportElementType supportElementType, int elementId, IDictionary<string, object> row) =>
         Manager((int)supportElementType).Rows(elementId).Rows.Add(row);

      ElementManager Manager(int supportElementType)
      {
         if (!_managers.TryGetValue(supportElementType, out ElementManager manager))
            _managers[supportElementType] = manager = new ElementManager();
         return manager;
      }

      class ElementManager : ISupportElementManager
      {
         readonly Dictionary<int, TransformRows> _rows = new Dictionary<int, TransformRows>();

         public IField SupportElementField(string fieldName) =>
            fieldName == "SignalTransforms" ? new Field(id => Rows(id)) : throw new KeyNotFoundException(fieldName);

         internal TransformRows Rows(int elementId)
         {
            if (!_rows.TryGetValue(elementId, out TransformRows rows))
               _rows[elementId] = rows = new TransformRows();
            return rows;
         }
      }

      /// <summary>
      /// A row's id is its place in the list; a column it lacks reads as null.
      /// </summary>
      class TransformRows : ICollectionFieldListManager, ISelectableManager
      {
         internal List<IDictionary<string, object>> Rows { get; } = new List<IDictionary<string, object>>();

         public IField Field(string fieldName) =>
            new Field(id => Rows[id].TryGetValue(fieldName, out object value) ? value : null);

         public HmIDCollection SelectElementIDs(SortContextCollection sortContexts, FilterContextCollection filterContexts)
         {
            HmIDCollection ids = new HmIDCollection();
            ids.AddRange(Enumerable.Range(0, Rows.Count).Where(filterContexts.Accepts));
            return ids;
         }
      }

      class Field : IEditField
      {
         readonly Func<int, object> _read;

         public Field(Func<int, object> read)
         {
            _read = read;
         }

         public object GetValue(int id) => _read(id);
      }
   }

   public enum TestConnectionResult
   {
      Success,
      Failure
   }

   public interface IDatabaseDataSourceConnection
   {
      string DataSourcePath { get; set; }

      void RebuildConnectionString();

      TestConnectionResult ValidateConnection(object owner);
   }

   /// <summary>
   /// A connection to a data source file, valid only when the file its connection string names
   /// exists.
   /// </summary>
   public class FileDataSourceConnection : IDatabaseDataSourceConnection
   {
      const string DataSourceKey = "Data Source";

      string _connectionString;

      public string DataSourcePath { get; set; }

      public void RebuildConnectionString() =>
         _connectionString = new DbConnectionStringBuilder { [DataSourceKey] = DataSourcePath }.ConnectionString;

      public TestConnectionResult ValidateConnection(object owner)
      {
         DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = _connectionString };
         return builder.TryGetValue(DataSourceKey, out object path) && File.Exists((string)path)
            ? TestConnectionResult.Success
            : TestConnectionResult.Failure;
      }
   }
}
