/*
 * Drives the saved-locations list through text commands to AppHost and checks the rendered screen,
 * the database file and the files the app writes. Each test first seeds a layout-6 database
 * through Places, which must happen before the host starts so the app finds the rows at startup.
 * The tests then cover grouping and expanding, selection, delete, share and export, including the
 * storage-permission paths.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using SQLite;
using VelraDor.Data;
using VelraDor.Droid.Data;
using Xunit;

namespace VelraDor.Tests
{
	static class Places
	{
		/// <summary>
		/// Builds a place whose FoundLocation and ConfirmationCode come from the title and code, so
		/// assertions can find them later, for example Office gives "Office Way".
		/// </summary>
		public static Location Of(string title, string code, float rate, DateTime when) =>
			new Location { Title = title, LocationCode = code, SalesTaxRate = rate, TimeStamp = when, FoundLocation = title + " Way", ConfirmationCode = "C" + code };

		// A fresh device whose current database (layout 6) already holds these places.
		public static AppHost With(params Location[] places) => Into(new AppHost(), places);

		/// <summary>
		/// Writes the database file before calling Start, because the app reads and migrates its
		/// file only at startup; setting user_version to 6 makes it treat the file as current.
		/// </summary>
		public static AppHost Into(AppHost host, params Location[] places)
		{
			Directory.CreateDirectory(host.Data("databases"));
			using (var db = new SQLiteConnection(host.Data("databases/Locations.db3")))
			{
				db.Execute("pragma user_version = 6");
				db.CreateTable<DBVersion6.Location>();
				db.InsertAll(places);
			}
			return host.Start();
		}

		/// <summary>
		/// Reads the titles straight from the file in title order, so a test can compare them with
		/// a fixed array whatever order the rows were inserted in.
		/// </summary>
		public static string[] Titles(this AppHost host)
		{
			using var db = new SQLiteConnection(host.Data("databases/Locations.db3"));
			return db.QueryScalars<string>("select Title from Location order by Title").ToArray();
		}

		/// <summary>
		/// Uses the invariant culture so the month names match the group headers whatever the
		/// machine's locale is.
		/// </summary>
		public static string Month(DateTime when) => when.ToString("MMMM yyyy", CultureInfo.InvariantCulture);
	}

	public class ListTests
	{
		/// <summary>
		/// A single timestamp shared by every test, so rows placed seconds apart keep a known
		/// order.
		/// </summary>
		static readonly DateTime Now = DateTime.Now;

		[Fact]
		public void RowsGroupByMonthNewestFirstExpandSelectAndOpenACopy()
		{
			// Office and Depot fall in the current month, 30 seconds apart, and Shop falls two
			// months earlier, so there are two groups, newest first.
			using var host = Places.With(Places.Of("Shop", "1726", .1035f, Now.AddMonths(-2)), Places.Of("Depot", "3406", .098f, Now.AddSeconds(-30)), Places.Of("Office", "3406", .098f, Now));
			string s = host.Run("tap pnlList");
			Assert.Contains($"[row 0] (group) {Places.Month(Now)}\n  [row 1] (group) {Places.Month(Now.AddMonths(-2))}\n", s);
			s = host.Run("tap foldersView 0");
			// Expanding group 0 lists its rows newest first and pushes the second group down from
			// row 1 to row 3.
			Assert.Matches(@"\[row 1\] .*Office.*\n  \[row 2\] .*Depot.*\n  \[row 3\] \(group\)", s);
			Assert.DoesNotContain("Office", host.Run("tap foldersView 0"));
			s = host.Run("tap foldersView 0", "tap btnSelectAllImage", "tap btnSelectAllImage");
			// Counts the marks by splitting: two groups plus the two expanded rows give 4.
			Assert.Equal(4, s.Split("[x]").Length - 1);
			Assert.DoesNotContain("[x]", host.Run("tap btnClearAllImage"));
			// Cancel leaves selection mode, so tapping row 1 opens Office's details instead of
			// toggling a mark.
			Assert.StartsWith("# Tax Details", host.Run("tap btnCancel", "tap foldersView 1"));
			Assert.Contains("txtItemTitle = \"Office\"", host.Screen);
			var app = (App)Xamarin.Forms.Application.Current;
			// The page edits a separate object that has the same Id, so unsaved edits do not reach
			// the list's copy.
			Assert.NotSame(app.CurrentLocation, app.EditingLocation);
			Assert.Equal(app.CurrentLocation.Id, app.EditingLocation.Id);
		}

		[Fact]
		public void DeleteAsksAndRemovesOnlyTheSelectedRows()
		{
			using var host = Places.With(Places.Of("Office", "3406", .098f, Now), Places.Of("Shop", "1726", .1035f, Now.AddSeconds(-30)));
			// Delete with nothing selected only warns and removes nothing.
			Assert.Contains("No Locations Selected", host.Run("tap pnlList", "tap btnDeleteLabel"));
			// With one select-all tap, rows are picked one by one: row 0 expands the group and row
			// 2 is Shop, the older of the two.
			string s = host.Run("press ok", "tap btnSelectAllImage", "tap foldersView 0", "tap foldersView 2", "tap btnDeleteLabel");
			Assert.Contains("[dialog] Delete Item(s)", s);
			Assert.Contains("delete selected location?", s);
			// Both cancel and back dismiss the confirmation without deleting, which the following
			// title check proves.
			host.Run("press cancel", "tap btnDeleteLabel", "back");
			Assert.Equal(new[] { "Office", "Shop" }, host.Titles());
			host.Run("tap btnDeleteLabel", "press ok");
			Assert.Equal(new[] { "Office" }, host.Titles());
			Assert.DoesNotContain("Shop", host.Run("tap foldersView 0"));
		}

		[Fact]
		public void ShareHandsATextOrCsvFileOfTheSelectedRows()
		{
			using var host = Places.With(Places.Of("Office", "3406", .098f, Now), Places.Of("Shop", "1726", .1035f, Now.AddMonths(-2)));
			// Shop's group stays collapsed, yet its code appears in the text, so select-all also
			// covers rows that are not shown.
			string s = host.Run("tap pnlList", "tap btnSelectAllImage", "tap btnSelectAllImage", "tap btnShareLabel", "press TEXT");
			Assert.Contains("[Chooser]", s);
			Assert.Contains("stream: " + host.Data("cache/TaxRates.txt"), s);
			string text = File.ReadAllText(host.Data("cache/TaxRates.txt"));
			Assert.Contains("Office\n", text.Replace("\r", ""));
			Assert.Contains("Location Code: 1726", text);
			// The text form has no CSV header; only the CSV form starts with one.
			Assert.DoesNotContain(Location.CSVHeader, text);
			host.Run("press ok", "tap btnSelectAllImage", "tap foldersView 0", "tap foldersView 1", "tap btnShareLabel", "press CSV");
			Assert.Contains("TaxRates.csv", host.Screen);
			string[] csv = File.ReadAllLines(host.Data("cache/TaxRates.csv"));
			// One header line plus Office's line alone shows that only the picked row is written.
			Assert.Equal(2, csv.Length);
			Assert.Equal(Location.CSVHeader, csv[0]);
			Assert.Contains("\"Office\",\"Office Way\"", csv[1]);
		}

		[Fact]
		public void ExportAsksForStorageSavesInDocumentsAndAsksBeforeOverwriting()
		{
			// The file is named by the minute, so the exports below must fall in one.
			if (DateTime.Now.Second > 45) Thread.Sleep((61 - DateTime.Now.Second) * 1000);
			// Export writes to external/Documents under a name that starts with
			// SalesTaxLocations_.
			using var host = Places.With(Places.Of("Office", "3406", .098f, Now));
			string[] select = { "tap btnSelectAllImage", "tap btnSelectAllImage", "tap btnExportCSVLabel" };
			string s = host.Run(select.Prepend("tap pnlList").ToArray());
			Assert.Contains("[permission] Allow VelraDor to use android.permission.WRITE_EXTERNAL_STORAGE?", s);
			Assert.Contains("[dialog] Save file?", host.Run("press allow"));
			host.Run("press ok");
			string file = Assert.Single(Directory.GetFiles(Path.Combine(host.Dir, "external", "Documents"), "SalesTaxLocations_*.csv"));
			Assert.Contains("\"Office\"", File.ReadAllText(file));
			// Replacing the content with "old" lets the test tell whether a later export rewrote
			// the file.
			File.WriteAllText(file, "old");
			s = host.Run(select);
			// The permission granted earlier is kept, so the second export asks only about
			// overwriting.
			Assert.DoesNotContain("[permission]", s);
			Assert.Contains("File Exists, Overwrite?", s);
			host.Run("press cancel");
			Assert.Equal("old", File.ReadAllText(file));
			// Cancel leaves selection mode, so the same select sequence can start again from the
			// beginning.
			host.Run("tap btnCancel");
			host.Run(select.Append("press ok").ToArray());
			Assert.StartsWith(Location.CSVHeader, File.ReadAllText(file));
		}

		[Fact]
		public void ExportDeniedForGoodOffersTheAppSettings()
		{
			using var host = Places.With(Places.Of("Office", "3406", .098f, Now));
			string s = host.Run("tap pnlList", "tap btnSelectAllImage", "tap btnSelectAllImage", "tap btnExportCSVLabel", "press deny");
			// A first denial closes quietly with no dialog.
			Assert.DoesNotContain("[dialog]", s);
			Assert.Contains("[dialog] Permissions Denied", host.Run("tap btnExportCSVLabel", "press deny"));
			// After a second denial the app no longer asks Android and goes straight to its own
			// Permissions Denied dialog.
			s = host.Run("press no", "tap btnExportCSVLabel");
			Assert.DoesNotContain("[permission]", s);
			Assert.Contains("[dialog] Permissions Denied", s);
			s = host.Run("press yes");
			Assert.Contains("[Settings] com.android.settings.applications.InstalledAppDetails package:com.velrador.droid", s);
			// No path in this test writes a file.
			Assert.Empty(Directory.GetFiles(Path.Combine(host.Dir, "external", "Documents")));
		}
	}
}
