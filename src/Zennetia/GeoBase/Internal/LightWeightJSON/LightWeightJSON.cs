// Namespaces that Tile.cs imports; no type of the tree lives in them.
namespace Zennetia.GeoBase.Internal.LightWeightJSON.Log
{
}

namespace Zennetia.GeoBase.Internal.LightWeightJSON.Net
{
}
