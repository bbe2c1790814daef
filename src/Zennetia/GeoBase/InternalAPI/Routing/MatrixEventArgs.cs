namespace Zennetia.GeoBase.InternalAPI.Routing
{
	using System;

	/// <summary>
	/// The arguments of the events raised before and after a whole matrix is calculated.
	/// </summary>
	public class MatrixEventArgs : EventArgs
	{
	}
}
