// Namespaces the tree's files import, declared here so that those using lines resolve.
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

// Namespaces that GeoCoderInt.cs, NavigationManager.cs, NavigationEvent.cs, NavigatorKnobs.cs and MovementInfo.cs import.
namespace Zennetia.GeoBase.Collections.Generic
{
}

namespace Zennetia.GeoBase.Filtering
{
}

namespace Zennetia.GeoBase.Net
{
}
