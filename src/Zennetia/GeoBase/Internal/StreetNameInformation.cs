using System;
using System.Collections.Generic;

namespace Zennetia.GeoBase.Internal
{
	/// <summary>
	/// A street name split into prefix, type before, basename, type after and suffix.
	/// </summary>
	public abstract class StreetNameInformation
	{
		public enum NameComponent
		{
			Prefix,
			TypeBefore,
			Basename,
			TypeAfter,
			Suffix
		}

		protected static readonly NameComponent[] OrderedComponents =
		{
			NameComponent.Prefix, NameComponent.TypeBefore, NameComponent.Basename, NameComponent.TypeAfter, NameComponent.Suffix
		};

		protected readonly Dictionary<NameComponent, string> NameComponents = new Dictionary<NameComponent, string>();

		/// <summary>
		/// The components joined in order by single spaces, skipping unset or empty ones.
		/// </summary>
		public virtual string FullName
		{
			get
			{
				List<string> parts = new List<string>();
				foreach( NameComponent component in OrderedComponents )
				{
					string part = GetNameComponent( component );
					if( !String.IsNullOrEmpty( part ) )
						parts.Add( part.Trim() );
				}
				return String.Join( " ", parts.ToArray() );
			}
		}

		public virtual string Prefix
		{
			get { return GetNameComponent( NameComponent.Prefix ); }
			set { SetNameComponent( NameComponent.Prefix, value ); }
		}

		public virtual string TypeBefore
		{
			get { return GetNameComponent( NameComponent.TypeBefore ); }
			set { SetNameComponent( NameComponent.TypeBefore, value ); }
		}

		public virtual string Basename
		{
			get { return GetNameComponent( NameComponent.Basename ); }
			set { SetNameComponent( NameComponent.Basename, value ); }
		}

		public virtual string TypeAfter
		{
			get { return GetNameComponent( NameComponent.TypeAfter ); }
			set { SetNameComponent( NameComponent.TypeAfter, value ); }
		}

		public virtual string Suffix
		{
			get { return GetNameComponent( NameComponent.Suffix ); }
			set { SetNameComponent( NameComponent.Suffix, value ); }
		}

		/// <summary>
		/// Null when the component was never set.
		/// </summary>
		string GetNameComponent( NameComponent component )
		{
			string label;
			return NameComponents.TryGetValue( component, out label ) ? label : null;
		}

		internal virtual void SetNameComponent( NameComponent component, string label )
		{
			NameComponents[component] = label;
		}

		/// <summary>
		/// Stores the label with a space on the side that faces the basename, so that the
		/// components concatenated without separators give the full name.
		/// </summary>
		internal virtual void SetNameComponentWithSeparator( NameComponent component, string label )
		{
			if( String.IsNullOrEmpty( label ) || component == NameComponent.Basename )
				SetNameComponent( component, label );
			else if( component < NameComponent.Basename )
				SetNameComponent( component, label + " " );
			else
				SetNameComponent( component, " " + label );
		}

		/// <summary>
		/// Whether the component's text runs on to the start of the next present component
		/// instead of using its own length. A name whose spans are the input's spans uses neither.
		/// </summary>
		protected virtual bool ShouldUseNoBasenameSubstitutes( NameComponent component )
		{
			return false;
		}

		/// <summary>
		/// Whether the component's text starts at the end of the previous present component.
		/// </summary>
		protected virtual bool ShouldUseInputLengthSubstitutes( NameComponent component )
		{
			return false;
		}
	}
}
