/*
 * Carries one tile request's result: the image or error text, an HTTP status that starts at OK,
 * and the completion handle that is signalled when the work ends.
 */
using System.Net;
using Zennetia.GeoBase.GeoStream.Server;

namespace App.Geocoding
{
	internal class TileResponse
	{
		internal ITileImage TileImage;
		internal string ErrorMessage;
		internal ThreadResult Completion;
		internal HttpStatusCode StatusCode = HttpStatusCode.OK;

		internal ThreadResult AsyncResult
		{
			get { return Completion; }
			set { Completion = value; }
		}

		internal HttpStatusCode HttpStatusCode
		{
			get { return StatusCode; }
			set { StatusCode = value; }
		}
	}
}
