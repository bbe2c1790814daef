/*
 * Defines a WebException subtype, with message and message-plus-inner constructors, that lets
 * callers catch an unavailable EC2 metadata server apart from other web errors.
 */
using System;
using System.Net;

namespace Zennetia.GeoBase.GeoStream.Server
{
    [Zennetia.GeoBase.Internal.Unobfuscated]
	class Ec2MetadataServerUnavailableException : WebException
	{
		[Zennetia.GeoBase.Internal.Unobfuscated]
		internal Ec2MetadataServerUnavailableException(string message)
			: base(message)
		{}

		[Zennetia.GeoBase.Internal.Unobfuscated]
		internal Ec2MetadataServerUnavailableException(string message, Exception inner)
			: base(message, inner)
		{}
	}
}
