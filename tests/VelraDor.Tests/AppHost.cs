using System;
using System.Globalization;
using System.IO;
using SQLite;
using Xunit;
using StandIn;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelraDor.Tests
{
	// Starts the app as the launcher does, on a fresh stand-in device folder, pointed at the rate and
	// status service replacement on a free loopback port.
	public sealed class AppHost : IDisposable
	{
		public static readonly RateService.Server Service = StartService();
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "velrador-test-" + Guid.NewGuid().ToString("N"));
		public string Screen { get; private set; }

		// Before any test touches the app's classes, whose endpoints are read once per process.
		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void Initialize() => _ = Service;

		static RateService.Server StartService()
		{
			var service = new RateService.Server(0);
			service.Start();
			Environment.SetEnvironmentVariable("VELRADOR_RATE_ENDPOINT", $"http://127.0.0.1:{service.Port}/WebAPI/");
			Environment.SetEnvironmentVariable("VELRADOR_STATUS_ENDPOINT", $"http://127.0.0.1:{service.Port}/WebAPI/Status.aspx");
			return service;
		}

		public AppHost(string statusFile = null, string position = null)
		{
			Service.StatusFile = statusFile == null ? null : Path.Combine(AppContext.BaseDirectory, statusFile);
			Environment.SetEnvironmentVariable("VELRADOR_DEVICE_POSITION", position);
			Environment.SetEnvironmentVariable("VELRADOR_DEVICE_DIR", Dir);
		}

		public string Data(string path) => Path.Combine(Dir, "data", path);

		public AppHost Start()
		{
			Device.Start(typeof(VelraDor.Droid.MainActivity).Assembly);
			Screen = Device.Screen();
			return this;
		}

		// Runs each command as the launcher does and keeps the last screen.
		public string Run(params string[] commands)
		{
			foreach (string command in commands)
			{
				Screen = Device.Run(command);
				Assert.False(Screen.StartsWith("! "), command + " -> " + Screen);
			}
			return Screen;
		}

		public void Quit()
		{
			if (Device.Running) Device.Quit();
		}

		public void Dispose()
		{
			Quit();
			try { Directory.Delete(Dir, true); } catch (IOException) { }
		}
	}

	// The steps several tests take through the app.
	static class AppSteps
	{
		public static string AddressLookup(this AppHost host, string street, string city, string zip) =>
			host.Run("tap lblAddressTab", "type txtStreet " + street, "type txtCity " + city, "type txtZip " + zip, "done txtZip");

		public static string OlympiaLookup(this AppHost host) => host.AddressLookup("1000 Capitol Way S", "Olympia", "98501");

		// The effective dates of the current quarter, as the details show them.
		public static string CurrentQuarter()
		{
			var first = new DateTime(DateTime.Now.Year, (DateTime.Now.Month - 1) / 3 * 3 + 1, 1);
			return first.ToString("MM/dd/yy", CultureInfo.InvariantCulture) + " - " + first.AddMonths(3).AddDays(-1).ToString("MM/dd/yy", CultureInfo.InvariantCulture);
		}

		public static T DbScalar<T>(this AppHost host, string sql, params object[] args)
		{
			using var db = new SQLiteConnection(host.Data("databases/Locations.db3"));
			return db.ExecuteScalar<T>(sql, args);
		}
	}
}
