using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace App.Geocoding
{
    /// <summary>
    /// Cancel raises a request counter held in unmanaged memory, where native searches read it too.
    /// A flag is cancelled once the counter has moved on from its value when the flag was made, so
    /// Cancel stops the searches already running and not later ones.
    /// </summary>
    internal class CancelSource
    {
        private readonly IntPtr counter = Marshal.AllocHGlobal(sizeof(int));

        public CancelSource()
        {
            Marshal.WriteInt32(counter, 0);
        }

        ~CancelSource()
        {
            Marshal.FreeHGlobal(counter);
        }

        public CancellationFlag CreateFlag()
        {
            return new CancellationFlag(this);
        }

        public CancellationFlag Create()
        {
            return CreateFlag();
        }

        public CancellationFlag GetFlag()
        {
            return CreateFlag();
        }

        public CancellationFlag GetCancellationFlag()
        {
            return CreateFlag();
        }

        public unsafe void Cancel()
        {
            Interlocked.Increment(ref *(int*)counter);
        }

        internal class CancellationFlag
        {
            private readonly CancelSource source;
            private readonly int requestCounter;

            internal CancellationFlag(CancelSource source)
            {
                this.source = source;
                requestCounter = Marshal.ReadInt32(source.counter);
            }

            public bool IsCancelled
            {
                get { return Marshal.ReadInt32(source.counter) != requestCounter; }
            }

            /// <summary>The counter value this flag was made with.</summary>
            public int RequestCounter
            {
                get { return requestCounter; }
            }

            /// <summary>Address of the source's current counter (an int).</summary>
            public IntPtr CurrentRequestCounterPointer
            {
                get { return source.counter; }
            }
        }
    }
}
