using System;
using System.Runtime.InteropServices;
using App.Geocoding;

namespace Zennetia.GeoBase.Routing
{
    /// <summary>
    /// How routes are chosen (the engine's fastest-route strategy and its turn costs), held as a
    /// native strategy object that Dispose releases.
    /// </summary>
    public class RoutingStrategy : IDisposable
    {
        /// <summary>
        /// Asked by the engine whether a location is kept out of routes.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool StrategyCallback(LatLon location);

        private IntPtr handle;
        private DeadendUTurnBehavior deadendUTurns = DeadendUTurnBehavior.Allowed;
        private string[] customRoutingAccessKeys = new string[0];

        public RoutingStrategy()
        {
            handle = GeoBaseNativeMethods.CreateRouter();
        }

        internal IntPtr Handle
        {
            get
            {
                if (handle == IntPtr.Zero)
                    throw new ObjectDisposedException("RoutingStrategy");
                return handle;
            }
        }

        /// <summary>Routes in country with the speeds of profile.</summary>
        public void SetProfile(Country country, RoutingProfile profile)
        {
            GeoBaseNativeMethods.SetProfile(Handle, country, profile.Handle);
        }

        /// <summary>
        /// Whether U-turns are allowed at dead ends (atDeadEnd) or anywhere else.
        /// </summary>
        public bool AllowUTurn(bool atDeadEnd)
        {
            if (atDeadEnd)
                return deadendUTurns == DeadendUTurnBehavior.Allowed;
            return UTurnCosts.allowUTurns != 0;
        }

        public uint InternalUTurnPenaltyCentiseconds
        {
            get { return (uint)UTurnCosts.uTurnPenaltyCentiseconds; }
        }

        public uint InternalCrossingTurnPenaltyCentiseconds
        {
            get { return (uint)GeneralCosts.crossingTurnPenaltyCentiseconds; }
        }

        public RoadCrossingBehavior RoadCrossingBehavior
        {
            get { return (RoadCrossingBehavior)GeneralCosts.roadCrossingBehavior; }
        }

        /// <summary>
        /// The custom routing access keys a remote routing service applies with this strategy.
        /// </summary>
        public string[] CustomRoutingAccessKeys
        {
            get { return customRoutingAccessKeys; }
            set { customRoutingAccessKeys = value ?? new string[0]; }
        }

        internal DeadendUTurnBehavior DeadendUTurns
        {
            get { return deadendUTurns; }
            set
            {
                GeoBaseNativeMethods.SetDeadendUTurnBehavior(Handle, value);
                deadendUTurns = value;
            }
        }

        internal unsafe CostModelDataUTurn UTurnCosts
        {
            get
            {
                CostModelDataUTurn data;
                GeoBaseNativeMethods.GetUTurnCostModel(Handle, out data);
                return data;
            }
            set { GeoBaseNativeMethods.SetUTurnCostModel(Handle, (IntPtr)(&value)); }
        }

        internal unsafe CostModelDataGeneral GeneralCosts
        {
            get
            {
                CostModelDataGeneral data;
                GeoBaseNativeMethods.GetGeneralCostModel(Handle, out data);
                return data;
            }
            set { GeoBaseNativeMethods.SetGeneralCostModel(Handle, (IntPtr)(&value)); }
        }

        public void Dispose()
        {
            Release();
            GC.SuppressFinalize(this);
        }

        ~RoutingStrategy()
        {
            Release();
        }

        private void Release()
        {
            if (handle != IntPtr.Zero)
            {
                GeoBaseNativeMethods.CloseHandle(handle);
                handle = IntPtr.Zero;
            }
        }
    }
}
