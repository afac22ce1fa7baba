using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;
using Zennetia.GeoBase.Authentication;
using Zennetia.GeoBase.GeoStream.Authentication;

namespace Zennetia.Tests.GeoBase
{
	/// <summary>The Authenticator against auth.aspx of the fleet server stand-in (in this process, on a free port of 127.0.0.1).</summary>
	public class AuthenticationTests : IDisposable
	{
		readonly FleetServer.FleetServer server;

		public AuthenticationTests()
		{
			server = new FleetServer.FleetServer(DataFolder(), FreePort());
			server.Start();
		}

		public void Dispose() => server.Dispose();

		static string DataFolder()
		{
			var folder = new DirectoryInfo(AppContext.BaseDirectory);
			while (!File.Exists(Path.Combine(folder.FullName, "Zennetia.sln"))) folder = folder.Parent;
			return Path.Combine(folder.FullName, "stubs", "FleetServer", "data");
		}

		static int FreePort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			var port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		[Fact]
		public void GetAuthToken_LogsInAndGetsATokenTheServerKeyOpens()
		{
			int mask;
			DateTime expiry;
			var token = Authenticator.GetAuthToken(server.Url, "ann.driver", "truck123", IPAddress.Loopback, 24,
				TimeSpan.FromHours(2), out mask, out expiry);

			Assert.Equal(24, mask);
			Assert.InRange(expiry, DateTime.UtcNow.AddHours(1.9), DateTime.UtcNow.AddHours(2.1));

			// The token is the user's grant enciphered with the server key: TEA opens it again.
			var block = token.ToByteArray();
			new TEA(server.AuthKey).Decrypt(block);
			Assert.Equal(1, block[0]);
			Assert.Equal(1001UL, BitConverter.ToUInt64(new byte[] {block[1], block[2], block[3], block[4], block[5], block[6], 0, 0}, 0));
			Assert.Equal(24, block[7]);
			Assert.Equal(new byte[] {127, 0, 0, 1}, new[] {block[8], block[9], block[10], block[11]});
		}

		[Fact]
		public void GetAuthToken_WrongPasswordGetsTheServersRefusal()
		{
			Assert.Throws<UnauthorizedException>(() =>
				Authenticator.GetAuthToken(server.Url, "ann.driver", "guess", null, 0, TimeSpan.FromHours(1)));
			Assert.Throws<AuthenticationException>(() =>
				Authenticator.GetAuthToken(server.Url, "nobody", "truck123", null, 0, TimeSpan.FromHours(1)));
		}

		[Fact]
		public void GetAuthToken_ExpiryInThePastIsRefusedAsExpired()
		{
			Assert.Throws<AuthenticationTokenExpiredException>(() =>
				Authenticator.GetAuthToken(server.Url, "ann.driver", "truck123", null, 0, DateTime.UtcNow.AddMinutes(-5)));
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
			var tea = new TEA(new Guid("6f1c2b1e-4d7a-4c39-9d0e-2a5b7c8e9f10"));
			tea.Encrypt(data);
			Assert.NotEqual(plain, data);
			tea.Decrypt(data);
			Assert.Equal(plain, data);
			Assert.Throws<ArgumentException>(() => tea.Encrypt(new byte[5]));
		}
	}
}
