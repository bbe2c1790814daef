// Declares the namespace App.Geocoding.VectorBasemapTileRequest imports; no type of it is used.
namespace Zennetia.Utility.Collections
{
}
