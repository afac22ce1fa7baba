using System;
using System.IO;
using System.Net;
using System.Text;
using System.Security.Cryptography;
using Zennetia.GeoBase.GeoStream.Authentication;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Authentication
{
	/// <summary>
	/// Authenticates with an authentication server and generates auth tokens.
	/// <remarks>
	/// <para>
	/// The login token returned by the server may carry an authentication version that selects the hash used to compute
	/// the login credentials sent back to the server.
	/// </para>
	/// <para>
	/// Version 1 represents the legacy authentication logic and hashes the login block with MD5.
	/// </para>
	/// <para>
	/// Version 2 hashes the login block with SHA512.
	/// </para>
	/// </remarks>
	/// </summary>
	public class Authenticator
	{
		/// <summary>
		/// Indicates type of authentication version
		/// </summary>
		[Unobfuscated]
		internal enum AuthVersion : int
		{
			/// <summary>
			/// Legacy authentication logic. Uses MD5 hash based authentication which no longer holds a high level of security. This will be deprecated in the future.
			/// </summary>
			Version1_MD5 = 1,

			/// <summary>
			/// Newer version that uses a SHA512 hash.
			/// </summary>
			Version2_SHA512 = 2,
		}

		/// <summary>
		/// Helper function to compute the actual raw byte block that gets wrapped and encrypted for authentication.
		/// <para>
		/// Builds it by concatenating the user username (Encoded as UTF8), user password (Encoded as UTF8) and login token guid (in bytes
		/// representation).
		/// </para>
		/// </summary>
		/// <param name="username">Username used for login</param>
		/// <param name="password">password of user</param>
		/// <param name="loginToken">login token aquired through GetAuthToken</param>
		/// <returns>raw login block used for auth token encryption</returns>
		private static byte[] BuildLoginBlock(string username, string password, Guid loginToken)
		{
			var userBytes = Encoding.UTF8.GetBytes(username);
			var passBytes = Encoding.UTF8.GetBytes(password);
			var tokenBytes = loginToken.ToByteArray();
			// Layout is username bytes, then password bytes, then the 16 token bytes, and the
			// server must build the same order. For example, "ab" and "cd" give 2 + 2 + 16 = 20
			// bytes.
			int fullLength = tokenBytes.Length + userBytes.Length + passBytes.Length;
			var ret = new byte[fullLength];
			userBytes.CopyTo(ret, 0);
			passBytes.CopyTo(ret, userBytes.Length);
			tokenBytes.CopyTo(ret, userBytes.Length + passBytes.Length);
			return ret;
		}

		/// <summary>
		/// Builds a proper login encryption key from login details
		/// </summary>
		/// <param name="username">Name of User</param>
		/// <param name="password">Users Plain Text password</param>
		/// <param name="loginToken">Unencrypted login token</param>
		/// <param name="hashAlgorithm">Hash Algorithm engine to use</param>
		/// <returns>An encrypted login token used to generate an auth token</returns>
		protected static string GenerateLoginCredentials(string username, string password, Guid loginToken, HashAlgorithm hashAlgorithm)
		{
			byte[] block = BuildLoginBlock(username, password, loginToken);
			var hash = hashAlgorithm.ComputeHash(block);
			// MD5 gives 16 bytes, so it is sent as a Guid string. The Guid constructor reorders
			// the first eight bytes when formatting, so the text is not a plain hex dump. Longer
			// hashes such as SHA512 (64 bytes) are sent as Base64.
			if(hash.Length == 16)
				return new Guid(hash).ToString();

			return Convert.ToBase64String(hash);
		}


		internal static HashAlgorithm GetHashAlgorithm(int version)
		{
			// Any version of 1 or less, including 0 or negative values, selects MD5. Every higher
			// value selects SHA512.
			if(version <= (int)AuthVersion.Version1_MD5)
				return MD5.Create();
			else
				return new SHA512CryptoServiceProvider();
		}

		/// <summary>
		/// Gets the error enum from the returned exception response headers
		/// </summary>
		private static AuthenticationException GetException(HttpWebResponse loginResponse)
		{
			// Callers only come here after checking that X-Authentication is present. Matching is
			// by prefix, so trailing comma-separated data is allowed.
			if(loginResponse.Headers["X-Authentication"].StartsWith("AuthenticationRequiredException"))
				return new AuthenticationRequiredException();
			if(loginResponse.Headers["X-Authentication"].StartsWith("AuthenticationTokenExpiredException"))
				return new AuthenticationTokenExpiredException();
			if(loginResponse.Headers["X-Authentication"].StartsWith("NoSuchUserException"))
				return new AuthenticationException("No such user");
			if(loginResponse.Headers["X-Authentication"].StartsWith("NoSuchUserIdException"))
				return new AuthenticationException("Unknown User ID");
			if(loginResponse.Headers["X-Authentication"].StartsWith("UnauthorizedException"))
				return new UnauthorizedException();
			if(loginResponse.Headers["X-Authentication"].StartsWith("UnauthorizedIpException"))
			{
				// Expected header form is "UnauthorizedIpException,<address>". The second field
				// must parse as an IP address.
				string[] ipaddr = loginResponse.Headers["X-Authentication"].Split(',');
				return new UnauthorizedIpException(IPAddress.Parse(ipaddr[1]));
			}
			if(loginResponse.Headers["X-Authentication"].StartsWith("RequestedValidTimeTooLongException"))
			{
				string[] requiredTime = loginResponse.Headers["X-Authentication"].Split(',');
				// The second comma field must parse as a uint.
				return new RequestedValidTimeTooLongException(uint.Parse(requiredTime[1]));
			}

			return new AuthenticationException("Unexpected authentication exception.");
		}

		public static Guid GetAuthToken(string server, string username, string password, IPAddress client, int mask, DateTime expiry)
		{
			DateTime discardServerExpiry;
			int discardMask;
			return GetAuthToken(server, username, password, client, mask, expiry, out discardMask, out discardServerExpiry);
		}

		public static Guid GetAuthToken(string server, string username, string password, IPAddress client, int mask, TimeSpan expiry)
		{
			DateTime discardServerExpiry;
			int discardMask;
			return GetAuthToken(server, username, password, client, mask, expiry, out discardMask, out discardServerExpiry);
		}

		public static Guid GetAuthToken(string server, string username, string password, IPAddress client, int mask, DateTime expiry,
		                                out int servermask, out DateTime serverexpiry)
		{
			// An expiry that is now or already past becomes a zero span instead of a negative one.
			long ticks = expiry.Ticks - DateTime.UtcNow.Ticks;
			TimeSpan timeSpan;

			if(ticks > 0)
			{
				timeSpan = new TimeSpan(ticks);
			}
			else
			{
				timeSpan = new TimeSpan();
			}

			return GetAuthToken(server, username, password, client, mask, timeSpan, out servermask, out serverexpiry);
		}

		public static Guid GetAuthToken(string server, string username, string password, IPAddress client, int mask, TimeSpan expiry,
		                                out int servermask, out DateTime serverexpiry)
		{
			// A bare path is taken to be on localhost.
			if(server.StartsWith("/"))
			{
				server = "http://localhost" + server;
			}

			// A trailing slash is forced so auth.aspx is appended as a path segment.
			if(!server.EndsWith("/"))
			{
				server += "/";
			}

			server += "auth.aspx";
			var uriBuilder = new StringBuilder();
			uriBuilder.Append("?m=GetLoginToken&username=");
			uriBuilder.Append(Uri.EscapeDataString(username ?? string.Empty));
			uriBuilder.Append("&mask=");
			uriBuilder.Append(mask.ToString());
			uriBuilder.Append("&expires=");
			// Invariant culture keeps '.' as the decimal separator. "expires" is in seconds, while
			// "expiry" below is absolute UTC ticks.
			uriBuilder.Append(expiry.TotalSeconds.ToString(System.Globalization.CultureInfo.InvariantCulture));
			uriBuilder.Append("&expiry=");
			uriBuilder.Append((DateTime.UtcNow + expiry).Ticks);

			if(client != null)
			{
				uriBuilder.Append("&ipAddress=");
				uriBuilder.Append(Uri.EscapeUriString(client.ToString()));
			}

			String[] results;

			try
			{
				var loginRequest = WebRequest.Create(new Uri(server + uriBuilder));
				using(var loginResponse = (HttpWebResponse)loginRequest.GetResponse())
				{
					using(var streamReader = new StreamReader(loginResponse.GetResponseStream()))
					{
						results = streamReader.ReadToEnd().Split(',');
					}
				}
			}
			catch(WebException e)
			{
				var response = (HttpWebResponse)e.Response;

				if(response != null)
				{
					// A 403 carrying X-Authentication becomes a typed exception and a 401 becomes
					// UnauthorizedException. Everything else is rethrown unchanged.
					if(response.StatusCode == HttpStatusCode.Forbidden && response.Headers["X-Authentication"] != null)
					{
						throw GetException(response);
					}
					else if(response.StatusCode == HttpStatusCode.Unauthorized)
					{
						throw new UnauthorizedException();
					}
				}

				throw;
			}

			// The first response is "token guid,id[,version]".
			var loginTokenGuid = new Guid(results[0]);
			// Version stays 1 when only two fields come back. A non-numeric third field makes
			// TryParse set version to 0, which still selects MD5.
			int version = 1;
			if(results.Length > 2)
			{
				// high mask compatible server, set this up
				int.TryParse(results[2], out version);
			}

			// Versions newer than this client supports fall back to SHA512, and the clamped value
			// is what gets sent as v.
			version = Math.Min(version, (int)AuthVersion.Version2_SHA512);
			string loginToken;
			using(var hashAlgorithm = GetHashAlgorithm(version))
			{
				loginToken = GenerateLoginCredentials(username, password, loginTokenGuid, hashAlgorithm);
			}

			// results[1] is inserted as received, without escaping.
			var loginParams = string.Format("?m=GetAuthToken&logintok={0}&id={1}&v={2}", Uri.EscapeDataString(loginToken), results[1], version);

			try
			{
				var auth2Request = WebRequest.Create(new Uri(server + loginParams));
				using(var auth2Response = (HttpWebResponse)auth2Request.GetResponse())
				{
					using(var streamReader = new StreamReader(auth2Response.GetResponseStream()))
					{
						results = streamReader.ReadToEnd().Split(',');
					}
				}
			}
			catch(WebException e)
			{
				var response = (HttpWebResponse)e.Response;

				if(response != null)
				{
					if(response.StatusCode == HttpStatusCode.Forbidden && response.Headers["X-Authentication"] != null)
					{
						throw GetException(response);
					}
					if(response.StatusCode == HttpStatusCode.Unauthorized)
					{
						throw new UnauthorizedException();
					}
				}

				throw;
			}			

			// The second response is "auth token guid,expiry ticks,mask".
			serverexpiry = new DateTime(long.Parse(results[1]));
			servermask = int.Parse(results[2]);
			return new Guid(results[0]);
		}

		public static Guid GenerateAuthToken(Guid serverKey, ulong userId, string password, IPAddress client, uint mask, DateTime expiry)
		{
			// This builds the token locally from the server key and makes no network call.
			var authEncoder = new AuthEncoder(serverKey);
			return authEncoder.EncodeAuth(new Auth(userId, new IPRange(client, mask), expiry));
		}
	}
}
