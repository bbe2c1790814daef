// Namespaces that GeoStreamRepository.cs and DataSetCache.cs import; no type of the tree lives in them yet.
namespace Zennetia.GeoBase.GeoStream.Authentication
{
}

namespace Zennetia.GeoBase.GeoStream.Common
{
}

namespace Zennetia.GeoBase.GeoStream.Server.SuperTileCache
{
}

// Namespaces that DirectionOverlay.cs imports.
namespace Zennetia.GeoBase.GeoStream.Common.Geometry
{
}

namespace Zennetia.GeoBase.GeoStream.Server.Backend
{
}

namespace Zennetia.GeoBase.GeoStream.GeoStreamAnalytics
{
}

// Namespace that TileBase.cs imports.
namespace Zennetia.GeoBase.Map
{
}
