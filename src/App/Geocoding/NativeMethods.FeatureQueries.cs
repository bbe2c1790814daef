/*
 * Thin wrappers that forward each call to a native entry held in a member of this partial class
 * and check what it reports. Every method first rethrows Settings.LoadError if one is stored, so
 * no native entry is reached after a failed load. It then calls the entry and passes the out error
 * code and message to NativeErrorChecker.Check before the caller sees any result. The Begin
 * methods each fill a dataset and counter handle pair from a different native query; GetItemCount
 * takes such a pair and ReleaseFeatureInfo takes a dataset handle. String arguments travel as
 * pinned UTF-8 byte arrays ending in a zero byte.
 */
using System;
using System.Text;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Internal;

namespace App.Geocoding
{
    internal partial class NativeMethods
    {
        /// <summary>
        /// Returns the street pointer that geoBaseNextStreet gives for the street passed in. The
        /// result is a raw native pointer, so it stays valid only as long as the native side keeps
        /// that memory alive.
        /// </summary>
        internal unsafe static GBMarshalHelper.gb_street* ResolveStreet(GBMarshalHelper.gb_street* street)
        {
            // Rethrowing the same stored exception object means every call after a failed load
            // fails the same way, before any unmanaged code runs.
            if (Settings.LoadError != null)
            {
                throw Settings.LoadError;
            }
            try
            {
                GBMarshalHelper.gb_street* result;
                // The typed pointer is widened to void* because that is the parameter type the
                // native entry takes; the address itself does not change.
                void* streetPointer = (void*)street;
                // The entry reports failure through the two out values rather than by throwing,
                // which is why the check on the next line is needed.
                result = geoBaseNextStreet.Invoke(streetPointer, out var error, out var message);
                // Check runs before the return, so whatever it does with a nonzero error happens
                // before the pointer reaches the caller.
                NativeErrorChecker.Check(error, message);
                return result;
            }
            finally
            {
            }
        }
        
        /// <summary>
        /// Hands a street result handle to geoBaseFreeStreetResult. Once this returns, the handle
        /// should not be used again.
        /// </summary>
        internal static void ReleaseStreet(IntPtr handle)
        {
            if (Settings.LoadError != null)
            {
                throw Settings.LoadError;
            }
            try
            {
                {
                    // The handle goes over as given; nothing here tests it for IntPtr.Zero.
                    geoBaseFreeStreetResult.Invoke(handle, out var error, out var message);
                    NativeErrorChecker.Check(error, message);
                }
            }
            finally
            {
            }
        }
        
        /// <summary>
        /// Runs geoBaseQueryLinks over area, writing into the caller's features buffer. The buffer
        /// is owned and sized by the caller.
        /// </summary>
        internal unsafe static void QueryFeatureRectangle(ref Rectangle area, FeatureInfo* features, ref Int32 featureCount)
        {
            if (Settings.LoadError != null)
            {
                throw Settings.LoadError;
            }
            try
            {
                {
                    // No pinning is needed here because features is already a raw pointer; keeping
                    // that memory fixed is the caller's job.
                    void* featuresPointer = (void*)features;
                    // area and featureCount both go by reference, so any value the native call
                    // leaves in either one is what the caller sees afterwards.
                    geoBaseQueryLinks.Invoke(ref area, featuresPointer, ref featureCount, out var error, out var message);
                    NativeErrorChecker.Check(error, message);
                }
            }
            finally
            {
            }
        }
        
        /// <summary>
        /// Looks up a street points block for one feature through geoBaseLookupStreetPoints. The
        /// returned pointer is meant to go back through ReleaseStreetPoints as an IntPtr.
        /// </summary>
        internal unsafe static GBMarshalHelper.gb_streetpoints* GetStreetPoints(FeatureInfo featureInfo)
        {
            if (Settings.LoadError != null)
            {
                throw Settings.LoadError;
            }
            try
            {
                {
                    GBMarshalHelper.gb_streetpoints* result;
                    // featureInfo is passed by value, so the native side works on a copy and
                    // cannot change the caller's struct.
                    result = geoBaseLookupStreetPoints.Invoke(featureInfo, out var error, out var message);
                    NativeErrorChecker.Check(error, message);
                    return result;
                }
            }
            finally
            {
            }
        }
        
        /// <summary>
        /// Counterpart of GetStreetPoints; forwards the handle to geoBaseFreeStreetPointsResult.
        /// </summary>
        internal static void ReleaseStreetPoints(IntPtr handle)
        {
            if (Settings.LoadError != null)
            {
                throw Settings.LoadError;
            }
            try
            {
                {
                    geoBaseFreeStreetPointsResult.Invoke(handle, out var error, out var message);
                    NativeErrorChecker.Check(error, message);
                }
            }
            finally
            {
            }
        }
        
        /// <summary>
        /// Gets a line string for one feature from geoBaseLookupLinkEnds. The result pairs with
        /// ReleaseLineString, which calls geoBaseFreeLinkEndsResult.
        /// </summary>
        internal unsafe static GBMarshalHelper.NativeLineString* GetLineString(FeatureInfo featureInfo)
        {
            if (Settings.LoadError != null)
            {
                throw Settings.LoadError;
            }
            try
            {
                {
                    GBMarshalHelper.NativeLineString* result;
                    // As in GetStreetPoints, the struct is copied into the call, and the returned
                    // pointer is handed back only after the error check.
                    result = geoBaseLookupLinkEnds.Invoke(featureInfo, out var error, out var message);
                    NativeErrorChecker.Check(error, message);
                    return result;
                }
            }
            finally
            {
            }
        }
        
        /// <summary>
        /// Frees a line string handle through geoBaseFreeLinkEndsResult; the caller turns the typed
        /// pointer into an IntPtr first.
        /// </summary>
        internal static void ReleaseLineString(IntPtr handle)
        {
            if (Settings.LoadError != null)
            {
                throw Settings.LoadError;
            }
            try
            {
                {
                    geoBaseFreeLinkEndsResult.Invoke(handle, out var error, out var message);
                    NativeErrorChecker.Check(error, message);
                }
            }
            finally
            {
            }
        }
        
        /// <summary>
        /// Ends a query by passing its dataset handle to geoBaseEndQuery. It takes the same kind of
        /// handle the Begin methods write out.
        /// </summary>
        internal static void ReleaseFeatureInfo(IntPtr dataset)
        {
            if (Settings.LoadError != null)
            {
                throw Settings.LoadError;
            }
            try
            {
                {
                    // Only the dataset goes to geoBaseEndQuery. The counter from the matching
                    // Begin call is not passed here.
                    geoBaseEndQuery.Invoke(dataset, out var error, out var message);
                    NativeErrorChecker.Check(error, message);
                }
            }
            finally
            {
            }
        }
        
        /// <summary>
        /// Starts a query through geoBaseQueryPolygons with a name, a distance and an area, and
        /// writes out the dataset and counter handles.
        /// </summary>
        internal unsafe static void BeginNamedSearch(out IntPtr dataset, out IntPtr counter, string name, double distance, ref Rectangle area)
        {
            if (Settings.LoadError != null)
            {
                throw Settings.LoadError;
            }
            try
            {
                {
                    // Appending "\0" gives the native side a C-style terminated string; "Park"
                    // becomes 5 bytes, and "Café" becomes 6 because é takes two UTF-8 bytes. A
                    // null name concatenates to "\0", so the native side gets an empty string.
                    fixed (byte* nameBytes
                             = System.Text.Encoding.UTF8.GetBytes(name + "\0"))
                    {
                        // The array stays pinned only until the fixed block ends, so nameBytes is
                        // valid just for the length of this call.
                        geoBaseQueryPolygons.Invoke(out dataset, out counter, nameBytes, distance, ref area, out var error, out var message);
                        NativeErrorChecker.Check(error, message);
                    }
                }
            }
            finally
            {
            }
        }
        
        /// <summary>
        /// Same shape as BeginNamedSearch, but it calls geoBaseQueryLines instead of
        /// geoBaseQueryPolygons.
        /// </summary>
        internal unsafe static void BeginNamedSearchAlternate(out IntPtr dataset, out IntPtr counter, string name, double distance, ref Rectangle area)
        {
            if (Settings.LoadError != null)
            {
                throw Settings.LoadError;
            }
            try
            {
                {
                    fixed (byte* nameBytes
                             = System.Text.Encoding.UTF8.GetBytes(name + "\0"))
                    {
                        // dataset and counter are out parameters, so the native entry must assign
                        // them; their values come straight from it.
                        geoBaseQueryLines.Invoke(out dataset, out counter, nameBytes, distance, ref area, out var error, out var message);
                        NativeErrorChecker.Check(error, message);
                    }
                }
            }
            finally
            {
            }
        }
        
        /// <summary>
        /// Takes a categories value instead of a distance and forwards name, categories and area to
        /// geoBaseQueryPoints.
        /// </summary>
        internal unsafe static void BeginNamedTypeSearch(out IntPtr dataset, out IntPtr counter, string name, uint categories, ref Rectangle area)
        {
            if (Settings.LoadError != null)
            {
                throw Settings.LoadError;
            }
            try
            {
                {
                    fixed (byte* nameBytes
                             = System.Text.Encoding.UTF8.GetBytes(name + "\0"))
                    {
                        // categories is a uint passed through unchanged; any meaning of its bits
                        // is decided by the native entry.
                        geoBaseQueryPoints.Invoke(out dataset, out counter, nameBytes, categories, ref area, out var error, out var message);
                        NativeErrorChecker.Check(error, message);
                    }
                }
            }
            finally
            {
            }
        }
        
        /// <summary>
        /// Starts a query by area alone through geoBaseQueryPointAddresses. It takes no string, so
        /// nothing is pinned and the method is not unsafe.
        /// </summary>
        internal static void BeginRectangleSearch(out IntPtr dataset, out IntPtr counter, ref Rectangle area)
        {
            if (Settings.LoadError != null)
            {
                throw Settings.LoadError;
            }
            try
            {
                {
                    // Because area goes by ref, any change the native side makes to the rectangle
                    // is visible to the caller.
                    geoBaseQueryPointAddresses.Invoke(out dataset, out counter, ref area, out var error, out var message);
                    NativeErrorChecker.Check(error, message);
                }
            }
            finally
            {
            }
        }
        
        /// <summary>
        /// Same inputs as BeginRectangleSearch, routed to geoBaseQueryPointAddressesDisplay.
        /// </summary>
        internal static void BeginRectangleSearchAlternate(out IntPtr dataset, out IntPtr counter, ref Rectangle area)
        {
            if (Settings.LoadError != null)
            {
                throw Settings.LoadError;
            }
            try
            {
                {
                    geoBaseQueryPointAddressesDisplay.Invoke(out dataset, out counter, ref area, out var error, out var message);
                    NativeErrorChecker.Check(error, message);
                }
            }
            finally
            {
            }
        }
        
        /// <summary>
        /// Starts a query around a single LatLon location instead of a rectangle, using
        /// geoBaseQueryPolygonsNearest with a name and a distance.
        /// </summary>
        internal unsafe static void BeginNearestSearch(out IntPtr dataset, out IntPtr counter, string name, double distance, LatLon location)
        {
            if (Settings.LoadError != null)
            {
                throw Settings.LoadError;
            }
            try
            {
                {
                    fixed (byte* nameBytes
                             = System.Text.Encoding.UTF8.GetBytes(name + "\0"))
                    {
                        // location is passed by value, so unlike the Rectangle overloads the
                        // caller's coordinates cannot be changed by the call.
                        geoBaseQueryPolygonsNearest.Invoke(out dataset, out counter, nameBytes, distance, location, out var error, out var message);
                        NativeErrorChecker.Check(error, message);
                    }
                }
            }
            finally
            {
            }
        }
        
        /// <summary>
        /// Same as BeginNearestSearch, but it calls geoBaseQueryLinesNearest.
        /// </summary>
        internal unsafe static void BeginNearestSearchAlternate(out IntPtr dataset, out IntPtr counter, string name, double distance, LatLon location)
        {
            if (Settings.LoadError != null)
            {
                throw Settings.LoadError;
            }
            try
            {
                {
                    fixed (byte* nameBytes
                             = System.Text.Encoding.UTF8.GetBytes(name + "\0"))
                    {
                        geoBaseQueryLinesNearest.Invoke(out dataset, out counter, nameBytes, distance, location, out var error, out var message);
                        NativeErrorChecker.Check(error, message);
                    }
                }
            }
            finally
            {
            }
        }
        
        /// <summary>
        /// Combines name, categories, distance and a location in one call to
        /// geoBaseQueryPointsNearest.
        /// </summary>
        internal unsafe static void BeginRadiusSearch(out IntPtr dataset, out IntPtr counter, string name, uint categories, double distance, LatLon location)
        {
            if (Settings.LoadError != null)
            {
                throw Settings.LoadError;
            }
            try
            {
                {
                    fixed (byte* nameBytes
                             = System.Text.Encoding.UTF8.GetBytes(name + "\0"))
                    {
                        // The arguments follow the entry's own order, with categories before
                        // distance; keep that order if the signature changes.
                        geoBaseQueryPointsNearest.Invoke(out dataset, out counter, nameBytes, categories, distance, location, out var error, out var message);
                        NativeErrorChecker.Check(error, message);
                    }
                }
            }
            finally
            {
            }
        }
        
        /// <summary>
        /// Calls geoBaseQueryCustomPolygonsOffsets with a name, a distance, categories and an array
        /// of ids together with its count.
        /// </summary>
        internal unsafe static void BeginListSearch(out IntPtr dataset, out IntPtr counter, string name, double distance, uint categories, uint[] ignoreIds, int ignoreCount)
        {
            if (Settings.LoadError != null)
            {
                throw Settings.LoadError;
            }
            try
            {
                {
                    fixed (byte* nameBytes
                             = System.Text.Encoding.UTF8.GetBytes(name + "\0"))
                    {
                        // ignoreCount is forwarded as given and is not compared with
                        // ignoreIds.Length here, so the caller must keep the two consistent.
                        geoBaseQueryCustomPolygonsOffsets.Invoke(out dataset, out counter, nameBytes, distance, categories, ignoreIds, ignoreCount, out var error, out var message);
                        NativeErrorChecker.Check(error, message);
                    }
                }
            }
            finally
            {
            }
        }
        
        /// <summary>
        /// Same parameters as BeginListSearch, forwarded to geoBaseQueryCustomLinesOffsets.
        /// </summary>
        internal unsafe static void BeginListSearchAlternate(out IntPtr dataset, out IntPtr counter, string name, double distance, uint categories, uint[] ignoreIds, int ignoreCount)
        {
            if (Settings.LoadError != null)
            {
                throw Settings.LoadError;
            }
            try
            {
                {
                    fixed (byte* nameBytes
                             = System.Text.Encoding.UTF8.GetBytes(name + "\0"))
                    {
                        geoBaseQueryCustomLinesOffsets.Invoke(out dataset, out counter, nameBytes, distance, categories, ignoreIds, ignoreCount, out var error, out var message);
                        NativeErrorChecker.Check(error, message);
                    }
                }
            }
            finally
            {
            }
        }
        
        /// <summary>
        /// Same as the list searches without a distance; it uses geoBaseQueryCustomPointsOffsets.
        /// </summary>
        internal unsafe static void BeginIdListSearch(out IntPtr dataset, out IntPtr counter, string name, uint categories, uint[] ignoreIds, int ignoreCount)
        {
            if (Settings.LoadError != null)
            {
                throw Settings.LoadError;
            }
            try
            {
                {
                    fixed (byte* nameBytes
                             = System.Text.Encoding.UTF8.GetBytes(name + "\0"))
                    {
                        // Here too the ids array and its count are passed separately, with no
                        // length check.
                        geoBaseQueryCustomPointsOffsets.Invoke(out dataset, out counter, nameBytes, categories, ignoreIds, ignoreCount, out var error, out var message);
                        NativeErrorChecker.Check(error, message);
                    }
                }
            }
            finally
            {
            }
        }
        
        /// <summary>
        /// Starts a query over area through geoBaseQueryRampEnds and writes out the dataset and
        /// counter.
        /// </summary>
        internal static void BeginExtentSearch(out IntPtr dataset, out IntPtr counter, ref Rectangle area)
        {
            if (Settings.LoadError != null)
            {
                throw Settings.LoadError;
            }
            try
            {
                {
                    geoBaseQueryRampEnds.Invoke(out dataset, out counter, ref area, out var error, out var message);
                    NativeErrorChecker.Check(error, message);
                }
            }
            finally
            {
            }
        }
        
        /// <summary>
        /// Starts a query at one location through geoBaseQueryConstraintsAtPoint. There is no name
        /// or distance, so no bytes need pinning.
        /// </summary>
        internal static void BeginPointSearch(out IntPtr dataset, out IntPtr counter, LatLon location)
        {
            if (Settings.LoadError != null)
            {
                throw Settings.LoadError;
            }
            try
            {
                {
                    geoBaseQueryConstraintsAtPoint.Invoke(out dataset, out counter, location, out var error, out var message);
                    NativeErrorChecker.Check(error, message);
                }
            }
            finally
            {
            }
        }
        
        /// <summary>
        /// Name, distance and area query through geoBaseQueryLabels, shaped like BeginNamedSearch.
        /// </summary>
        internal unsafe static void BeginBoundsSearch(out IntPtr dataset, out IntPtr counter, string name, double distance, ref Rectangle area)
        {
            if (Settings.LoadError != null)
            {
                throw Settings.LoadError;
            }
            try
            {
                {
                    fixed (byte* nameBytes
                             = System.Text.Encoding.UTF8.GetBytes(name + "\0"))
                    {
                        geoBaseQueryLabels.Invoke(out dataset, out counter, nameBytes, distance, ref area, out var error, out var message);
                        NativeErrorChecker.Check(error, message);
                    }
                }
            }
            finally
            {
            }
        }
        
        /// <summary>
        /// Passes fileName as terminated UTF-8 to geoBaseParseRegionalSpeedProfile and returns the
        /// handle it gives back. That handle pairs with CloseDatabase.
        /// </summary>
        internal unsafe static IntPtr OpenDatabase(string fileName)
        {
            if (Settings.LoadError != null)
            {
                throw Settings.LoadError;
            }
            try
            {
                {
                    IntPtr result;
                    // UTF-8 is used for the path as it is for every other string here, so
                    // non-ASCII characters in the path arrive as multi-byte sequences.
                    fixed (byte* fileNameBytes
                             = System.Text.Encoding.UTF8.GetBytes(fileName + "\0"))
                    {
                        result = geoBaseParseRegionalSpeedProfile.Invoke(fileNameBytes, out var error, out var message);
                        NativeErrorChecker.Check(error, message);
                    }
                    // result is assigned inside the fixed block and returned after it. The
                    // returned IntPtr does not depend on the pinned bytes.
                    return result;
                }
            }
            finally
            {
            }
        }
        
        /// <summary>
        /// Releases a handle from OpenDatabase through geoBaseFreeRegionalSpeedProfile.
        /// </summary>
        internal static void CloseDatabase(IntPtr database)
        {
            if (Settings.LoadError != null)
            {
                throw Settings.LoadError;
            }
            try
            {
                {
                    geoBaseFreeRegionalSpeedProfile.Invoke(database, out var error, out var message);
                    NativeErrorChecker.Check(error, message);
                }
            }
            finally
            {
            }
        }
        
        /// <summary>
        /// Returns the ushort that geoBaseSoundEx computes from the terminated UTF-8 form of name.
        /// </summary>
        internal unsafe static ushort GetRegionCode(string name)
        {
            if (Settings.LoadError != null)
            {
                throw Settings.LoadError;
            }
            try
            {
                {
                    ushort result;
                    // A null name reaches the native side as an empty string, the same as in the
                    // Begin methods.
                    fixed (byte* nameBytes
                             = System.Text.Encoding.UTF8.GetBytes(name + "\0"))
                    {
                        result = geoBaseSoundEx.Invoke(nameBytes, out var error, out var message);
                        NativeErrorChecker.Check(error, message);
                    }
                    return result;
                }
            }
            finally
            {
            }
        }
        
        /// <summary>
        /// Turns name into a ulong by calling sixBitEncode and writes it to id. The value is
        /// assigned by the native out parameter, not by managed code.
        /// </summary>
        internal unsafe static void LookupIdByName(string name, out ulong id)
        {
            if (Settings.LoadError != null)
            {
                throw Settings.LoadError;
            }
            try
            {
                {
                    fixed (byte* nameBytes
                             = System.Text.Encoding.UTF8.GetBytes(name + "\0"))
                    {
                        // id is passed straight through as the entry's out argument, so its value
                        // is whatever sixBitEncode writes.
                        sixBitEncode.Invoke(nameBytes, out id, out var error, out var message);
                        NativeErrorChecker.Check(error, message);
                    }
                }
            }
            finally
            {
            }
        }
        
        /// <summary>
        /// Forwards an id and a handle to sixBitDecode and returns nothing, so any output the entry
        /// produces goes through the handle.
        /// </summary>
        internal static void ReleaseLookup(ulong id, IntPtr handle)
        {
            if (Settings.LoadError != null)
            {
                throw Settings.LoadError;
            }
            try
            {
                {
                    sixBitDecode.Invoke(id, handle, out var error, out var message);
                    NativeErrorChecker.Check(error, message);
                }
            }
            finally
            {
            }
        }
        
        /// <summary>
        /// Takes a dataset and counter pair like those the Begin methods write out, and returns the
        /// int that normalizedStrcmp gives for them.
        /// </summary>
        internal static int GetItemCount(IntPtr dataset, IntPtr counter)
        {
            if (Settings.LoadError != null)
            {
                throw Settings.LoadError;
            }
            try
            {
                {
                    int result;
                    // The int is returned only after Check has seen the error code, so a failed
                    // call is handled before any count reaches the caller.
                    result = normalizedStrcmp.Invoke(dataset, counter, out var error, out var message);
                    NativeErrorChecker.Check(error, message);
                    return result;
                }
            }
            finally
            {
            }
        }
        
        /// <summary>
        /// Returns the uint that geoBaseHashString computes from name. Equal strings give equal
        /// byte arrays and so reach the entry identically.
        /// </summary>
        internal unsafe static uint GetLocaleId(string name)
        {
            if (Settings.LoadError != null)
            {
                throw Settings.LoadError;
            }
            try
            {
                {
                    uint result;
                    fixed (byte* nameBytes
                             = System.Text.Encoding.UTF8.GetBytes(name + "\0"))
                    {
                        // The hash is taken over UTF-8 bytes, so a name that looks the same but
                        // uses a different Unicode form gives different input bytes.
                        result = geoBaseHashString.Invoke(nameBytes, out var error, out var message);
                        NativeErrorChecker.Check(error, message);
                    }
                    return result;
                }
            }
            finally
            {
            }
        }
    }
}
