using System;
using System.IO;
using System.Linq;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Transactional;
using Index = Zennetia.GeoBase.Transactional.Index;
using Record = Zennetia.GeoBase.Transactional.Record;

namespace Zennetia.Tests.GeoBase
{
	/// <summary>
	/// User tables in a transactional repository. The public constructors stop at the
	/// licence check; the tests open the repository behind it.
	/// </summary>
	public class TransactionalTests
	{
		static string TempFile()
		{
			return Path.Combine(Path.GetTempPath(), "zennetia-" + Guid.NewGuid().ToString("N") + ".gbdb");
		}

		static Record Depot(Table table, string name, LatLon location, int doors)
		{
			var record = table.CreateRecord();
			record["name"] = name;
			record["location"] = location;
			record["doors"] = doors;
			return record;
		}

		static string[] Names(Index index, params ColumnFilter[] filters)
		{
			return index.Query(filters).Select(record => (string)record["name"]).OrderBy(name => name).ToArray();
		}

		[Fact]
		public void RowsAreReadBackThroughTheRTreeAndARolledBackWriteIsGone()
		{
			var file = TempFile();
			var town = new BoundingBox(new LatLon(40.0, -105.0), new LatLon(40.01, -104.99));
			try
			{
				using (var repo = new TransactionalRepository(file, true, FileAccess.ReadWrite))
				{
					repo.BeginTransaction();
					var depots = repo.CreateTable("Depots");
					depots.AddField("name", DataType.String);
					depots.AddField("location", DataType.LatLon);
					depots.AddField("doors", DataType.Integer);
					var byLocation = depots.CreateIndex("depotsByLocation", new IndexColumn("location"), new RangedIndexColumn("doors"));
					depots.Insert(Depot(depots, "North yard", new LatLon(40.004, -104.997), 4));
					depots.Insert(Depot(depots, "Main depot", new LatLon(40.001, -104.999), 12));
					depots.Insert(Depot(depots, "Far store", new LatLon(41.5, -103.0), 6));
					repo.EndTransaction();

					repo.BeginTransaction();
					var main = byLocation.Query(new EqualFilter("name", "Main depot")).Single();
					main["doors"] = 2;
					depots.Update(main);
					depots.Insert(Depot(depots, "Never built", new LatLon(40.002, -104.998), 3));
					repo.AbortTransaction();

					repo.BeginTransaction();
					Assert.Equal(new[] { "Main depot", "North yard" }, Names(byLocation, new IntersectFilter("location", town)));
					Assert.Equal(new[] { "Main depot" }, Names(byLocation, new IntersectFilter("location", town), new RangeFilter("doors", 10, 20)));
					Assert.Equal(12L, byLocation.Query(new EqualFilter("name", "Main depot")).Single()["doors"]);
					repo.EndTransaction();
				}

				// Read back from the file: the table, its index and its rows.
				using (var repo = new TransactionalRepository(file, true, FileAccess.Read))
				using (new EnsureTransaction(repo))
				{
					var depots = repo.Tables["depots"];
					Assert.Equal(new[] { "depotsbylocation" }, depots.Indexes.Names);
					var byLocation = repo.Indexes["depotsByLocation"];
					Assert.Equal(new[] { "Far store", "North yard" },
						Names(byLocation, new CompositeOrFilter("name", new ContainsFilter("name", "YARD"), new ListFilter<int>("doors", new[] { 6 }))));
					Assert.Equal(3, depots.QueryAll().Count());
				}
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void DeletingNoRecordsDeletesNothing()
		{
			var file = TempFile();
			try
			{
				using (var repo = new TransactionalRepository(file, true, FileAccess.ReadWrite))
				using (new EnsureTransaction(repo))
				{
					var depots = repo.CreateTable("depots");
					depots.AddField("name", DataType.String);
					depots.AddField("location", DataType.LatLon);
					depots.AddField("doors", DataType.Integer);
					depots.Insert(Depot(depots, "North yard", new LatLon(40.004, -104.997), 4));
					depots.Delete(new Record[0]);
					depots.Delete(Enumerable.Empty<Record>());
					Assert.Single(depots.QueryAll());
				}
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void ATableRefusedOutsideATransactionIsCreatedInTheNextOne()
		{
			var file = TempFile();
			try
			{
				using (var repo = new TransactionalRepository(file, true, FileAccess.ReadWrite))
				{
					Assert.Throws<OperationOutsideTransactionException>(() => repo.CreateTable("depots"));
					repo.BeginTransaction();
					repo.CreateTable("depots");
					repo.EndTransaction();
					Assert.Equal(new[] { "depots" }, repo.Tables.Names);
				}
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void WritesOutsideATransactionAndValuesOfTheWrongTypeAreRefused()
		{
			var file = TempFile();
			try
			{
				using (var repo = new TransactionalRepository(file, true, FileAccess.ReadWrite))
				{
					Assert.Throws<OperationOutsideTransactionException>(() => repo.CreateTable("outside"));
					repo.BeginTransaction();
					Assert.Throws<ReentrantTransactionException>(() => repo.BeginTransaction());
					var sites = repo.CreateTable("sites");
					sites.AddField("name", DataType.String);
					sites.AddField("opened", DataType.Time);
					var record = sites.CreateRecord();
					Assert.Throws<UnexpectedArgumentException>(() => record["opened"] = "yesterday");
					Assert.Throws<TableColumnNameException>(() => record["closed"] = DateTime.Now);
					Assert.Throws<InvalidOperationException>(() => sites.Update(record));
					Assert.Throws<UnexpectedArgumentException>(() => repo.CreateTable("no spaces"));
					repo.EndTransaction();
					Assert.Throws<OperationOutsideTransactionException>(() => sites.Insert(record));
				}
				Assert.Throws<InvalidLicenseException>(() => new TransactionalRepository(file));
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
