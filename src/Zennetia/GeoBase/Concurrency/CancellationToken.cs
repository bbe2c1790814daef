using System;
using System.Runtime.InteropServices;
using App.Geocoding;

namespace Zennetia.GeoBase.Concurrency
{
    /// <summary>
    /// A cancel flag shared with the engine: Handle points at an int that Cancel sets to 1 and
    /// that the native router polls.
    /// </summary>
    internal class CancellationToken : RouteCallback, IDisposable
    {
        private readonly object sync = new object();
        private IntPtr flag;

        public CancellationToken()
        {
            flag = Marshal.AllocHGlobal(sizeof(int));
            Marshal.WriteInt32(flag, 0);
        }

        internal IntPtr Handle
        {
            get { return flag; }
        }

        public override bool IsCancellationRequested
        {
            get
            {
                lock (sync)
                {
                    return flag != IntPtr.Zero && Marshal.ReadInt32(flag) != 0;
                }
            }
        }

        public void Cancel()
        {
            lock (sync)
            {
                if (flag != IntPtr.Zero)
                    Marshal.WriteInt32(flag, 1);
            }
        }

        public void Dispose()
        {
            Free();
            GC.SuppressFinalize(this);
        }

        ~CancellationToken()
        {
            Free();
        }

        private void Free()
        {
            lock (sync)
            {
                if (flag != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(flag);
                    flag = IntPtr.Zero;
                }
            }
        }
    }
}
