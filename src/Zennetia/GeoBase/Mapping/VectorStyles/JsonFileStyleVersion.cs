/*
 * Carries another vector style definition's name, version and JSON, writes them back out as a JSON
 * object, and refuses every supplement combination.
 */
using Zennetia.GeoBase.Serialization;
using Zennetia.GeoBase.Internal;
using App.Geocoding;

namespace Zennetia.GeoBase.Mapping.VectorStyles
{
	[Unobfuscated]
	class JsonFileStyleVersion : JsonVectorDefinitionBase
	{
		public JsonFileStyleVersion(JsonVectorDefinitionBase style)
		{
			Name = style.Name;
			Version = style.Version;
			Json = style.Json;
		}
		
		public override string JSONName
		{
			get { return "__JsonFileStyleVersion";}
		}
		
		public override JSONObject ToJSON()
		{
			// The JSON is nested under FormatName, next to the name and version keys.
			return new JSONObject{
				{NameKey, Name},
				{VersionKey, Version},
				{FormatName, new JSONObject(Json)},
			};
		}
		
		/// <summary>
		/// Returns false with an explanatory message for every supplement passed.
		/// </summary>
		public override bool CanCombine(Supplement supplement, out string message)
		{
			message = "Cannot combine any supplements with deprecated JsonFileStyleVersion style";
			return false;
		}
	}
}
