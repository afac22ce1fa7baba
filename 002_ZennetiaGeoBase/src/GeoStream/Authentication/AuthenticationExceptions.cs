using System;
using System.Net;

namespace Zennetia.GeoBase.GeoStream.Authentication
{
	/// <summary>The authentication server refused a sign-in or a token; the classes below are its kinds.</summary>
	public class AuthenticationException : Exception
	{
		/// <summary>
		/// Every kind below derives from this, so catching it covers them all.
		/// </summary>
		public AuthenticationException(string message)
			: base(message)
		{
		}
	}

	public class UnauthorizedException : AuthenticationException
	{
		public UnauthorizedException()
			: base("The user is not authorized.")
		{
		}
	}

	public class AuthenticationRequiredException : AuthenticationException
	{
		public AuthenticationRequiredException()
			: base("The server requires authentication.")
		{
		}
	}

	public class AuthenticationTokenExpiredException : AuthenticationException
	{
		public AuthenticationTokenExpiredException()
			: base("The authentication token has expired.")
		{
		}
	}

	public class ImmutableTokenException : AuthenticationException
	{
		public ImmutableTokenException()
			: base("The authentication token cannot be changed.")
		{
		}
	}

	public class RequestedValidTimeTooLongException : AuthenticationException
	{
		/// <summary>
		/// The maximum is kept only in the message text, not as a property.
		/// </summary>
		public RequestedValidTimeTooLongException(uint maximumSeconds)
			: base("The requested token lifetime is too long; the most allowed is " + maximumSeconds + " seconds.")
		{
		}
	}

	public class UnauthorizedIpException : AuthenticationException
	{
		/// <summary>
		/// The address is shown with ToString; a null address leaves the gap empty.
		/// </summary>
		public UnauthorizedIpException(IPAddress address)
			: base("Requests from " + address + " are not authorized.")
		{
		}
	}
}
