/*
 * Invalid-operation exception for unsupported route matrix operations, created with a message
 * through an internal constructor.
 */
namespace Zennetia.GeoBase.InternalAPI.Routing
{
	using System;
	[Serializable]
	public class RouteMatrixOperationNotSupportedException : InvalidOperationException
	{
		internal RouteMatrixOperationNotSupportedException(string message) : base(message)
		{
		}
	}
}
