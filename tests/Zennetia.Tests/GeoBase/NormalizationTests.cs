using System;
using System.IO;
using System.Linq;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.Tests.GeoBase
{
	/// <summary>
	/// The test town's normalization profile (tests/data/streets/ddgc_normprofile_USA.lnp, written
	/// by tests/data/make_normprofile.py) read by the repository and used by the detectors.
	/// </summary>
	public class NormalizationTests
	{
		static readonly string StreetsFolder = Path.Combine(FindDataFolder(), "streets");

		/// <summary>
		/// Walks up from the test binaries to the first folder holding tests/data/streets, so the
		/// tests run from any output depth.
		/// </summary>
		static string FindDataFolder()
		{
			for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
			{
				var data = Path.Combine(dir.FullName, "tests", "data");
				if (Directory.Exists(Path.Combine(data, "streets")))
					return data;
			}
			throw new DirectoryNotFoundException("tests/data");
		}

		[Fact]
		public void TheProfileSubstitutesStreetTypesAffixesAndNames()
		{
			using (var repo = new SimpleRepository(StreetsFolder))
			{
				// Expand returns the untouched query alongside the one with types and affixes
				// spelled out.
				var typesAfter = repo.GetTypeAfterDetector(Country.USA).Expand("main st n", false).Select(x => x.Query).ToList();
				Assert.Contains("main street north", typesAfter);
				Assert.Contains("main st n", typesAfter);

				Assert.Contains("north main st", repo.GetTypeBeforeDetector(Country.USA).GetAllQueryCombinations("n main st"));

				// Index and Length are positions in the input: "1st" is at 0 and is 3 long, and
				// "colorado" starts at 9 after "1st ave, ".
				var substitutions = StringSubstitution.ReplacementsInString("1st ave, colorado", repo.GetNormalizationProfile(Country.USA), 0);
				Assert.Contains(substitutions, x => x.Index == 0 && x.Length == 3 && x.Replacement == "first");
				Assert.Contains(substitutions, x => x.Index == 9 && x.Replacement == "co");
			}
		}

		[Fact]
		public void ARepositoryWithoutOrWithAnUnknownProfileHasNoNormalizationData()
		{
			// A fresh folder holding only the street table, so no profile file exists yet.
			var folder = Path.Combine(Path.GetTempPath(), "zennetia-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			File.Copy(Path.Combine(StreetsFolder, "streets.txt"), Path.Combine(folder, "streets.txt"));
			try
			{
				using (var repo = new SimpleRepository(folder))
					Assert.Throws<DataProblemException>(() => repo.GetNormalizationProfile(Country.USA));

				// A file under the profile's name that cannot be read as a profile is rejected
				// just like a missing one.
				File.WriteAllBytes(Path.Combine(folder, SimpleRepository.GetNormalizationProfileFilename(Country.USA)), new byte[] { 1, 0, 0, 0 });
				using (var repo = new SimpleRepository(folder))
					Assert.Throws<DataProblemException>(() => repo.GetNormalizationProfile(Country.USA));
			}
			finally
			{
				// Recursive, so the folder goes even if an assertion above failed.
				Directory.Delete(folder, true);
			}
		}
	}
}
