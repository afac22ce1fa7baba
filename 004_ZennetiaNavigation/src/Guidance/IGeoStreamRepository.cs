/*
 * Exposes an auth token and a URL, and accepts a token to invalidate. Unwrap returns the wrapped
 * object as an Option, so it may be none.
 */
using LanguageExt;
using Zennetia.Navigation.Util;

namespace Zennetia.Navigation.Guidance
{
    public interface IGeoStreamRepository : IExecuteWithContext
    {
        string AuthToken { get; }

        string Url { get; }

        void InvalidateTokenCallback(string invalidToken);

        Option<object> Unwrap();
    }
}
