using System;
using System.Security.Permissions;

namespace Zennetia.GeoBase.GeoStream.Server
{
	/// <summary>
	/// Represents errors that occur within the baron set of classes
	/// </summary>
	[Serializable]
	class BaronException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the BaronException class with a specified
		/// error message.
		/// </summary>
		/// 
		///<param name="message">The message that describes the error.</param>
		internal BaronException(string message) : base(message) { }
		
		/// <summary>
		/// Initializes a new instance of the BaronException class with a specified
		/// error message and a reference to the inner exception that is the cause of this exception.
		/// </summary>
		/// 
		///<param name="message">The error message that explains the reason for the exception.</param>
		///<param name="innerException">The exception that is the cause of the current exception. If innerException is
		/// not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
		internal BaronException(string message, Exception innerException) : base(message, innerException) { }
	}
}
