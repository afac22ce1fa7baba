/*
 * Fleet login comes in two forms: one takes a password and an expiry in hours, the other takes an
 * existing token with its expiry time.
 */
using System;

namespace Zennetia.Navigation.AuthServices
{
    public interface IFleetPlatformAuthService
    {
        FleetUserAuthResult Login(
            string username, string password, double expiryInHours,
            bool isPreviousLoggedInUser, bool fetchTokenOnly = false);
        FleetUserAuthResult Login(string username, string token, DateTime tokenExpiry, bool isPreviousLoggedInUser);
    }
}
