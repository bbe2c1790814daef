/*
 * Wraps native routing and routing-strategy entry points, held in delegate fields of this partial
 * class, with one thin static method per entry point. Every wrapper follows the same path. It
 * checks Settings.LoadError and throws it if set. Otherwise it invokes the delegate with the
 * caller's handles and values, then passes the returned error code and its companion pointer to
 * NativeErrorHandler.ThrowIfError before returning. Handles are plain IntPtr values owned by the
 * caller, and nothing here allocates, frees or caches them. The static constructor calls
 * NativeMethods.EnsureLoaded, so loading runs before the first wrapper on this type executes.
 */
namespace App.Geocoding {
    internal partial class GeoBaseNativeMethods
    {
        /// <summary>
        /// The runtime runs this once, before the first access to any static member or the first
        /// instance, so every wrapper below has EnsureLoaded called ahead of its first LoadError
        /// check. If EnsureLoaded throws, the type fails to initialize and later uses raise
        /// TypeInitializationException without reaching the wrappers.
        /// </summary>
        static GeoBaseNativeMethods()
        {
            NativeMethods.EnsureLoaded();
        }

        /// <summary>
        /// Instances carry no state because every other member here is static; constructing one
        /// only triggers the static constructor on first use.
        /// </summary>
        public GeoBaseNativeMethods()
        {
        }

        /// <summary>
        /// Returns the int produced by the routingGetNumVirtuals delegate for the given routing
        /// handle. The value reaches the caller only after ThrowIfError has returned normally for
        /// the reported error code, so a call whose error check throws never yields a number.
        /// </summary>
        internal static int QueryInt(global::System.IntPtr routing)
        {
            int num;
            global::Zennetia.GeoBase.Internal.GBError gBError;
            global::System.IntPtr zero;
            int result;
            // LoadError is read on every call rather than once, so a value set after type
            // initialization still blocks every later call.
            if (global::Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    num = 0;
                    // The earlier zero is overwritten here. gBError and zero are both filled by
                    // the delegate and must travel together to ThrowIfError.
                    num = global::App.Geocoding.GeoBaseNativeMethods.routingGetNumVirtuals.Invoke(routing, out gBError, out zero);
                    // Error checking happens before the value is copied to result, so if
                    // ThrowIfError throws, the delegate's return value is discarded.
                    global::App.Geocoding.NativeErrorHandler.ThrowIfError(gBError, zero);
                    result = num;
                    return result;
                }
                finally
                {
                }
            }
            // The same stored exception object is thrown by every failing call. A throw statement
            // on an existing instance replaces its stack trace, so the trace points here rather
            // than to where loading failed.
            throw global::Zennetia.GeoBase.Settings.LoadError;
        }

        /// <summary>
        /// Forwards index unchanged to routingGetVirtual and lets it write into item. No range
        /// check is done, so any int, negative or too large, reaches the delegate. item is ref
        /// rather than out, so the caller must initialize it, and its entry value is what the
        /// delegate receives.
        /// </summary>
        internal static void GetItemByIndex(global::System.IntPtr routing, int index, ref global::System.IntPtr item)
        {
            if (global::Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    global::Zennetia.GeoBase.Internal.GBError gBError;
                    global::System.IntPtr zero;
                    global::App.Geocoding.GeoBaseNativeMethods.routingGetVirtual.Invoke(routing, index, ref item, out gBError, out zero);
                    // item aliases the caller's variable, so if ThrowIfError throws, it still
                    // holds whatever the delegate left there; callers should not rely on it after
                    // an exception.
                    global::App.Geocoding.NativeErrorHandler.ThrowIfError(gBError, zero);
                    return;
                }
                finally
                {
                }
            }
            throw global::Zennetia.GeoBase.Settings.LoadError;
        }

        /// <summary>
        /// Fetches several values for one link through a single linkGetUniDetails call. All eight
        /// trailing values are ref, so each must be initialized by the caller and receives whatever
        /// the delegate writes. namePointer, firstNode and secondNode come back as raw IntPtr
        /// values; this method does not read, copy or free what they point to.
        /// </summary>
        internal static void GetFeatureInfo(global::System.IntPtr routing, global::System.IntPtr link, ref uint linkId, ref ulong attributes, ref global::System.IntPtr namePointer, ref ushort category, ref global::Zennetia.GeoBase.FeatureInfo featureInfo, ref global::System.IntPtr firstNode, ref global::System.IntPtr secondNode, ref uint count)
        {
            if (global::Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    global::Zennetia.GeoBase.Internal.GBError gBError;
                    global::System.IntPtr zero;
                    // Argument order must match the delegate's parameter order exactly. The ref
                    // values go in the same sequence as this method's parameters, followed by the
                    // two error outputs.
                    global::App.Geocoding.GeoBaseNativeMethods.linkGetUniDetails.Invoke(routing, link, ref linkId, ref attributes, ref namePointer, ref category, ref featureInfo, ref firstNode, ref secondNode, ref count, out gBError, out zero);
                    global::App.Geocoding.NativeErrorHandler.ThrowIfError(gBError, zero);
                    return;
                }
                finally
                {
                }
            }
            throw global::Zennetia.GeoBase.Settings.LoadError;
        }

        /// <summary>
        /// Reads a double for the routing handle through routingGetCurrentTime. It is the read side
        /// of SetDoubleProperty, which calls routingSetCurrentTime on the same kind of handle. The
        /// out value counts as assigned for the caller only when this method returns normally.
        /// </summary>
        internal static void GetDoubleProperty(global::System.IntPtr routing, out double value)
        {
            if (global::Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    global::Zennetia.GeoBase.Internal.GBError gBError;
                    global::System.IntPtr zero;
                    global::App.Geocoding.GeoBaseNativeMethods.routingGetCurrentTime.Invoke(routing, out value, out gBError, out zero);
                    global::App.Geocoding.NativeErrorHandler.ThrowIfError(gBError, zero);
                    return;
                }
                finally
                {
                }
            }
            throw global::Zennetia.GeoBase.Settings.LoadError;
        }

        /// <summary>
        /// value is passed unchanged. No range or NaN check is done here, so NaN, infinities and
        /// negative numbers all reach routingSetCurrentTime.
        /// </summary>
        internal static void SetDoubleProperty(global::System.IntPtr routing, double value)
        {
            if (global::Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    global::Zennetia.GeoBase.Internal.GBError gBError;
                    global::System.IntPtr zero;
                    global::App.Geocoding.GeoBaseNativeMethods.routingSetCurrentTime.Invoke(routing, value, out gBError, out zero);
                    global::App.Geocoding.NativeErrorHandler.ThrowIfError(gBError, zero);
                    return;
                }
                finally
                {
                }
            }
            throw global::Zennetia.GeoBase.Settings.LoadError;
        }

        /// <summary>
        /// Hands the callback delegate to routingSetKeepout. This method keeps no reference to it.
        /// If the delegate is marshaled to native code as a function pointer, the caller must keep
        /// it referenced for as long as native code may call it, or the garbage collector may
        /// reclaim it.
        /// </summary>
        internal static void SetRoutingStrategy(global::System.IntPtr routing, global::Zennetia.GeoBase.Routing.RoutingStrategy.StrategyCallback callback)
        {
            if (global::Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    global::Zennetia.GeoBase.Internal.GBError gBError;
                    global::System.IntPtr zero;
                    global::App.Geocoding.GeoBaseNativeMethods.routingSetKeepout.Invoke(routing, callback, out gBError, out zero);
                    global::App.Geocoding.NativeErrorHandler.ThrowIfError(gBError, zero);
                    return;
                }
                finally
                {
                }
            }
            throw global::Zennetia.GeoBase.Settings.LoadError;
        }

        /// <summary>
        /// Sends name to routingDumpNetwork as a zero-terminated UTF-8 byte string, together with
        /// value. The byte array is built fresh on every call and lives only for the duration of
        /// the call.
        /// </summary>
        internal static unsafe void SetFlagByName(global::System.IntPtr routing, global::System.String name, bool value)
        {
            if (global::Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    // Appending "\0" before encoding supplies the terminating zero byte. For
                    // example, "ab" becomes 61 62 00 (three bytes), and "é" becomes C3 A9 00
                    // because UTF-8 needs two bytes for it. A null name does not throw, since C#
                    // concatenation treats null as empty and the array is then one zero byte.
                    fixed (byte* ptr = global::System.Text.Encoding.UTF8.GetBytes(name + "\0"))
                    {
                        global::Zennetia.GeoBase.Internal.GBError gBError;
                        global::System.IntPtr zero;
                        // ptr is pinned only inside the fixed block. Once the block exits, the
                        // array may be moved or collected, so the pointer is valid just for this
                        // Invoke.
                        global::App.Geocoding.GeoBaseNativeMethods.routingDumpNetwork.Invoke(routing, ptr, value, out gBError, out zero);
                        global::App.Geocoding.NativeErrorHandler.ThrowIfError(gBError, zero);
                        return;
                    }
                }
                finally
                {
                }
            }
            throw global::Zennetia.GeoBase.Settings.LoadError;
        }

        /// <summary>
        /// Returns the int from linkIsSuper for a link handle; unlike the routing and strategy
        /// wrappers, it takes no routing handle. firstNode and secondNode are ref and pass straight
        /// through for the delegate to read or write, so callers must initialize them.
        /// </summary>
        internal static int CountMatches(global::System.IntPtr link, ref global::System.IntPtr firstNode, ref global::System.IntPtr secondNode)
        {
            int num;
            global::Zennetia.GeoBase.Internal.GBError gBError;
            global::System.IntPtr zero;
            int result;
            if (global::Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    num = 0;
                    // The delegate's int is returned as-is. This method attaches no meaning to
                    // zero or non-zero values.
                    num = global::App.Geocoding.GeoBaseNativeMethods.linkIsSuper.Invoke(link, ref firstNode, ref secondNode, out gBError, out zero);
                    global::App.Geocoding.NativeErrorHandler.ThrowIfError(gBError, zero);
                    result = num;
                    return result;
                }
                finally
                {
                }
            }
            throw global::Zennetia.GeoBase.Settings.LoadError;
        }

        /// <summary>
        /// Calls routingStrategySetProfile with strategy, country and profile. ClearCountryItem
        /// below has identical parameters but calls routingStrategySetProfileWithVehicleSpec, so
        /// the two are not interchangeable even though their signatures match.
        /// </summary>
        internal static void SetProfile(global::System.IntPtr strategy, global::Zennetia.GeoBase.Country country, global::System.IntPtr profile)
        {
            if (global::Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    global::Zennetia.GeoBase.Internal.GBError gBError;
                    global::System.IntPtr zero;
                    global::App.Geocoding.GeoBaseNativeMethods.routingStrategySetProfile.Invoke(strategy, country, profile, out gBError, out zero);
                    global::App.Geocoding.NativeErrorHandler.ThrowIfError(gBError, zero);
                    return;
                }
                finally
                {
                }
            }
            throw global::Zennetia.GeoBase.Settings.LoadError;
        }

        /// <summary>
        /// Takes the same arguments, in the same order, as SetProfile; only the invoked delegate
        /// differs. The profile handle is forwarded without any ownership transfer on the managed
        /// side.
        /// </summary>
        internal static void ClearCountryItem(global::System.IntPtr strategy, global::Zennetia.GeoBase.Country country, global::System.IntPtr profile)
        {
            if (global::Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    global::Zennetia.GeoBase.Internal.GBError gBError;
                    global::System.IntPtr zero;
                    global::App.Geocoding.GeoBaseNativeMethods.routingStrategySetProfileWithVehicleSpec.Invoke(strategy, country, profile, out gBError, out zero);
                    global::App.Geocoding.NativeErrorHandler.ThrowIfError(gBError, zero);
                    return;
                }
                finally
                {
                }
            }
            throw global::Zennetia.GeoBase.Settings.LoadError;
        }

        /// <summary>
        /// Forwards first, second and speed unchanged to routingProfileSetSpeed on a profile
        /// handle. GetCoordinate reads back through routingProfileGetSpeedKmh with the same two
        /// uint values, so reading a stored speed needs the same pair used to set it.
        /// </summary>
        internal static void SetCoordinate(global::System.IntPtr profile, uint first, uint second, double speed)
        {
            if (global::Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    global::Zennetia.GeoBase.Internal.GBError gBError;
                    global::System.IntPtr zero;
                    global::App.Geocoding.GeoBaseNativeMethods.routingProfileSetSpeed.Invoke(profile, first, second, speed, out gBError, out zero);
                    global::App.Geocoding.NativeErrorHandler.ThrowIfError(gBError, zero);
                    return;
                }
                finally
                {
                }
            }
            throw global::Zennetia.GeoBase.Settings.LoadError;
        }

        /// <summary>
        /// Read side of SetCoordinate. speed is out and is filled by the delegate before
        /// ThrowIfError runs.
        /// </summary>
        internal static void GetCoordinate(global::System.IntPtr profile, uint first, uint second, out double speed)
        {
            if (global::Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    global::Zennetia.GeoBase.Internal.GBError gBError;
                    global::System.IntPtr zero;
                    global::App.Geocoding.GeoBaseNativeMethods.routingProfileGetSpeedKmh.Invoke(profile, first, second, out speed, out gBError, out zero);
                    global::App.Geocoding.NativeErrorHandler.ThrowIfError(gBError, zero);
                    return;
                }
                finally
                {
                }
            }
            throw global::Zennetia.GeoBase.Settings.LoadError;
        }

        /// <summary>
        /// The getter fills a managed CostModelDataStreetLinks struct through out, but
        /// SetStreetLinkCostModel takes only an IntPtr. To write the struct back, a caller has to
        /// place it in memory that stays valid for the call, for example with Marshal.AllocHGlobal
        /// and Marshal.StructureToPtr, and free that memory afterwards.
        /// </summary>
        internal static void GetStreetLinkCostModel(global::System.IntPtr strategy, out global::Zennetia.GeoBase.Routing.CostModelDataStreetLinks data)
        {
            if (global::Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    global::Zennetia.GeoBase.Internal.GBError gBError;
                    global::System.IntPtr zero;
                    global::App.Geocoding.GeoBaseNativeMethods.routingStrategyGetCostModelDataStreetLinks.Invoke(strategy, out data, out gBError, out zero);
                    global::App.Geocoding.NativeErrorHandler.ThrowIfError(gBError, zero);
                    return;
                }
                finally
                {
                }
            }
            throw global::Zennetia.GeoBase.Settings.LoadError;
        }

        /// <summary>
        /// data is forwarded as a raw pointer. This method does not validate, copy or free it, so
        /// ownership of that memory stays with the caller.
        /// </summary>
        internal static void SetStreetLinkCostModel(global::System.IntPtr strategy, global::System.IntPtr data)
        {
            if (global::Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    global::Zennetia.GeoBase.Internal.GBError gBError;
                    global::System.IntPtr zero;
                    global::App.Geocoding.GeoBaseNativeMethods.routingStrategySetCostModelDataStreetLinks.Invoke(strategy, data, out gBError, out zero);
                    global::App.Geocoding.NativeErrorHandler.ThrowIfError(gBError, zero);
                    return;
                }
                finally
                {
                }
            }
            throw global::Zennetia.GeoBase.Settings.LoadError;
        }

        /// <summary>
        /// Uses the same get-by-struct, set-by-pointer split as the street-link cost model, here
        /// for CostModelDataGeneral.
        /// </summary>
        internal static void GetGeneralCostModel(global::System.IntPtr strategy, out global::Zennetia.GeoBase.Routing.CostModelDataGeneral data)
        {
            if (global::Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    global::Zennetia.GeoBase.Internal.GBError gBError;
                    global::System.IntPtr zero;
                    global::App.Geocoding.GeoBaseNativeMethods.routingStrategyGetCostModelDataGeneral.Invoke(strategy, out data, out gBError, out zero);
                    global::App.Geocoding.NativeErrorHandler.ThrowIfError(gBError, zero);
                    return;
                }
                finally
                {
                }
            }
            throw global::Zennetia.GeoBase.Settings.LoadError;
        }

        /// <summary>
        /// Pointer counterpart of GetGeneralCostModel. The memory behind data must hold a
        /// CostModelDataGeneral layout and stay valid until this call returns.
        /// </summary>
        internal static void SetGeneralCostModel(global::System.IntPtr strategy, global::System.IntPtr data)
        {
            if (global::Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    global::Zennetia.GeoBase.Internal.GBError gBError;
                    global::System.IntPtr zero;
                    global::App.Geocoding.GeoBaseNativeMethods.routingStrategySetCostModelDataGeneral.Invoke(strategy, data, out gBError, out zero);
                    global::App.Geocoding.NativeErrorHandler.ThrowIfError(gBError, zero);
                    return;
                }
                finally
                {
                }
            }
            throw global::Zennetia.GeoBase.Settings.LoadError;
        }

        /// <summary>
        /// Follows the same pattern again for CostModelDataUTurn: the struct is filled through out
        /// here and written back through a pointer in SetUTurnCostModel.
        /// </summary>
        internal static void GetUTurnCostModel(global::System.IntPtr strategy, out global::Zennetia.GeoBase.Routing.CostModelDataUTurn data)
        {
            if (global::Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    global::Zennetia.GeoBase.Internal.GBError gBError;
                    global::System.IntPtr zero;
                    global::App.Geocoding.GeoBaseNativeMethods.routingStrategyGetCostModelDataUTurn.Invoke(strategy, out data, out gBError, out zero);
                    global::App.Geocoding.NativeErrorHandler.ThrowIfError(gBError, zero);
                    return;
                }
                finally
                {
                }
            }
            throw global::Zennetia.GeoBase.Settings.LoadError;
        }

        /// <summary>
        /// data must point to caller-owned memory laid out as CostModelDataUTurn. Nothing here
        /// frees it after the call.
        /// </summary>
        internal static void SetUTurnCostModel(global::System.IntPtr strategy, global::System.IntPtr data)
        {
            if (global::Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    global::Zennetia.GeoBase.Internal.GBError gBError;
                    global::System.IntPtr zero;
                    global::App.Geocoding.GeoBaseNativeMethods.routingStrategySetCostModelDataUTurn.Invoke(strategy, data, out gBError, out zero);
                    global::App.Geocoding.NativeErrorHandler.ThrowIfError(gBError, zero);
                    return;
                }
                finally
                {
                }
            }
            throw global::Zennetia.GeoBase.Settings.LoadError;
        }

        /// <summary>
        /// Sets one bool through routingStrategyAllowUTurns. SetDeadendUTurnBehavior is a separate
        /// call, and neither wrapper invokes the other, so each setting has to be applied
        /// explicitly.
        /// </summary>
        internal static void SetUTurnAllowed(global::System.IntPtr strategy, bool allow)
        {
            if (global::Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    global::Zennetia.GeoBase.Internal.GBError gBError;
                    global::System.IntPtr zero;
                    global::App.Geocoding.GeoBaseNativeMethods.routingStrategyAllowUTurns.Invoke(strategy, allow, out gBError, out zero);
                    global::App.Geocoding.NativeErrorHandler.ThrowIfError(gBError, zero);
                    return;
                }
                finally
                {
                }
            }
            throw global::Zennetia.GeoBase.Settings.LoadError;
        }

        /// <summary>
        /// The enum is passed unchanged. C# does not range-check enums, so any integer cast to
        /// DeadendUTurnBehavior reaches the delegate.
        /// </summary>
        internal static void SetDeadendUTurnBehavior(global::System.IntPtr strategy, global::Zennetia.GeoBase.Routing.DeadendUTurnBehavior behavior)
        {
            if (global::Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    global::Zennetia.GeoBase.Internal.GBError gBError;
                    global::System.IntPtr zero;
                    global::App.Geocoding.GeoBaseNativeMethods.routingStrategyAllowUTurnsAtDeadend.Invoke(strategy, behavior, out gBError, out zero);
                    global::App.Geocoding.NativeErrorHandler.ThrowIfError(gBError, zero);
                    return;
                }
                finally
                {
                }
            }
            throw global::Zennetia.GeoBase.Settings.LoadError;
        }

        /// <summary>
        /// Writes radiusKm through routingStrategySetPeripheralRadiusKm; GetDoubleValue reads it
        /// back. No check is made here, so a negative or NaN radius reaches the delegate unchanged.
        /// </summary>
        internal static void SetDoubleOption(global::System.IntPtr strategy, double radiusKm)
        {
            if (global::Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    global::Zennetia.GeoBase.Internal.GBError gBError;
                    global::System.IntPtr zero;
                    global::App.Geocoding.GeoBaseNativeMethods.routingStrategySetPeripheralRadiusKm.Invoke(strategy, radiusKm, out gBError, out zero);
                    global::App.Geocoding.NativeErrorHandler.ThrowIfError(gBError, zero);
                    return;
                }
                finally
                {
                }
            }
            throw global::Zennetia.GeoBase.Settings.LoadError;
        }

        /// <summary>
        /// Returns the double from routingStrategyGetPeripheralRadiusKm once ThrowIfError has
        /// returned normally. The 0.0 preset is always overwritten by the call.
        /// </summary>
        internal static double GetDoubleValue(global::System.IntPtr strategy)
        {
            double num;
            global::Zennetia.GeoBase.Internal.GBError gBError;
            global::System.IntPtr zero;
            double result;
            if (global::Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    num = 0.0;
                    num = global::App.Geocoding.GeoBaseNativeMethods.routingStrategyGetPeripheralRadiusKm.Invoke(strategy, out gBError, out zero);
                    global::App.Geocoding.NativeErrorHandler.ThrowIfError(gBError, zero);
                    result = num;
                    return result;
                }
                finally
                {
                }
            }
            throw global::Zennetia.GeoBase.Settings.LoadError;
        }

        /// <summary>
        /// Writes speed through routingStrategySetAstarSpeed; GetDoubleAmount reads the value back
        /// through routingStrategyGetAstarSpeed on the same strategy handle.
        /// </summary>
        internal static void SetDoubleAmount(global::System.IntPtr strategy, double speed)
        {
            if (global::Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    global::Zennetia.GeoBase.Internal.GBError gBError;
                    global::System.IntPtr zero;
                    global::App.Geocoding.GeoBaseNativeMethods.routingStrategySetAstarSpeed.Invoke(strategy, speed, out gBError, out zero);
                    global::App.Geocoding.NativeErrorHandler.ThrowIfError(gBError, zero);
                    return;
                }
                finally
                {
                }
            }
            throw global::Zennetia.GeoBase.Settings.LoadError;
        }

        /// <summary>
        /// Returns the delegate's double directly. As with the other getters, it is returned only
        /// after the error check.
        /// </summary>
        internal static double GetDoubleAmount(global::System.IntPtr strategy)
        {
            double num;
            global::Zennetia.GeoBase.Internal.GBError gBError;
            global::System.IntPtr zero;
            double result;
            if (global::Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    num = 0.0;
                    num = global::App.Geocoding.GeoBaseNativeMethods.routingStrategyGetAstarSpeed.Invoke(strategy, out gBError, out zero);
                    global::App.Geocoding.NativeErrorHandler.ThrowIfError(gBError, zero);
                    result = num;
                    return result;
                }
                finally
                {
                }
            }
            throw global::Zennetia.GeoBase.Settings.LoadError;
        }

        /// <summary>
        /// Writes enable through routingStrategySetEnableHeuristic. GetBoolOption is the matching
        /// read through routingStrategyGetEnableHeuristic.
        /// </summary>
        internal static void SetBoolOption(global::System.IntPtr strategy, bool enable)
        {
            if (global::Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    global::Zennetia.GeoBase.Internal.GBError gBError;
                    global::System.IntPtr zero;
                    global::App.Geocoding.GeoBaseNativeMethods.routingStrategySetEnableHeuristic.Invoke(strategy, enable, out gBError, out zero);
                    global::App.Geocoding.NativeErrorHandler.ThrowIfError(gBError, zero);
                    return;
                }
                finally
                {
                }
            }
            throw global::Zennetia.GeoBase.Settings.LoadError;
        }

        /// <summary>
        /// enable is out and is assigned by the delegate; callers see it only on normal return.
        /// </summary>
        internal static void GetBoolOption(global::System.IntPtr strategy, out bool enable)
        {
            if (global::Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    global::Zennetia.GeoBase.Internal.GBError gBError;
                    global::System.IntPtr zero;
                    global::App.Geocoding.GeoBaseNativeMethods.routingStrategyGetEnableHeuristic.Invoke(strategy, out enable, out gBError, out zero);
                    global::App.Geocoding.NativeErrorHandler.ThrowIfError(gBError, zero);
                    return;
                }
                finally
                {
                }
            }
            throw global::Zennetia.GeoBase.Settings.LoadError;
        }

        /// <summary>
        /// Reads the flag through routingStrategyGetAlwaysExpandSuperLinks; SetBoolFlag writes it
        /// through the matching setter.
        /// </summary>
        internal static void GetBoolFlag(global::System.IntPtr strategy, out bool expand)
        {
            if (global::Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    global::Zennetia.GeoBase.Internal.GBError gBError;
                    global::System.IntPtr zero;
                    global::App.Geocoding.GeoBaseNativeMethods.routingStrategyGetAlwaysExpandSuperLinks.Invoke(strategy, out expand, out gBError, out zero);
                    global::App.Geocoding.NativeErrorHandler.ThrowIfError(gBError, zero);
                    return;
                }
                finally
                {
                }
            }
            throw global::Zennetia.GeoBase.Settings.LoadError;
        }

        /// <summary>
        /// Write side of GetBoolFlag. expand is forwarded as-is.
        /// </summary>
        internal static void SetBoolFlag(global::System.IntPtr strategy, bool expand)
        {
            if (global::Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    global::Zennetia.GeoBase.Internal.GBError gBError;
                    global::System.IntPtr zero;
                    global::App.Geocoding.GeoBaseNativeMethods.routingStrategySetAlwaysExpandSuperLinks.Invoke(strategy, expand, out gBError, out zero);
                    global::App.Geocoding.NativeErrorHandler.ThrowIfError(gBError, zero);
                    return;
                }
                finally
                {
                }
            }
            throw global::Zennetia.GeoBase.Settings.LoadError;
        }

        /// <summary>
        /// Fills a NetworkLoadingParamsData struct through out. Unlike the cost-model setters,
        /// SetNetworkLoadingParams takes the struct itself, so a value read here can be modified
        /// and passed straight back.
        /// </summary>
        internal static void GetNetworkLoadingParams(global::System.IntPtr strategy, out global::Zennetia.GeoBase.Routing.NetworkLoadingParamsData data)
        {
            if (global::Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    global::Zennetia.GeoBase.Internal.GBError gBError;
                    global::System.IntPtr zero;
                    global::App.Geocoding.GeoBaseNativeMethods.routingStrategyGetNetworkLoading.Invoke(strategy, out data, out gBError, out zero);
                    global::App.Geocoding.NativeErrorHandler.ThrowIfError(gBError, zero);
                    return;
                }
                finally
                {
                }
            }
            throw global::Zennetia.GeoBase.Settings.LoadError;
        }

        /// <summary>
        /// The struct is passed by value, so later changes to the caller's copy do not affect what
        /// the delegate received.
        /// </summary>
        internal static void SetNetworkLoadingParams(global::System.IntPtr strategy, global::Zennetia.GeoBase.Routing.NetworkLoadingParamsData data)
        {
            if (global::Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    global::Zennetia.GeoBase.Internal.GBError gBError;
                    global::System.IntPtr zero;
                    global::App.Geocoding.GeoBaseNativeMethods.routingStrategySetNetworkLoading.Invoke(strategy, data, out gBError, out zero);
                    global::App.Geocoding.NativeErrorHandler.ThrowIfError(gBError, zero);
                    return;
                }
                finally
                {
                }
            }
            throw global::Zennetia.GeoBase.Settings.LoadError;
        }

        /// <summary>
        /// Lazy variant of the network-loading pair. It reads a LazyNetworkLoadingParamsData struct
        /// through out, and the setter below accepts it by value.
        /// </summary>
        internal static void GetLazyNetworkLoadingParams(global::System.IntPtr strategy, out global::Zennetia.GeoBase.Routing.LazyNetworkLoadingParamsData data)
        {
            if (global::Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    global::Zennetia.GeoBase.Internal.GBError gBError;
                    global::System.IntPtr zero;
                    global::App.Geocoding.GeoBaseNativeMethods.routingStrategyGetLazyNetworkLoading.Invoke(strategy, out data, out gBError, out zero);
                    global::App.Geocoding.NativeErrorHandler.ThrowIfError(gBError, zero);
                    return;
                }
                finally
                {
                }
            }
            throw global::Zennetia.GeoBase.Settings.LoadError;
        }

        /// <summary>
        /// As with SetNetworkLoadingParams, data is a by-value struct, so no pinning or separate
        /// allocation is needed by the caller.
        /// </summary>
        internal static void SetLazyNetworkLoadingParams(global::System.IntPtr strategy, global::Zennetia.GeoBase.Routing.LazyNetworkLoadingParamsData data)
        {
            if (global::Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    global::Zennetia.GeoBase.Internal.GBError gBError;
                    global::System.IntPtr zero;
                    global::App.Geocoding.GeoBaseNativeMethods.routingStrategySetLazyNetworkLoading.Invoke(strategy, data, out gBError, out zero);
                    global::App.Geocoding.NativeErrorHandler.ThrowIfError(gBError, zero);
                    return;
                }
                finally
                {
                }
            }
            throw global::Zennetia.GeoBase.Settings.LoadError;
        }

        /// <summary>
        /// Forwards enable to routingStrategyEnableConstraints. The value is written only; nothing
        /// here reads it back.
        /// </summary>
        internal static void SetBoolSetting(global::System.IntPtr strategy, bool enable)
        {
            if (global::Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    global::Zennetia.GeoBase.Internal.GBError gBError;
                    global::System.IntPtr zero;
                    global::App.Geocoding.GeoBaseNativeMethods.routingStrategyEnableConstraints.Invoke(strategy, enable, out gBError, out zero);
                    global::App.Geocoding.NativeErrorHandler.ThrowIfError(gBError, zero);
                    return;
                }
                finally
                {
                }
            }
            throw global::Zennetia.GeoBase.Settings.LoadError;
        }

        /// <summary>
        /// Forwards obey to routingStrategyObeyPreferredConstraints. This is set separately from
        /// SetBoolSetting, and neither call changes the other's value on the managed side.
        /// </summary>
        internal static void SetFlagSetting(global::System.IntPtr strategy, bool obey)
        {
            if (global::Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    global::Zennetia.GeoBase.Internal.GBError gBError;
                    global::System.IntPtr zero;
                    global::App.Geocoding.GeoBaseNativeMethods.routingStrategyObeyPreferredConstraints.Invoke(strategy, obey, out gBError, out zero);
                    global::App.Geocoding.NativeErrorHandler.ThrowIfError(gBError, zero);
                    return;
                }
                finally
                {
                }
            }
            throw global::Zennetia.GeoBase.Settings.LoadError;
        }

        /// <summary>
        /// Forwards ignore to routingStrategyIgnoreDrivingDirection. Like the other setters, it
        /// throws the stored LoadError without invoking the delegate when loading has failed.
        /// </summary>
        internal static void SetEnabledFlag2(global::System.IntPtr strategy, bool ignore)
        {
            if (global::Zennetia.GeoBase.Settings.LoadError == null)
            {
                try
                {
                    global::Zennetia.GeoBase.Internal.GBError gBError;
                    global::System.IntPtr zero;
                    global::App.Geocoding.GeoBaseNativeMethods.routingStrategyIgnoreDrivingDirection.Invoke(strategy, ignore, out gBError, out zero);
                    global::App.Geocoding.NativeErrorHandler.ThrowIfError(gBError, zero);
                    return;
                }
                finally
                {
                }
            }
            throw global::Zennetia.GeoBase.Settings.LoadError;
        }
    }
}
