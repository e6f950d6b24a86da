/*
 * Checks the map page after a position lookup: the pin, the centre, the map type toggle, and the
 * cover shown when the service status disables the map. Static ServiceManager state is cleared
 * after each AppHost is built and before Start, so an earlier test's status cannot change what
 * these tests see.
 */
using System.Linq;
using StandIn;
using VelraDor.Data;
using Xamarin.Forms;
using Xunit;

namespace VelraDor.Tests
{
	public class MapTests
	{
		/// <summary>
		/// Looks up the element on the main thread, where the current page is owned.
		/// </summary>
		static T Find<T>(string name) where T : Element => MainThread.Invoke(() => StandIn.Forms.CurrentPage.FindByName<T>(name));

		[Fact]
		public void MapShowsThePinAtTheFoundPlaceAndTogglesSatellite()
		{
			// Statics of the app are reset after AppHost has pointed the endpoints at the replacement.
			using var host = new AppHost(null, "47.0404,-122.9007");
			(ServiceManager.CurrentServiceAction, ServiceManager.CurrentServiceAlert) = (null, null);
			host.Start();
			string screen = host.Run("tap btnLocationSearch", "tap pnlMap");
			Assert.StartsWith("# Map", screen);
			// Coordinates are shown with six decimals.
			Assert.Contains("UIMapLabel: \"(47.040400,-122.900700)\"", screen);
			Assert.DoesNotContain("lblMapCover", screen);
			Assert.Contains("[map] UIMap: Street; pin \"Olympia, WA 98501\" at (47.040400,-122.900700);", screen);
			Assert.Contains("; centre (47.040400,-122.900700)\n", screen);
			Assert.Contains("[map] UIMap: Satellite;", host.Run("tap tapMapType"));
			// In satellite mode the toggle shows the street view image, which is the mode it would
			// switch to.
			Assert.Equal("streetview", ((FileImageSource)Find<Image>("ImageMapType").Source).File);
			Assert.Contains("[map] UIMap: Street;", host.Run("tap tapMapType"));
		}

		[Fact]
		public void DisableMapActionCoversTheMapAndItsAlertShowsOnce()
		{
			// The status answer in status-nomap.xml turns the map off.
			using var host = new AppHost("status-nomap.xml", "47.0404,-122.9007");
			ServiceManager.CurrentServiceAlert = null;
			host.Start();
			string screen = host.Run("tap btnLocationSearch", "tap pnlMap");
			Assert.Contains("lblMapCover: \"Map Offline\"", screen);
			// While the map is off, neither the map type panel nor a rendered map is shown.
			Assert.DoesNotContain("pnlMapType", screen);
			Assert.DoesNotContain("[map]", screen);
			Assert.Contains("[dialog] Map Offline\n  The map is offline for maintenance.", screen);
			screen = host.Run("press ok", "back", "tap pnlMap");
			Assert.Contains("lblMapCover", screen);
			// The alert appears only once; returning to the map shows only the cover.
			Assert.DoesNotContain("[dialog]", screen);
			Assert.False(ServiceManager.MapEnabled);
		}
	}
}
