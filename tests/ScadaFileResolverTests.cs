/*
 * Checks that a missing data source file is resolved only through the static event. Without a
 * connection or a handler nothing changes, and a handler's answer is written to the connection
 * whether or not that file exists.
 */
using System;
using System.IO;
using Syrofen.Domain;
using Syrofen.SCADA.Domain.Support;
using Xunit;

namespace Syrofen.SCADA.Domain.Support.Tests
{
   public class ScadaFileResolverTests
   {
      [Fact]
      public void MissingSourceFileIsResolvedThroughTheEvent()
      {
         FileDataSourceConnection connection = new FileDataSourceConnection { DataSourcePath = "gone.mdb" };
         Assert.False(ScadaFileResolver.TryResolveMissingConnectionSourceFile(this, null, "Plant"));
         // No handler is subscribed yet, so the path stays as it was.
         Assert.False(ScadaFileResolver.TryResolveMissingConnectionSourceFile(this, connection, "Plant"));
         Assert.Equal("gone.mdb", connection.DataSourcePath);

         // GetTempFileName creates the file, so this answer exists on disk.
         string existing = Path.GetTempFileName();
         string answer = existing;
         EventHandler<ResolvePathEventArgs> handler = (sender, e) =>
         {
            Assert.Equal("Plant", e.ConnectionLabel);
            e.ResolvedPath = answer;
         };
         ScadaFileResolver.ResolveMissingConnectionSourceFile += handler;
         try
         {
            Assert.True(ScadaFileResolver.TryResolveMissingConnectionSourceFile(this, connection, "Plant"));
            Assert.Equal(existing, connection.DataSourcePath);

            answer = existing + ".missing";
            // The answer is still written to the connection, yet a file that does not exist makes
            // the call return false.
            Assert.False(ScadaFileResolver.TryResolveMissingConnectionSourceFile(this, connection, "Plant"));
            Assert.Equal(answer, connection.DataSourcePath);
         }
         finally
         {
            // The event is static, so the handler is removed even when an assertion fails.
            ScadaFileResolver.ResolveMissingConnectionSourceFile -= handler;
            File.Delete(existing);
         }
      }
   }
}
