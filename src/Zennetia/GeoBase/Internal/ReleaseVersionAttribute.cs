/*
 * Declares a memberless attribute that can only mark code.
 */
using System;

namespace Zennetia.GeoBase.Internal
{
	class ReleaseVersionAttribute : Attribute
	{
		public ReleaseVersionAttribute()
		{
		}
	}
}
