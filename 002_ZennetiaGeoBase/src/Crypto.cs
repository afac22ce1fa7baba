using System;
using System.IO;

namespace Zennetia.GeoBase
{
	/// <summary>
	/// Opens the encrypted, signed map styles (.ecm). Their key and signature format are not part
	/// of this build, so an encrypted style cannot be read: Decrypt reports that instead of
	/// returning text. Plain MDL styles do not come here.
	/// </summary>
	internal static class Crypto
	{
		internal static Stream Decrypt(Stream source, out bool signed)
		{
			signed = false;
			throw new NotSupportedException("Encrypted map styles (.ecm) cannot be read: the key that opens them is not part of this build. Compile the plain MDL text with MapStyle.Create instead.");
		}
	}
}
