using System;
using System.IO;
using System.Threading;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.Tests.GeoBase
{
	public class RepositoryTests
	{
		/// <summary>tests/data, the folder that holds the test repositories.</summary>
		static readonly string DataFolder = FindDataFolder();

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

		/// <summary>
		/// Null leaves the folder empty, with no street table.
		/// </summary>
		static string TempFolder(string streets)
		{
			var folder = Path.Combine(Path.GetTempPath(), "zennetia-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			if (streets != null)
				File.WriteAllText(Path.Combine(folder, "streets.txt"), streets);
			return folder;
		}

		[Fact]
		public void OpensTheTestStreetsAsDefaultAndThreadRepository()
		{
			using (var all = new MultiRepository(DataFolder))
			{
				// The data folder holds one repository, the streets subfolder.
				var streets = Assert.IsType<SimpleRepository>(Assert.Single(all));
				Assert.Equal(Path.Combine(DataFolder, "streets"), streets.FileName);
				// The repository can be found again by its Id.
				Assert.Same(streets, SimpleRepository.FindRepository(streets.Id));
				Assert.Equal(new[] { Country.USA }, all.Countries);
				Assert.Equal(new[] { "Testville" }, all.Regions);
				Assert.Equal("2024.1", all.VendorVersion);
				Assert.Equal(DrivingSide.Right, all.GetDrivingSide(Country.USA));
				using (var table = new StreamReader(streets.GetFileStream("streets.txt", 64)))
					Assert.StartsWith("#", table.ReadLine());

				// Default is shared by every thread, so the finally clears it and later tests
				// don't inherit it.
				Repository.Default = all;
				try
				{
					Repository seen = null;
					// A new thread that never set its own repository sees Default.
					var thread = new Thread(() => seen = Repository.CurrentThreadRepository);
					thread.Start();
					thread.Join();
					Assert.Same(all, seen);
					// WithRepository overrides the current thread's repository only until it is
					// disposed.
					using (new WithRepository(streets))
						Assert.Same(streets, Repository.CurrentThreadRepository);
					Assert.Same(all, Repository.CurrentThreadRepository);
				}
				finally
				{
					Repository.Default = null;
				}
			}
		}

		[Fact]
		public void AMissingFolderCanNotBeOpened()
		{
			var missing = Path.Combine(DataFolder, "no-such-folder");
			Assert.Throws<FileCanNotBeOpenedException>(() => new MultiRepository(missing));
			Assert.Throws<FileCanNotBeOpenedException>(() => new SimpleRepository(missing));
		}

		[Fact]
		public void AFolderWithoutStreetTableIsNoRepository()
		{
			var folder = TempFolder(null);
			Assert.Throws<NoSuchRepositoryException>(() => new SimpleRepository(folder));
			Directory.Delete(folder, true);
		}

		[Fact]
		public void AMalformedStreetTableNamesItsLine()
		{
			var folder = TempFolder("table | 1\nnode | 1 | 40 | -105\nlink | 7 | 1 | 2 | 30 | STREETS | - | Elm St | | | | | | | USA\n");
			var error = Assert.Throws<DataProblemException>(() => new MultiRepository(folder));
			// Lines are counted from 1, and the link is the table's third line.
			Assert.Contains("line 3", error.Message);
			Directory.Delete(folder, true);
		}

		[Fact]
		public void TheSameRegionTwiceIsRejected()
		{
			// The streets folder is already in `all`, so adding it a second time overlaps its own
			// region.
			using (var all = new MultiRepository(DataFolder))
			using (var again = new SimpleRepository(Path.Combine(DataFolder, "streets")))
				Assert.Throws<OverlappingRegionsException>(() => all.AddRepository(again));
		}
	}
}
