/*
 * Maps one SMB path string to a rewritten path string.
 */
namespace Zennetia.GeoBase.Repositories
{
	public interface ISmbPathRewriter
	{
		string Rewrite(string smbPath);
	}
}
