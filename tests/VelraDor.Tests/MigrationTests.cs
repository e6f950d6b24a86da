/*
 * Builds older database files by hand, starts the app, and checks that the rows come through in
 * the layout-6 file and that the old files are removed. The analytics log is read to confirm which
 * migration path ran and whether it succeeded or failed.
 */
using System;
using System.IO;
using System.Linq;
using SQLite;
using VelraDor.Droid.Data;
using Xunit;

namespace VelraDor.Tests
{
	// Older database files found at start are moved to the current layout (6) with their rows.
	public class MigrationTests
	{
		/// <summary>
		/// Creates the databases folder first, because a fresh AppHost directory does not have it
		/// yet.
		/// </summary>
		static SQLiteConnection Open(AppHost host, string file)
		{
			Directory.CreateDirectory(host.Data("databases"));
			return new SQLiteConnection(host.Data("databases/" + file));
		}

		static string Log(AppHost host) => File.ReadAllText(host.Data("files/analytics.log"));

		[Fact]
		public void Layout2FileIsMigratedAtStart()
		{
			using var host = new AppHost();
			using (var db = Open(host, "tax_location.db"))
			{
				// The layout-2 table stores every value, numbers included, as text.
				db.Execute("create table locations (_id text primary key, title text, matched text, address text, street text, city text, zipcode text, " +
					"taxrate text, period text, locationcode text, confirm text, latitude text, longitude text, amount text, date text, created text, modified text)");
				string insert = "insert into locations (_id, title, matched, address, street, city, zipcode, taxrate, locationcode, confirm, latitude, longitude, amount, date) values (?,?,?,?,?,?,?,?,?,?,?,?,?,?)";
				db.Execute(insert, "1", "Old Office", "true", "1000 Capitol Way S, Olympia, WA 98501", "1000 Capitol Way S", "Olympia", "98501", "0.089", "3406", "AB12", "47.04", "-122.9", "10.00", "2014-02-03 10:00:00");
				// The second row has an empty title and no coordinates or amount, to test how
				// blanks are carried across.
				db.Execute(insert, "2", "", "false", "500 Pike St, Seattle, WA 98101", "500 Pike St", "Seattle", "98101", "0.096", "1726", "CD34", "", "", "", "2015-08-09 11:00:00");
				db.Execute("pragma user_version = 2");
			}
			// The file must exist before Start, since migration runs only at startup.
			host.Start();
			string s = host.Run("tap pnlList");
			// The groups use the rows' own dates, newest first.
			Assert.Contains("[row 0] (group) August 2015\n  [row 1] (group) February 2014\n", s);
			// Group 1 is expanded before group 0 so that its row index is not shifted by group 0's
			// rows.
			s = host.Run("tap foldersView 1", "tap foldersView 0");
			// An empty title is shown as Untitled.
			Assert.Contains("Location Code: 1726 | Untitled |", s);
			// The text rate "0.089" is shown as ".089".
			Assert.Contains("Location Code: 3406 | Old Office | 1000 Capitol Way S, Olympia, WA 98501 | Tax Rate | .089", s);
			Assert.False(File.Exists(host.Data("databases/tax_location.db")));
			Assert.Empty(Directory.GetFiles(host.Data("files"), "*.db3"));
			using (var db = Open(host, "Locations.db3"))
			{
				Assert.Equal(6, db.ExecuteScalar<int>("pragma user_version"));
				Assert.Equal("AB12,CD34", string.Join(",", db.QueryScalars<string>("select ConfirmationCode from Location order by ConfirmationCode")));
				// The text amount "10.00" becomes the number 10.
				Assert.Equal(10.0, db.ExecuteScalar<double>("select TaxedAmount from Location where Title = 'Old Office'"));
			}
			// Layout 3 lived in the app's Personal folder (files/) on the way.
			Assert.Contains("Move Database - " + host.Data("files/Locations.db3"), Log(host));
		}

		[Fact]
		public void Layout5FileIsMigratedAndACurrentFileIsOnlyChecked()
		{
			using var host = new AppHost();
			using (var db = Open(host, "Locations.db3"))
			{
				db.CreateTable<DBVersion5.Location>();
				// Layout 5 held the city in FoundCity; the check below shows it ends up in
				// FoundJurisdiction.
				db.Insert(new DBVersion5.Location { Title = "Depot", LocationCode = "1726", SalesTaxRate = .1035f, FoundCity = "Seattle", FoundCounty = "King", Tribe = "No", TimeStamp = DateTime.Now });
				db.Execute("pragma user_version = 5");
			}
			string s = host.Start().Run("tap pnlList", "tap foldersView 0");
			Assert.Contains("Location Code: 1726 | Depot", s);
			Assert.Contains("Migration Success", Log(host));
			// The migration goes through TEMPDB.db3, which must be gone afterwards.
			Assert.False(File.Exists(host.Data("databases/TEMPDB.db3")));
			int id;
			using (var db = Open(host, "Locations.db3"))
			{
				Assert.Equal(6, db.ExecuteScalar<int>("pragma user_version"));
				Assert.Equal("Seattle King", db.ExecuteScalar<string>("select FoundJurisdiction || ' ' || FoundCounty from Location"));
				id = db.ExecuteScalar<int>("select Id from Location");
			}

			host.Quit();
			int lines = Log(host).Split('\n').Count(l => l.Contains("\tStartup\t"));
			Assert.Contains("Location Code: 1726 | Depot", host.Start().Run("tap pnlList", "tap foldersView 0"));
			// A second start logs no further Startup lines and the row keeps its Id, so a current
			// file is left as it is.
			Assert.Equal(lines, Log(host).Split('\n').Count(l => l.Contains("\tStartup\t")));
			using (var db = Open(host, "Locations.db3"))
				Assert.Equal(id, db.ExecuteScalar<int>("select Id from Location"));
		}

		[Fact]
		public void AFailedMigrationPutsTheOldFileBackWithItsRows()
		{
			using var host = new AppHost();
			using (var db = Open(host, "Locations.db3"))
			{
				// The file's rows are not in the Location table that its layout reads, so the step fails.
				db.Execute("create table Notes (Text text)");
				db.Execute("insert into Notes values ('kept')");
				db.Execute("pragma user_version = 5");
			}
			host.Start();
			// After the failure, the temporary file is removed and the original file is back at
			// version 5 with its Notes row.
			Assert.Contains("Migration Failure", Log(host));
			Assert.False(File.Exists(host.Data("databases/TEMPDB.db3")));
			using (var db = Open(host, "Locations.db3"))
			{
				Assert.Equal(5, db.ExecuteScalar<int>("pragma user_version"));
				Assert.Equal("kept", db.ExecuteScalar<string>("select Text from Notes"));
			}
		}
	}
}
