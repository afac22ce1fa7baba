/*
 * Driver login taking an auth request and a token lifetime as a TimeSpan.
 */
using System;

namespace Zennetia.Navigation.AuthServices
{
    public interface IOTDriverAuthService
    {
        OTDriverAuthResult Login(AuthRequestOTDriver authRequest, TimeSpan tokenExpiry);
    }
}
