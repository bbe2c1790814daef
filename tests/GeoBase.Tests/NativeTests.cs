using System;
using System.IO;
using System.Runtime.InteropServices;
using App.Geocoding;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Database;
using Zennetia.GeoBase.Exceptions;

namespace GeoBase.Tests
{
    public class NativeTests
    {
        [Fact]
        public void BindsTheStandInAndCallsGoThrough()
        {
            NativeMethods.EnsureLoaded();
            Assert.Null(Settings.LoadError);

            IntPtr memory = NativeMethods.OpenHandle(IntPtr.Zero, 16);
            Assert.NotEqual(IntPtr.Zero, memory);
            Assert.Equal(0L, Marshal.ReadInt64(memory, 8));
        }

        [Fact]
        public void NativeErrorBecomesManagedExceptionWithItsMessage()
        {
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".gbfs");
            var e = Assert.Throws<GeoBaseInternalException>(() => NativeMethods.OpenNamedResource(missing + "!manifest.xml"));
            Assert.Equal("Cannot open container '" + missing + "': No such file or directory", e.Message);
        }

        [Fact]
        public void DatabaseRoundTripThroughGbdb()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".gbd");
            IntPtr db = IntPtr.Zero, statement = IntPtr.Zero, error = IntPtr.Zero;
            Assert.Equal(SqliteResult.OK, GeoBaseNative3.OpenDatabase(file, ref db, DBOpenFlags.OPEN_READWRITE | DBOpenFlags.OPEN_CREATE, IntPtr.Zero));
            Assert.Equal(SqliteResult.OK, GeoBaseNative3.Execute(db, "create table t (id integer, name text)", SL_ReturnResults.NO_RESULTS, IntPtr.Zero, ref error));
            GeoBaseNative3.Prepare(db, "insert into t values (:id, 'hello')", -1, ref statement, IntPtr.Zero);
            GeoBaseNative3.BindIntByName(statement, "id", 42);
            Assert.Equal(SqliteResult.DONE, GeoBaseNative3.Step(statement));
            GeoBaseNative3.FinalizeStatement(statement);

            GeoBaseNative3.Prepare(db, "select name from t where id = ?", -1, ref statement, IntPtr.Zero);
            GeoBaseNative3.BindInt(statement, 1, 42);
            Assert.Equal(SqliteResult.ROW, GeoBaseNative3.Step(statement));
            Assert.Equal("hello", Marshal.PtrToStringAnsi(GeoBaseNative3.ColumnText(statement, 0)));
            Assert.Equal(SqliteResult.DONE, GeoBaseNative3.Step(statement));
            GeoBaseNative3.FinalizeStatement(statement);
            GeoBaseNative3.Close(db);
            File.Delete(file);
        }

        [Fact]
        public void WithoutTheLibraryEveryCallThrowsTheLoadError()
        {
            // A second application domain whose folders hold the assemblies but not libgeobase.so.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            File.Copy(typeof(Settings).Assembly.Location, Path.Combine(dir, "geobase.net.dll"));
            File.Copy(typeof(NativeTests).Assembly.Location, Path.Combine(dir, "GeoBase.Tests.dll"));
            AppDomain domain = AppDomain.CreateDomain("no-native", null, new AppDomainSetup { ApplicationBase = dir });
            try
            {
                domain.DoCallBack(CallWithoutLibrary);
                Assert.Equal("DllNotFoundException", domain.GetData("loadError"));
                Assert.Equal(true, domain.GetData("rethrown"));
            }
            finally
            {
                AppDomain.Unload(domain);
                Directory.Delete(dir, true);
            }
        }

        private static void CallWithoutLibrary()
        {
            NativeMethods.EnsureLoaded();
            AppDomain.CurrentDomain.SetData("loadError", Settings.LoadError == null ? null : Settings.LoadError.GetType().Name);
            try
            {
                NativeMethods.OpenHandle(IntPtr.Zero, 16);
            }
            catch (Exception e)
            {
                AppDomain.CurrentDomain.SetData("rethrown", ReferenceEquals(e, Settings.LoadError));
            }
        }
    }
}
