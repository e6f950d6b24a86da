/*
 * Starts the app on a fresh or a broken data folder and checks the first screen, the new database,
 * the service ID and the analytics log. The second start in the first test checks that nothing
 * meant for a first install is repeated.
 */
using System.IO;
using System.Linq;
using SQLite;
using StandIn;
using VelraDor.Data;
using Xunit;

namespace VelraDor.Tests
{
	public class StartTests
	{
		[Fact]
		public void FirstStartCreatesTheDatabaseAndTheSecondKeepsIt()
		{
			// The status-alerts.xml answer makes the startup status carry an alert.
			using var host = new AppHost("status-alerts.xml").Start();
			// On failure, the message includes the screen and every service request made.
			Assert.True(host.Screen.Contains("[dialog] Service Alerts"), host.Screen + string.Join("\n", AppHost.Service.Requests));
			// The status answer comes after the first layout; the banner shows from the next one on.
			host.Run("press ok", "rotate");
			// Rotating forces a new layout, so the banner added after the status answer now shows.
			Assert.StartsWith("# " + Strings.HomePageTitle, host.Screen);
			foreach (string name in new[] { "lblServiceAlerts", "lblLocationTab", "lblAddressTab", "pnlList", "pnlSettings" })
				Assert.Contains(name, host.Screen);
			using (var db = new SQLiteConnection(host.Data("databases/Locations.db3")))
			{
				// A first start creates the file directly at layout 6 with its Location table.
				Assert.Equal(6, db.ExecuteScalar<int>("pragma user_version"));
				Assert.Equal(1, db.ExecuteScalar<int>("select count(*) from sqlite_master where type = 'table' and name = 'Location'"));
			}
			string id = ServiceManager.ServiceID;
			Assert.Contains(AppHost.Service.Requests, r => r.Contains("Action=Startup&ID=" + id));
			Assert.Contains("screen_view", File.ReadAllText(host.Data("files/analytics.log")));
			host.Quit();

			int installs = File.ReadAllLines(host.Data("files/analytics.log")).Count(l => l.Contains("New Install"));
			host.Start();
			// The service ID is kept across restarts.
			Assert.Equal(id, ServiceManager.ServiceID);
			// The second start adds no New Install line to the log.
			Assert.Equal(installs, File.ReadAllLines(host.Data("files/analytics.log")).Count(l => l.Contains("New Install")));
		}

		[Fact]
		public void AStartThatFailsRecordsItsCause()
		{
			using var host = new AppHost();
			Directory.CreateDirectory(host.Data("databases"));
			// The file exists but is not SQLite, so opening it fails at startup.
			File.WriteAllText(host.Data("databases/Locations.db3"), "not a database");
			host.Start();
			// The error is logged with the exception text, the Startup page and the Startup
			// Failure action.
			Assert.Matches("\terror\tSQLite.SQLiteException: file is not a database\tpage=Startup\t.*action=Startup Failure", File.ReadAllText(host.Data("files/analytics.log")));
		}
	}
}
