/*
 * Maps JSON type names to IJSONSerializable types and converts those objects to and from JSON
 * text. A static constructor scans every loaded assembly and registers each type that implements
 * IJSONSerializable and has a parameterless constructor, keyed by the JSONName of a throwaway
 * instance. Serializing writes that name under a reserved "__n" key, and deserializing reads the
 * name back to choose the type to create. If a name is unknown, all assemblies are scanned once
 * more per process. A shared mutex guards the registry and the re-scan flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Diagnostics;
using Zennetia.GeoBase.Nii.JSON;
using App.Geocoding;

namespace Zennetia.GeoBase.Serialization
{
    /// <summary>
    /// The JSONFormatter class contains functions for serializing and deserializing
    /// IJSONSerializable objects to and from their JSON representations.
    ///
    /// All IJSONSerializable Objects that are needed to be deserialized, must be part of
    /// the master list of IJSONSerializable Objects that the JSONFormatter class maintains.
    /// </summary>
    public static class JSONFormatter
    {
        /// <summary>
        /// Reserved key prefix. User keys and names from other assemblies may not start with it.
        /// </summary>
        private static readonly string typeNameTag = "__";
        /// <summary>
        /// Key that carries the JSONName. Because it begins with the reserved prefix, it cannot
        /// clash with the keys an object writes.
        /// </summary>
        private static readonly string jsonNameTag = "__n";

        private static Dictionary<string, Type> serializableTypes = new Dictionary<string, Type>();

        static bool typesReRegistered = false;

        private static readonly object mutex = new object();

        /// <summary>
        /// Set only when the executing assembly's own types fail to load. It is reset at the start
        /// of each full scan and selects the error message in Deserialize.
        /// </summary>
        static bool failedToLoadAssembly = false;
        
        static JSONFormatter()
        {
            RegisterIJSONSerializables();
        }

        private static void RegisterIJSONSerializables()
        {
            // Cleared so that only the outcome of the latest scan counts.
            failedToLoadAssembly = false;
            
            Log.Debug("Registering IJSONSerializable types.");

            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                RegisterTypesFromAssembly( a );
            }

            var serializableTypeNames = new List<string>();
            foreach( var type in serializableTypes.Values )
            {
                serializableTypeNames.Add( type.Name );
            }

            Log.Debug( "IJSONSerialiazable types registered: {0}.",string.Join( ", ", serializableTypeNames.ToArray() ) );

        }
        /// <summary>
        /// A later registration of the same JSONName replaces the earlier one. Types from other
        /// assemblies that use the reserved prefix cause an InvalidOperationException, which also
        /// ends the scan of that assembly.
        /// </summary>
        internal static void RegisterTypesFromAssembly( Assembly assembly )
        {
            Type[] typesToLoad;
            try
            {
                typesToLoad = assembly.GetTypes();
            }
            catch ( ReflectionTypeLoadException ex )
            {
                Log.Error( "Failed to load assembly {0}, when registering IJSONSerializble types.\nError message: {1}", assembly.FullName, ex.Message );
                if ( assembly == Assembly.GetExecutingAssembly() )
                {
                    failedToLoadAssembly = true;
                    Log.Error("Ensure the IIS app pool is running with the correct .NET framework version.");
                }
                foreach ( var loaderEx in ex.LoaderExceptions )
                {
                    Log.LogException( loaderEx, "Loader Exception" );
                }
                // The partially loaded array has null entries for types that failed, which the
                // null check below skips.
                typesToLoad = ex.Types;
            }
            foreach ( Type t in typesToLoad )
            {
                // A parameterless constructor is required because the instance is created here to
                // read JSONName, and again by Activator when deserializing.
                if ( t != null && t.GetInterfaces().Contains( typeof( IJSONSerializable ) ) && t.GetConstructor( Type.EmptyTypes ) != null )
                {
                    var instance = (IJSONSerializable) Activator.CreateInstance( t );
                    lock ( mutex )
                    {
                        if ( serializableTypes.ContainsKey( instance.JSONName ) )
                        {
                            Log.Debug( "Overridden existing IJSONSerializable type with JSON name: {0}", instance.JSONName );
                        }
                        // Only the executing assembly may use the reserved "__" prefix in its
                        // names.
                        if ( assembly == Assembly.GetExecutingAssembly() )
                        {
                            serializableTypes[instance.JSONName] = t;
                        }
                        else
                        {
                            if ( instance.JSONName.StartsWith( typeNameTag ) )
                            {
                                throw new InvalidOperationException( "Cannot register a JSONName beginning with the reserved prefix \"__\"." );
                            }
                            serializableTypes[instance.JSONName] = t;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The text is parsed into the library object and then wrapped, so the type lookup below
        /// works on the "__n" key.
        /// </summary>
        public static T Deserialize<T>(string jsonString) where T : IJSONSerializable
        {
            var parsed = new Nii.JSON.JSONObject(jsonString);
            JSONObject jsonObj = new JSONObject(parsed);
            return Deserialize<T>(jsonObj);
        }

        /// <summary>
        /// No type name is added and keys are not checked, so the output cannot be read back by
        /// Deserialize&lt;T&gt;.
        /// </summary>
        public static string Serialize(JSONObject jsonObject )
        {
            var tempObject = JSONSerializer( jsonObject );

            return  tempObject.ToString();
        }

        /// <summary>
        /// Keys are checked before "__n" is added, so the object's own keys cannot overwrite the
        /// type name.
        /// </summary>
        public static string Serialize(IJSONSerializable serializableObject)
        {
            var jsonObject = serializableObject.ToJSON();
            CheckForKeyConflicts(jsonObject);
            jsonObject[jsonNameTag] = serializableObject.JSONName;

            var tempObject = JSONSerializer( jsonObject );

            return tempObject.ToString();
        }

        /// <summary>Other objects, such as [JSONSerializable] ones, go through the attribute-driven InternalJSONFormatter.</summary>
        public static string Serialize(object serializableObject) => Internal.InternalJSONFormatter.Serialize(serializableObject);
        /// <summary>
        /// Counterpart of the object overload above, likewise handled by InternalJSONFormatter.
        /// </summary>
        public static object Deserialize(string jsonString, Type type) => Internal.InternalJSONFormatter.Deserialize(jsonString, type);

        /// <summary>
        /// The first lookup uses the current registry. If it fails, a rescan can pick up assemblies
        /// loaded after the static constructor ran. The name in the exception falls back to
        /// "TypeNameTagNotFound" when the key is absent.
        /// </summary>
        internal static T Deserialize<T>( JSONObject jsonObj ) where T : IJSONSerializable
        {
            T result;
            if ( TryGetIJSONSerializableByTypeTag(jsonObj, out result) )
            {
                return result; 
            }
            // Re-registration happens only once per process, so unknown names fail after one
            // more lookup afterwards.
            lock ( mutex )
            {
                if ( !typesReRegistered )
                {
                    // This flag and the re-registration are taken under the mutex.
                    typesReRegistered = true;
                    Log.Debug( "Re-Registering IJSONSerializableTypes" );
                    // RegisterTypesFromAssembly locks the same mutex again; C# locks are
                    // re-entrant, so this does not deadlock.
                    RegisterIJSONSerializables();
                }
            }
            // Looked up again even when another thread re-registered, as the type may be there now.
            if ( TryGetIJSONSerializableByTypeTag( jsonObj, out result ) )
            {
                return result;
            }
            
            var typeName = jsonObj.Get<string>( jsonNameTag, "TypeNameTagNotFound" );
            if ( failedToLoadAssembly )
            {
                throw new UnknownJSONTypeException( "The geobase.net assembly was not correctly loaded, ensure IIS is using the correct .NET Framework version." );
            }
            throw new UnknownJSONTypeException( String.Format("The typename {0} is not IJSONSerializable.", typeName) );
        }

        /// <summary>
        /// A missing or empty "__n" value returns false without touching the registry. Only the
        /// dictionary read is locked; the instance is created and filled outside the lock. The cast
        /// throws InvalidCastException if the registered type is not a T.
        /// </summary>
        private static bool TryGetIJSONSerializableByTypeTag< T >( JSONObject jsonObj, out T result ) where T : IJSONSerializable
        {
            var typeName = jsonObj.Get( jsonNameTag, string.Empty );
            Type type = null;
            bool found;
            lock ( mutex )
            {
                found = !String.IsNullOrEmpty( typeName ) && serializableTypes.TryGetValue( typeName, out type );
            }
            if ( found )
            {
                var outType = (T) Activator.CreateInstance( type );
                outType.FromJSON( jsonObj );

                result = outType;
                return true;
            }
            result = default(T);
            return false;
        }

        /// <summary>
        /// Any key with the "__" prefix is rejected, including "__n" itself.
        /// </summary>
        private static void CheckForKeyConflicts(JSONObject jsonObject)
        {
            foreach ( var key in jsonObject.Keys )
            {
                if ( key.StartsWith( typeNameTag ) )
                {
                    throw new InvalidJSONNameException( "JSON names starting with \"__\" are reserved." );
                }
            }
        }

        private static Nii.JSON.JSONObject JSONSerializer( JSONObject jsonObject )
        {
            var set = new Set< object >();
            return JSONSerializer( set, jsonObject );
        }

        /// <summary>
        /// objPath holds the values on the route from the root to this object. Each key gets its
        /// own copy, so values in sibling keys do not count as repeats. IJSONSerializable values
        /// recurse with the copy that includes them, while nested JSONObject and JSONArray values
        /// recurse with the incoming path. Other values are copied as they are.
        /// </summary>
        private static Nii.JSON.JSONObject JSONSerializer( Set<object> objPath, JSONObject jsonObject )
        {
            var outputJSON = new Nii.JSON.JSONObject();

            foreach (string key in jsonObject.Keys)
            {
                object value = jsonObject[key];

                if ( value != null && objPath.Contains( value ) )
                {
                    throw new CircularReferenceException( "JSONObject contains circular references. This is not allowed." );
                }

                var newObjPath = new Set< object >( objPath );

                if ( value != null )
                {
                    newObjPath.Add( value );
                }

                if ( value is IJSONSerializable ) 
                {
                    var tempObject = value as IJSONSerializable;

                    JSONObject tempJObj = tempObject.ToJSON();
                    CheckForKeyConflicts(tempJObj);
                    // Nested serializable objects get their own "__n" tag, so they can also be
                    // rebuilt by type name.
                    tempJObj[jsonNameTag] = tempObject.JSONName;

                    value = JSONSerializer(newObjPath,tempJObj);
                }
                else if ( value is JSONObject )
                {
                    value = JSONSerializer( objPath, value as JSONObject );
                }
                else if( value is JSONArray )
                {
                    value = JSONArraySerializer( objPath, value as JSONArray );
                }
                outputJSON[key] = value;
            }

            // Build the final JSON object
            var result = new Nii.JSON.JSONObject( outputJSON.getDictionary() );

            return result;
        }

        /// <summary>
        /// Elements that are JSONObject or JSONArray are converted recursively with the same path.
        /// All other elements, IJSONSerializable ones included, are added unchanged.
        /// </summary>
        private static EncodedStops JSONArraySerializer(Set<object> objPath, JSONArray jsonArr)
        {
            var primitiveArray = new EncodedStops();

            foreach (object value in jsonArr)
            {
                object element = value;
                if (element is JSONObject)
                {
                    element = JSONSerializer(objPath, element as JSONObject);
                }
                else if (element is JSONArray)
                {
                    element = JSONArraySerializer(objPath, element as JSONArray);
                }

                primitiveArray.Add(element);
            }
            return primitiveArray;
        }
    }
}
