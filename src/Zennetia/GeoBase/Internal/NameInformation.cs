/*
 * Splits a street name into prefix, type-before, basename, type-after and suffix strings, using
 * positions and lengths returned by the native library. The constructor encodes the name as UTF-8
 * and fetches the native name info through a short-lived handle. It copies each component's
 * position and length into two dictionaries, then calls ParseComponents to fill NameComponents.
 * Positions index into the UTF-8 byte array, so substrings are cut on bytes and then decoded. The
 * component setters throw NotSupportedException, so the parsed result cannot be edited through
 * them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zennetia.GeoBase.IO;
using App.Geocoding;

namespace Zennetia.GeoBase.Internal
{
	public class NameInformation : StreetNameInformation
	{
		/// <summary>
		/// Filled once in the constructor; its hasNameInfo flag decides whether any components are
		/// parsed.
		/// </summary>
		internal readonly GBMarshalHelper.gb_name_info nativeNameInfo;

		byte[] fullNamebytes;

		Dictionary<NameComponent, int> inputPosition;
		Dictionary<NameComponent, int> inputLength;

		string fullName;

		const int weights_buffer_length = 256;

		internal NameInformation( string fullName, int region_id, uint weights )
		{
			fullNamebytes = Encoding.UTF8.GetBytes( fullName );
			this.fullName = fullName;

			// The handle is released right after GetNameInfo, so only the copied nativeNameInfo
			// outlives the constructor.
			var weightsRef = NativeMethods.OpenHandle( region_id, weights );
			NativeMethods.GetNameInfo( weightsRef, out nativeNameInfo );
			NativeMethods.ReleaseHandle( weightsRef );

			// Basename takes baseLoc and baseLen, while the other four components take the mno
			// position and length pairs; all values are byte offsets into fullNamebytes.
			inputPosition = new Dictionary<NameComponent, int>
			{
				{ NameComponent.Prefix, (int)nativeNameInfo.mno.prefix.pos },
				{ NameComponent.TypeBefore, (int)nativeNameInfo.mno.typBef.pos },
				{ NameComponent.Basename, (int)nativeNameInfo.baseLoc },
				{ NameComponent.TypeAfter, (int)nativeNameInfo.mno.typAft.pos },
				{ NameComponent.Suffix, (int)nativeNameInfo.mno.suffix.pos }
			};

			inputLength = new Dictionary<NameComponent, int>
			{
				{ NameComponent.Prefix, (int)nativeNameInfo.mno.prefix.len },
				{ NameComponent.TypeBefore, (int)nativeNameInfo.mno.typBef.len },
				{ NameComponent.Basename, (int)nativeNameInfo.baseLen },
				{ NameComponent.TypeAfter, (int)nativeNameInfo.mno.typAft.len },
				{ NameComponent.Suffix, (int)nativeNameInfo.mno.suffix.len }
			};

			ParseComponents();
		}

		void ParseComponents()
		{
			// When the native info reports no detail, NameComponents is left untouched.
			if( nativeNameInfo.hasNameInfo == 0 )
				return;

			foreach( NameComponent component in OrderedComponents )
			{
				if( inputLength[component] == 0 )
				{
					NameComponents[component] = String.Empty;
					continue;
				}

				// In this case the text runs from the component's own start to the start of the
				// next non-empty component, searching forward. If none is found, the substitute is
				// the component itself and the length passed is zero.
				if( ShouldUseNoBasenameSubstitutes( component ) )
				{
					NameComponent positionSubstitute = FindInputPositionSubstituteNoBasename( component );
					NameComponents[component] = InputSubstring(
						inputPosition[component],
						inputPosition[positionSubstitute] - inputPosition[component] );
					continue;
				}

				// In this case the text runs from the end of the nearest earlier non-empty
				// component to this component's end. For example, with the current component at 10
				// with length 5 and the earlier one at 0 with length 6, the slice starts at 6 and
				// is 9 bytes long.
				if( ShouldUseInputLengthSubstitutes( component ) )
				{
					NameComponent lengthSubstitute = FindInputLengthSubstitute( component );

					int leftPosition = inputPosition[component] + inputLength[component];
					int rightPosition = inputPosition[lengthSubstitute] + inputLength[lengthSubstitute];

					NameComponents[component] = InputSubstring( rightPosition, leftPosition - rightPosition );
					continue;
				}

				NameComponents[component] = InputSubstring( inputPosition[component], inputLength[component] );
			}
		}

		/// <summary>
		/// Cuts on byte offsets before decoding, because the native positions count UTF-8 bytes,
		/// not characters.
		/// </summary>
		string InputSubstring( int posDelta, int length )
		{
			byte[] buffer = ByteString.Substring( fullNamebytes, posDelta, length );
			return Encoding.UTF8.GetString( buffer, 0, buffer.Length );
		}

		public bool HasDetail
		{
			get { return nativeNameInfo.hasNameInfo != 0; }
		}

		NameComponent FindInputPositionSubstituteNoBasename( NameComponent component )
		{
			return FindInputSubstitute( component, true );
		}

		NameComponent FindInputLengthSubstitute( NameComponent component )
		{
			return FindInputSubstitute( component, false );
		}

		/// <summary>
		/// Walks OrderedComponents from the starting component, forward or backward, and returns
		/// the first neighbour with a non-zero input length. If there is none, it returns the start
		/// component itself.
		/// </summary>
		NameComponent FindInputSubstitute( NameComponent startComponent, bool searchForward )
		{
			Func<int, int> nextIndex;
			Predicate<int> valid;
			if( searchForward )
			{
				nextIndex = (i) => i + 1;
				valid = (i) => i < OrderedComponents.Length;
			}
			else
			{
				nextIndex = (i) => i - 1;
				valid = (i) => i >= 0;
			}

			int start = ArrayUtils.FindIndex<NameComponent>( OrderedComponents, (c) => c == startComponent );

			int i = nextIndex( start );
			while( valid( i ) )
			{
				NameComponent testComponent = OrderedComponents[i];
				if( inputLength[testComponent] != 0 )
				{
					return testComponent;
				}

				i = nextIndex( i );
			}
			return startComponent;
		}

		public override string FullName
		{
			get { return fullName; }
		}

		public override string Prefix
		{
			set { throw new NotSupportedException(); }
		}

		public override string TypeAfter
		{
			set { throw new NotSupportedException(); }
		}

		public override string Basename
		{
			set { throw new NotSupportedException(); }
		}

		public override string TypeBefore
		{
			set { throw new NotSupportedException(); }
		}

		public override string Suffix
		{
			set { throw new NotSupportedException(); }
		}


		/// <summary>
		/// Both native buffers are freed in finally, so they are released even if InitializeBuffer
		/// or the conversion throws. The output buffer is 256 bytes, and that size is passed to
		/// InitializeBuffer.
		/// </summary>
		public static string GetNormalizedString( int fileNo, string str )
		{
			IntPtr pStr = StringUtil.StringToLocStrPtr( str );
			IntPtr pWeights = NativeMemory.AllocateBuffer( weights_buffer_length );
			try
			{
				NativeMethods.InitializeBuffer( fileNo, pStr, pWeights, weights_buffer_length );
				return StringUtil.LocStrPtrToString( pWeights );
			}
			finally
			{
				NativeMemory.FreeBuffer( pStr );
				NativeMemory.FreeBuffer( pWeights );
			}
		}

		internal override void SetNameComponent( NameComponent component, string label )
		{
			throw new NotSupportedException();
		}

		internal override void SetNameComponentWithSeparator( NameComponent component, string label )
		{
			throw new NotSupportedException();
		}
	}
}
