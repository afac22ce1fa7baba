/*
 * Tries a fixed array of path rewriters in order and returns the first non-null result, or null
 * when none matches or the array is empty.
 */
using System;

namespace Zennetia.GeoBase.Repositories
{
public class CompositeSmbPathRewriter : ISmbPathRewriter
{
    private CompositeSmbPathRewriter(ISmbPathRewriter[] rewriters)
    {
        Rewriters = rewriters;
    }

    private ISmbPathRewriter[] Rewriters { get; set; }

    public static CompositeSmbPathRewriter FromArray(ISmbPathRewriter[] rewriters)
    {
        return new CompositeSmbPathRewriter(rewriters);
    }

    public String Rewrite(String smbPath)
    {
        foreach (var rewriter in Rewriters) {
            var result = rewriter.Rewrite(smbPath);
            // Null means this rewriter does not handle the path, so the next one is tried.
            if (result != null) {
                return result;
            }
        }

        return null;
    }
}

}
