namespace Zennetia.Navigation.Login
{
    /// <summary>A sign-in token issued by another platform, and which platform.</summary>
    public class ExternalToken
    {
        public ExternalToken(string token, ExternalTokenType type)
        {
            Token = token;
            Type = type;
        }

        public string Token { get; }

        public ExternalTokenType Type { get; }
    }
}
