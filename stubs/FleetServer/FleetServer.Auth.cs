// Part of the fleet server stand-in (see FleetServer.cs): the back office's auth.aspx, where the
// GeoBase Authenticator gets its tokens. GetLoginToken hands out a login token for a user of
// users.json ("loginToken,id,version"); GetAuthToken checks the credentials hashed with it and
// answers "authToken,expiryTicks,mask", the token enciphered under this server's key. Refusals
// are 403 with the reason in the X-Authentication header.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Zennetia.GeoBase.Authentication;

namespace Zennetia.FleetServer
{
    public partial class FleetServer
    {
        readonly Dictionary<int, LoginToken> _loginTokens = new Dictionary<int, LoginToken>();
        int _lastLoginId;

        /// <summary>The key this server enciphers auth tokens with (its own, new for each server).</summary>
        public Guid AuthKey { get; } = Guid.NewGuid();

        sealed class LoginToken
        {
            public string Username;
            public Guid Guid;
            public int Mask;
            public double Seconds;
            public IPAddress Address;
        }

        bool ServeAuth(HttpListenerContext context)
        {
            if (context.Request.Url.AbsolutePath.Trim('/') != "auth.aspx") return false;
            var query = context.Request.QueryString;
            string refusal = null, body = null;
            if (query["m"] == "GetLoginToken")
            {
                var seconds = double.Parse(query["expires"], CultureInfo.CurrentCulture);
                if (User(query["username"]) == null) refusal = "NoSuchUserException";
                else if (seconds <= 0) refusal = "AuthenticationTokenExpiredException";
                else
                {
                    var login = new LoginToken { Username = query["username"], Guid = Guid.NewGuid(), Mask = int.Parse(query["mask"]), Seconds = seconds,
                        Address = query["ipAddress"] != null ? IPAddress.Parse(query["ipAddress"]) : null };
                    int id;
                    lock (_lock) _loginTokens[id = ++_lastLoginId] = login;
                    body = $"{login.Guid},{id},2";
                }
            }
            else if (query["m"] == "GetAuthToken")
            {
                LoginToken login = null;
                lock (_lock)
                    if (int.TryParse(query["id"], out var id)) _loginTokens.Remove(id, out login);
                var user = login == null ? null : User(login.Username);
                if (user == null || query["logintok"] != Credentials(login, (string)user["password"], query["v"]))
                    refusal = "UnauthorizedException";
                else
                {
                    var expiry = DateTime.UtcNow.AddSeconds(login.Seconds);
                    var token = Authenticator.GenerateAuthToken(AuthKey, (ulong)user["id"], (string)user["password"], login.Address, (uint)login.Mask, expiry);
                    body = $"{token},{expiry.Ticks},{login.Mask}";
                }
            }
            else refusal = "AuthenticationRequiredException";
            var response = context.Response;
            if (refusal != null)
            {
                response.StatusCode = 403;
                response.Headers["X-Authentication"] = refusal;
                body = refusal;
            }
            var bytes = Encoding.UTF8.GetBytes(body);
            response.ContentType = "text/plain";
            response.ContentLength64 = bytes.Length;
            try
            {
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            catch (HttpListenerException)
            {
                // The client hung up on a refusal.
            }
            response.Close();
            return true;
        }

        /// <summary>The hash of user, password and login token the client must send: SHA-512 in Base64 (v2), MD5 as a Guid (v1).</summary>
        static string Credentials(LoginToken login, string password, string version)
        {
            var user = Encoding.UTF8.GetBytes(login.Username);
            var pass = Encoding.UTF8.GetBytes(password);
            var guid = login.Guid.ToByteArray();
            var block = new byte[user.Length + pass.Length + guid.Length];
            user.CopyTo(block, 0);
            pass.CopyTo(block, user.Length);
            guid.CopyTo(block, user.Length + pass.Length);
            return version == "1" ? new Guid(MD5.HashData(block)).ToString() : Convert.ToBase64String(SHA512.HashData(block));
        }
    }
}
