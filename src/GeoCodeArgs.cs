/*
 * Defines the serializable argument objects for forward geocoding. The base class holds the
 * country, a result cap that defaults to -1, and switches for the internal and external geocoders;
 * three subclasses describe a one-line address, a structured address and a street split into
 * parts. Each subclass's GeoCode passes itself to GeoCoder.GeoCode, so the overload chosen follows
 * its own type, and each also supplies a display name and the address parts used for logging. The
 * base GeoCode throws NotSupportedException, and the parameterless overload passes a null
 * cancellation flag.
 */
using System;using System.Collections.Generic;using Zennetia.GeoBase.Internal;namespace Zennetia.GeoBase.Geocoding{[JSONSerializable]public class
GeoCodeArgs{[Serialize]public Country Country;[Serialize]public int MaxResults=-1;[Serialize]public bool UseInternalGeocoder=true;[Serialize
]public bool UseExternalGeocoder=true;internal GeocodeAddress[] GeoCode(){return GeoCode(null);}internal virtual GeocodeAddress[] GeoCode(App.Geocoding.CancelSource.CancellationFlag
cancelToken){throw new NotSupportedException("Cannot geocode with a GeoCodeArgs object of this type.");}internal virtual string[] ComponentsForLogging{get{
// The base logs no components and reports an empty name; the one-line subclass logs its single
// address string.
return new string[]{};}}internal virtual string GeoCoderName{get{return string.Empty;}}}[JSONSerializable]public class
OneLineGeoCodeArgs:GeoCodeArgs{[Serialize]public string OneLineAddress=string.Empty;internal override GeocodeAddress[] GeoCode(App.Geocoding.CancelSource.CancellationFlag
cancelToken){return GeoCoder.GeoCode(this,cancelToken);}internal override string[] ComponentsForLogging{get{return new string[]{OneLineAddress
};}}internal override string GeoCoderName{get{return"One line forward geocode";}}}[JSONSerializable]public class
StructuredGeoCodeArgs:GeoCodeArgs{[Serialize]public string Address=string.Empty;[Serialize]public string City=string.Empty;[Serialize]public string Region
=string.Empty;[Serialize]public string PostalCode=string.Empty;internal override GeocodeAddress[] GeoCode(App.Geocoding.CancelSource.CancellationFlag
cancelToken){return GeoCoder.GeoCode(this,cancelToken);}internal override string[] ComponentsForLogging{get
{return new string[]{this.Address,City,Region,PostalCode};}}internal override string GeoCoderName{get{return"Structured geocode";}}
}[JSONSerializable]public class
ExtendedStructuredGeoCodeArgs:GeoCodeArgs{[Serialize]public int Number;[Serialize]public string Prefix=string.Empty;[Serialize]public string
StreetTypeBefore=string.Empty;[Serialize]public string Name=string.Empty;[Serialize]public string StreetTypeAfter=string.Empty;[Serialize]public
string Suffix=string.Empty;[Serialize]public string City=string.Empty;[Serialize]public string Region=string.Empty;[Serialize]public string PostalCode=string.Empty;
/// <summary>
/// For logging, the non-empty street parts are joined with spaces into one entry, then empty city,
/// region or postal code entries are dropped. Number.ToString() is never empty, so even a zero
/// number appears. For example, Number 12, Name "Main", StreetTypeAfter "St" and PostalCode "1234"
/// give ["12 Main St", "1234"].
/// </summary>
internal override GeocodeAddress[] GeoCode(App.Geocoding.CancelSource.CancellationFlag
cancelToken){return GeoCoder.GeoCode(this,cancelToken);}internal override string[] ComponentsForLogging{get{string
[]a=ArrayUtils.FindAll(new string[]{Number.ToString(),Prefix,StreetTypeBefore,Name,StreetTypeAfter,Suffix},part=>
!string.IsNullOrEmpty(part));var b=ArrayUtils.FindAll(new string[]{string.Join(" ",a),City,Region,PostalCode}
,part=>!string.IsNullOrEmpty(part));return b;}}internal override string GeoCoderName{get
{return"Extended structured geocode";}}}}
