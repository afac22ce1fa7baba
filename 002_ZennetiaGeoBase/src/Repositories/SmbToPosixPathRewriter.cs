/*
 * Maps a UNC path under one server and share to a path under a local mount point, and returns null
 * for paths outside that share.
 */
using System;

namespace Zennetia.GeoBase.Repositories
{
public class SmbToPosixPathRewriter : ISmbPathRewriter
{
    public SmbToPosixPathRewriter(String server, String share, String mountPoint)
    {
        Server = server;
        Share = share;
        MountPoint = mountPoint;
    }

    public String Server { get; private set; }

    public String Share { get; private set; }

    public String MountPoint { get; private set; }

    public String Rewrite(String smbPath)
    {
        var mount = "\\\\" + Server + "\\" + Share;
        if (smbPath.Length < mount.Length) {
            return null;
        }

        if (!smbPath.StartsWith(mount)) {
            return null;
        }

        if (smbPath.Length == mount.Length) {
            return MountPoint;
        }

        // A separator is required after the share so a longer share name with the same prefix is
        // not matched; with share data, \\srv\data\a\b becomes MountPoint plus /a/b, while
        // \\srv\datax gives null.
        if (smbPath[mount.Length] == '\\') {
            return MountPoint + smbPath.Substring(mount.Length).Replace('\\', '/');
        }

        return null;
    }
}

}
