/*
 * Supplies an HTTP Authorization header whose value is the word Bearer, one space, then the token
 * passed to the constructor.
 */
using System.Net.Http;
using Zennetia.Navigation.Comms.Headers;

namespace Zennetia.Navigation.Comm.Headers
{
  public class AuthenticationBearerHeader : Header
  {
	private readonly string _token;
	public override string Name { get; } = "Authorization";
	public override string Value => $"Bearer {_token}";

	public AuthenticationBearerHeader(string _token)
	{
	  this._token = _token;
	}
  }
}
