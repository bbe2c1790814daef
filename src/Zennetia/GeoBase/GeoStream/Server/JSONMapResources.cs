/*
 * Serves JSON-RPC lookups of vector styles and style supplements from VectorStyleRegistry. Every
 * failure (an unparseable version, a missing style or supplement, or a supplement that cannot
 * combine) gives null rather than an exception, and the registry's error text is discarded. The
 * two-argument GetVectorStyle forwards with empty arrays and so returns the plain style. The
 * four-argument overload also merges the requested supplements into the style.
 */
using System.Collections.Generic;
using App.Geocoding;
using Zennetia.GeoBase.Mapping.VectorStyles;

namespace Zennetia.GeoBase.GeoStream.Server
{
	// A handler for JSON responses to Mapping-specific requests
	public class JSONMapResources : JSONHandler
	{
		public JSONMapResources()
		{}

		[JsonRpcMethod("GetVectorSupplement", true)]
		internal Supplement GetVectorSupplement(string supplementName, string style,
													string version)
		{
			VectorStyleVersion parsedVersion;
			if (!VectorStyleVersion.TryParse(version, out parsedVersion))
                return null;
			Supplement supplement;
			string error;
			if (!VectorStyleRegistry.TryGetSupplementVersion(supplementName, style, parsedVersion, out supplement, out error))
				return null;
			return supplement;
		}

		[JsonRpcMethod("GetVectorStyle", true)]
		internal override ResolvedStyle GetVectorStyle(string name, string version)
		{
			// Empty arrays skip the supplement step, so this returns the style as registered.
			return GetVectorStyle(name, version, new string[0], new string[0]);
		}

		[JsonRpcMethod("GetVectorStyle", true)]
		internal ResolvedStyle GetVectorStyle(string styleName, string version, 
                                            string[] supplementNames, string[] supplementVersions)
		{
            VectorStyleVersion parsedStyleVersion;
            if (!VectorStyleVersion.TryParse(version, out parsedStyleVersion))
                return null;
            ResolvedStyle loadedStyle;
            string error;
            if (!VectorStyleRegistry.TryGetStyleVersion(styleName, parsedStyleVersion, out loadedStyle, out error))
                return null;

			// Null or empty supplementNames return the loaded style unchanged.
			if (supplementNames != null && supplementNames.Length > 0)
				// Load any supplements
				return LoadSupplements(loadedStyle, supplementNames, supplementVersions);
			return loadedStyle;
		}

		/// <summary>
		/// Pairs each name with the version at the same index, so supplementVersions must be at
		/// least as long as supplementNames or indexing throws.
		/// </summary>
		private ResolvedStyle LoadSupplements(ResolvedStyle loadedStyle, string[] supplementNames, string[] supplementVersions)
		{
			var supplements = new List<Supplement>();
			for (int ind = 0; ind < supplementNames.Length; ind++)
			{
                VectorStyleVersion parsedStyleVersion;
                Supplement loadedSupplement;
                string error;
                // Each supplement is looked up under the loaded style's Name. With three
                // supplements, if the second fails to parse, load or combine, the whole call
                // returns null and nothing is merged.
                if (!VectorStyleVersion.TryParse(supplementVersions[ind], out parsedStyleVersion)
                    || !VectorStyleRegistry.TryGetSupplementVersion(supplementNames[ind], loadedStyle.Name, parsedStyleVersion, out loadedSupplement, out error)
                    || !loadedStyle.CanCombine(loadedSupplement, out error))
                    return null;

                supplements.Add(loadedSupplement);
			}

           // Combine the style and its supplements together
           return loadedStyle.Combine(supplements);
		}
	}
}
