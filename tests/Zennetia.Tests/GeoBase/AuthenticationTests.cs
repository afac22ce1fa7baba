using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Xunit;
using Zennetia.GeoBase.Authentication;
using Zennetia.GeoBase.GeoStream.Authentication;

namespace Zennetia.Tests.GeoBase
{
	public class AuthenticationTests
	{
		static readonly Guid ServerKey = new Guid("6f1c2b1e-4d7a-4c39-9d0e-2a5b7c8e9f10");

		[Fact]
		public void GetAuthToken_LogsInAndGetsATokenTheServerKeyOpens()
		{
			using (var server = new AuthServer(ServerKey))
			{
				int mask;
				DateTime expiry;
				var token = Authenticator.GetAuthToken(server.Url, "driver", "s3cret", IPAddress.Loopback, 24,
					TimeSpan.FromHours(2), out mask, out expiry);

				Assert.Equal(24, mask);
				Assert.InRange(expiry, DateTime.UtcNow.AddHours(1.9), DateTime.UtcNow.AddHours(2.1));

				// The token is the user's grant enciphered with the server key: TEA opens it again.
				var block = token.ToByteArray();
				new TEA(ServerKey).Decrypt(block);
				Assert.Equal(1, block[0]);
				Assert.Equal(42UL, BitConverter.ToUInt64(new byte[] {block[1], block[2], block[3], block[4], block[5], block[6], 0, 0}, 0));
				Assert.Equal(24, block[7]);
				Assert.Equal(new byte[] {127, 0, 0, 1}, new[] {block[8], block[9], block[10], block[11]});
			}
		}

		[Fact]
		public void GetAuthToken_WrongPasswordGetsTheServersRefusal()
		{
			using (var server = new AuthServer(ServerKey))
			{
				Assert.Throws<UnauthorizedException>(() =>
					Authenticator.GetAuthToken(server.Url, "driver", "guess", null, 0, TimeSpan.FromHours(1)));
				Assert.Throws<AuthenticationException>(() =>
					Authenticator.GetAuthToken(server.Url, "nobody", "s3cret", null, 0, TimeSpan.FromHours(1)));
			}
		}

		[Fact]
		public void GetAuthToken_ExpiryInThePastIsRefusedAsExpired()
		{
			using (var server = new AuthServer(ServerKey))
			{
				Assert.Throws<AuthenticationTokenExpiredException>(() =>
					Authenticator.GetAuthToken(server.Url, "driver", "s3cret", null, 0, DateTime.UtcNow.AddMinutes(-5)));
			}
		}

		[Fact]
		public void TEA_MatchesThePublishedVectorAndRoundTrips()
		{
			// Zero key, zero block: 41EA3A0A 94BAA940 (Wheeler and Needham's reference code).
			var zero = new byte[8];
			new TEA(Guid.Empty).Encrypt(zero);
			Assert.Equal(0x41EA3A0Au, BitConverter.ToUInt32(zero, 0));
			Assert.Equal(0x94BAA940u, BitConverter.ToUInt32(zero, 4));

			var plain = Encoding.ASCII.GetBytes("sixteen byte msg");
			var data = (byte[])plain.Clone();
			var tea = new TEA(ServerKey);
			tea.Encrypt(data);
			Assert.NotEqual(plain, data);
			tea.Decrypt(data);
			Assert.Equal(plain, data);
			Assert.Throws<ArgumentException>(() => tea.Encrypt(new byte[5]));
		}

		/// <summary>
		/// The back office's auth.aspx as the Authenticator speaks to it: GetLoginToken answers
		/// "loginToken,id,version"; GetAuthToken checks the hashed credentials and answers
		/// "authToken,expiryTicks,mask". Refusals are 403 with the reason in X-Authentication.
		/// </summary>
		sealed class AuthServer : IDisposable
		{
			readonly HttpListener listener = new HttpListener();
			readonly Guid serverKey;
			readonly Dictionary<int, Pending> pending = new Dictionary<int, Pending>();
			public readonly string Url;

			sealed class Pending
			{
				public Guid LoginToken;
				public int Mask;
				public double Seconds;
				public IPAddress Address;
			}

			public AuthServer(Guid key)
			{
				serverKey = key;
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				int port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				Url = "http://127.0.0.1:" + port + "/";
				listener.Prefixes.Add(Url);
				listener.Start();
				new Thread(Serve) {IsBackground = true}.Start();
			}

			void Serve()
			{
				while (listener.IsListening)
				{
					HttpListenerContext context;
					try
					{
						context = listener.GetContext();
					}
					catch (Exception)
					{
						return;
					}
					var q = context.Request.QueryString;
					string refusal = null, body = null;
					if (q["m"] == "GetLoginToken")
					{
						double seconds = double.Parse(q["expires"], CultureInfo.CurrentCulture);
						if (q["username"] != "driver")
							refusal = "NoSuchUserException";
						else if (seconds <= 0)
							refusal = "AuthenticationTokenExpiredException";
						else
						{
							var p = new Pending {LoginToken = Guid.NewGuid(), Mask = int.Parse(q["mask"]), Seconds = seconds,
								Address = q["ipAddress"] != null ? IPAddress.Parse(q["ipAddress"]) : null};
							int id;
							lock (pending)
							{
								id = pending.Count + 1;
								pending[id] = p;
							}
							body = p.LoginToken + "," + id + ",2";
						}
					}
					else if (q["m"] == "GetAuthToken")
					{
						Pending p;
						lock (pending)
							pending.TryGetValue(int.Parse(q["id"]), out p);
						var block = Encoding.UTF8.GetBytes("drivers3cret");
						var expected = p == null ? null : SHA512.HashData(Concat(block, p.LoginToken.ToByteArray()));
						if (p == null || q["v"] != "2" || q["logintok"] != Convert.ToBase64String(expected))
							refusal = "UnauthorizedException";
						else
						{
							var expiry = DateTime.UtcNow.AddSeconds(p.Seconds);
							var token = Authenticator.GenerateAuthToken(serverKey, 42, "s3cret", p.Address, (uint)p.Mask, expiry);
							body = token + "," + expiry.Ticks + "," + p.Mask;
						}
					}
					using (var response = context.Response)
					{
						if (refusal != null)
						{
							response.StatusCode = 403;
							response.Headers["X-Authentication"] = refusal;
							body = refusal;
						}
						var bytes = Encoding.UTF8.GetBytes(body ?? "");
						try { response.OutputStream.Write(bytes, 0, bytes.Length); }
						catch (HttpListenerException) { } // the client hung up on a refusal
					}
				}
			}

			static byte[] Concat(byte[] a, byte[] b)
			{
				var all = new byte[a.Length + b.Length];
				a.CopyTo(all, 0);
				b.CopyTo(all, a.Length);
				return all;
			}

			public void Dispose()
			{
				listener.Close();
			}
		}
	}
}
