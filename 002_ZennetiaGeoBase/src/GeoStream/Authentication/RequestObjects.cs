using Zennetia.GeoBase.Internal;
using System.Runtime.InteropServices;

namespace Zennetia.GeoBase.GeoStream.Authentication {
    /// <summary>
    /// A data pair of a GeoBase file name and the associated hash string.
    /// This is meant to be sent back to GeoStream.
    /// </summary>
    [JSONSerializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct NameHashPair {
        /// <summary>
        /// Both fields are serialized by name, so renaming either one changes the payload.
        /// </summary>
        [Serialize]
        public string Name;
        [Serialize]
        public string Hash;
    }

    /// <summary>
    /// The members are numbered from 0 in order. Reordering changes the codes.
    /// </summary>
    public enum Exceptions {
        AuthenticationRequiredException,
        AuthenticationTokenExpiredException,
        NoSuchUserException,
        NoSuchUserIdException,
        UnauthorizedException,
        UnauthorizedIpException,
        RequestedValidTimeTooLongException,
    }
}
