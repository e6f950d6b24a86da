/*
 * Runs address and position lookups against the service replacement held by AppHost and checks the
 * details page and the error dialogs. CommandWhileBusy sends a command without waiting, so the
 * test's next command arrives while a slow lookup is still running; this is how cancelling and
 * superseding lookups are tested. Changes to the static AppHost.Service are undone in finally
 * blocks so they cannot reach other tests.
 */
using System;
using System.Globalization;
using System.IO;
using StandIn;
using Xunit;

namespace VelraDor.Tests
{
	public class LookupTests
	{
		/// <summary>
		/// The device position that the lookups answer with the Olympia details asserted below.
		/// </summary>
		const string Olympia = "47.0404,-122.9007";

		// A tap or Return that returns at once (on the main thread), so the next command comes while the lookup runs.
		static void CommandWhileBusy(string verb, string name) => MainThread.Invoke(() => Forms.Command(verb, new[] { name }));

		/// <summary>
		/// Checks a details page for the Olympia answer; the effective dates are the current
		/// quarter, and the confirmation code must be eight hex digits.
		/// </summary>
		static void AssertOlympia(string screen)
		{
			Assert.StartsWith("# Tax Details", screen);
			foreach (string line in new[] { "lblSalesTaxRateValue: \".098\"", "lblLocationCodeValue: \"3406\"", "lblCityValue: \"Olympia\"",
				"lblCountyValue: \"Thurston\"", "lblEffectiveDatesValue: \"" + AppSteps.CurrentQuarter() + "\"" })
				Assert.Contains(line, screen);
			Assert.Matches("lblConfirmationCodeValue: \"[0-9A-F]{8}\"", screen);
		}

		[Fact]
		public void AddressLookupOpensItsDetails()
		{
			using var host = new AppHost().Start();
			host.Run("tap lblAddressTab", "type txtStreet 1000 Capitol Way S", "type txtCity Olympia", "type txtZip 98501");
			// Return on the zip field starts the lookup, just as the search button does.
			AssertOlympia(host.Run("done txtZip"));
			// The matched address carries the plus-4 suffix returned by the service.
			Assert.Contains("1000 Capitol Way S, Olympia, WA 98501-1300", host.Screen);
			Assert.Contains("screen_class=DetailsPage", File.ReadAllText(host.Data("files/analytics.log")));
		}

		[Fact]
		public void PositionLookupOpensItsDetailsFromAFreshThenTheLastFix()
		{
			using var host = new AppHost(null, Olympia).Start();
			AssertOlympia(host.Run("tap btnLocationSearch"));
			// With the position variable cleared there is no fresh fix, so the second search must
			// fall back to the last known one.
			Environment.SetEnvironmentVariable("VELRADOR_DEVICE_POSITION", null);
			AssertOlympia(host.Run("back", "tap btnLocationSearch"));
		}

		[Fact]
		public void PositionLookupInACommaDecimalLocaleFindsThePlace()
		{
			Environment.SetEnvironmentVariable("VELRADOR_LOCALE", "de-DE");
			try
			{
				using var host = new AppHost(null, Olympia).Start();
				string s = host.Run("tap btnLocationSearch");
				// In a comma-decimal locale the rate is shown with a comma, but the latitude must
				// still parse as 47.0404 and not as a larger number.
				Assert.Contains("lblSalesTaxRateValue: \",098\"", s);
				Assert.Contains("lblLocationCodeValue: \"3406\"", s);
				Assert.Equal(47.0404, ((App)Xamarin.Forms.Application.Current).CurrentLocation.FoundLatitude, 4);
			}
			finally
			{
				Environment.SetEnvironmentVariable("VELRADOR_LOCALE", null);
				// Resets both the environment variable and the default cultures so later tests
				// format numbers with a period.
				CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("en-US");
			}
		}

		[Fact]
		public void AddressBranches()
		{
			using var host = new AppHost().Start();
			host.Run("tap lblAddressTab", "type txtStreet 1 Nowhere Rd");
			// The three zips test an empty value, the wrong length and a valid length that is
			// outside the state, in that order.
			foreach (var (zip, error) in new[] { ("", "Zip code is required"), ("9850", "Zip code must be 5 or 9 digits"), ("12345", "Invalid Washington zip code") })
			{
				Assert.Contains("[dialog] Invalid Zip\n  " + error, host.Run("type txtZip " + zip, "tap btnAddressSearch"));
				host.Run("press ok");
			}
			// 5: a good zip with an unknown street; Revise stays, Ok opens the zip's place.
			Assert.Contains("[dialog] Partial Match", host.Run("type txtZip 98101", "tap btnAddressSearch"));
			// Revise leaves the user on the home page to change the address.
			Assert.StartsWith("# VelraDor", host.Run("press revise"));
			Assert.Contains("lblLocationCodeValue: \"1726\"", host.Run("tap btnAddressSearch", "press ok"));
			// 6: a zip in the state's range that no place has.
			Assert.Contains("Invalid Address", host.Run("back", "type txtZip 98003", "tap btnAddressSearch"));
			host.Run("press ok", "type txtZip 98501");
			try
			{
				// A 500 from the service shows a failure dialog instead of details.
				AppHost.Service.Failure = 500;
				Assert.Contains("[dialog] Service Failure", host.Run("tap btnAddressSearch"));
				host.Run("press ok");
				// A second tap while the slow lookup runs cancels it: no details, the search is ready again.
				(AppHost.Service.Failure, AppHost.Service.Delay) = (0, 1000);
				CommandWhileBusy("tap", "btnAddressSearch");
				// The second tap arrives during the 1000 ms delay and cancels the first lookup, so
				// neither one opens details.
				Assert.DoesNotContain("[dialog]", host.Run("tap btnAddressSearch"));
				Assert.StartsWith("# VelraDor", host.Screen);
				Assert.DoesNotContain("[busy]", host.Screen);
				// A second Return while the slow lookup runs starts a newer one, whose details open.
				host.Run("type txtStreet 1000 Capitol Way S", "type txtCity Olympia");
				CommandWhileBusy("done", "txtZip");
				// The second Return replaces the running lookup, and its own answer opens.
				AssertOlympia(host.Run("done txtZip"));
			}
			finally { (AppHost.Service.Failure, AppHost.Service.Delay) = (0, 0); }
		}

		[Fact]
		public void PositionBranches()
		{
			// The null position means there is no fix: there is no dialog, and the button resets
			// on its own.
			foreach (var (position, answer) in new[] { ("45.52,-122.68", "outside Washington state"), ("47.2,-122.0", "Invalid Address"), (null, null) })
			{
				using var host = new AppHost(null, position).Start();
				string screen = host.Run("tap btnLocationSearch");
				if (answer == null) Assert.DoesNotContain("[dialog]", screen);
				else Assert.Contains(answer, screen);
				// Running an empty command just reads the screen when no dialog needs to be
				// closed.
				Assert.Contains("btnLocationSearch  \"Tap To Find Rate\"", host.Run(answer == null ? "" : "press ok"));
			}
			using var slow = new AppHost(null, Olympia).Start();
			try
			{
				AppHost.Service.Delay = 1000;
				CommandWhileBusy("tap", "btnLocationSearch");
				// Tapping again while busy cancels the search, and the button returns to its idle
				// label.
				Assert.Contains("btnLocationSearch  \"Tap To Find Rate\"", slow.Run("tap btnLocationSearch"));
				Assert.StartsWith("# VelraDor", slow.Screen);
			}
			finally { AppHost.Service.Delay = 0; }
		}
	}
}
