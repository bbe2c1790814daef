/*
 * Serializes an ArrayList for the JSON formatter as its count and its element array. It rebuilds
 * the list by creating the expected type through its parameterless constructor and re-adding the
 * elements. A helper also reads optional values without failing when they are absent.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.Serialization;

namespace Zennetia.GeoBase.Internal
{
	public static class SurrogateHelper
	{
		/// <summary>
		/// Finds a parameterless constructor, public or not, and returns null when there is none.
		/// </summary>
		public static object CreateInstance( Type t )
		{
			ConstructorInfo info =
				t.GetConstructor(
					BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy,
					null, Type.EmptyTypes, null );

			object obj = null;

			if( info != null )
			{
				obj = info.Invoke( null );
			}

			return obj;
		}

		/// <summary>
		/// A missing entry raises SerializationException, which is swallowed, so value keeps
		/// whatever the caller put in it.
		/// </summary>
		public static void TryGetOptionalValue<T>( SerializationInfo info, string name, ref T value )
		{
			try
			{
				value = (T)info.GetValue( name, typeof( T ) );
			}
			catch( SerializationException )
			{
			}
		}
	}

	public class ArrayListSurrogate : IJSONSerializationSurrogate
	{
		#region IJSONSerializationSurrogate Members
		public void Serialize( object obj, SerializationInfo info )
		{
			ArrayList list = (ArrayList)obj;
			info.AddValue( "_size", list.Count );
			object[] items = new object[list.Count];
			list.CopyTo( items, 0 );
			info.AddValue( "_items", items );
		}

		public object Deserialize( SerializationInfo info, Type expectedType )
		{
			// Only _items is read back; the count comes from the array length, not from _size.
			ArrayList list = (ArrayList)SurrogateHelper.CreateInstance( expectedType );
			object[] _items = (object[])( info.GetValue( "_items", typeof( object[] ) ) );
			for( int i = 0; i < _items.Length; i++ )
			{
				list.Add( _items[i] );
			}
			return list;
		}

		public System.Version MinVersion
		{
			get { return InternalJSONFormatter.MinVersion; }
		}
		#endregion
	}
}
