/*
 * Lets a subscriber supply a new path when a database connection's source file is missing.
 * TryResolveMissingConnectionSourceFile raises the static event with the current path and applies
 * whatever path a handler set. It then rebuilds the connection string and reports whether the
 * connection now validates.
 */
using System;
using System.Windows;
using Syrofen.Domain;
using Syrofen.Support.Support;
using Syrofen.Support.User;

namespace Syrofen.SCADA.Domain.Support
{
   public class ResolvePathEventArgs : EventArgs
   {
      readonly string m_missingPath;

      public ResolvePathEventArgs(string missingPath, string connectionLabel)
      {
         m_missingPath = missingPath;
         ConnectionLabel = connectionLabel;
      }

      public string MissingPath
      {
         get { return m_missingPath; }
      }

      /// <summary>
      /// A handler that cannot resolve the path leaves this null, which makes the resolve attempt
      /// return false.
      /// </summary>
      public string ResolvedPath { get; set; }

      public string ConnectionLabel { get; private set; }
   }

   public class ScadaFileResolver
   {
      public static event EventHandler<ResolvePathEventArgs> ResolveMissingConnectionSourceFile;

      public static bool TryResolveMissingConnectionSourceFile(object requestedBy, IDatabaseDataSourceConnection dataSourceConnection, string connectionLabel)
      {
         if (dataSourceConnection == null)
            return false;

         string resolvedConnectionSource = NotifyResolveMissingConnectionSourceFile(requestedBy, dataSourceConnection.DataSourcePath, connectionLabel);

         // Null means either there is no subscriber or no handler set a path; in that case the
         // connection is left unchanged.
         if (resolvedConnectionSource == null)
            return false;

         dataSourceConnection.DataSourcePath = resolvedConnectionSource;
         dataSourceConnection.RebuildConnectionString();

         return dataSourceConnection.ValidateConnection(null) == TestConnectionResult.Success;
      }

      #region Utility Methods

      internal static string NotifyResolveMissingConnectionSourceFile(object requestedBy, string missingFile, string connectionLabel)
      {
         if (ResolveMissingConnectionSourceFile == null)
            return null;

         ResolvePathEventArgs args = new ResolvePathEventArgs(missingFile, connectionLabel);

         // All handlers share the same args, so the last one to set ResolvedPath decides the
         // result.
         ResolveMissingConnectionSourceFile(requestedBy, args);

         return args.ResolvedPath;
      }

      #endregion
   }
}
