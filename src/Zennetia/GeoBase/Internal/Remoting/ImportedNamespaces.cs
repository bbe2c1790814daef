// A namespace that GeoCoderService.cs imports; no type of the tree lives in it yet.
namespace Zennetia.GeoBase.Internal.Remoting
{
}
