/*
 * Taps through the settings page and checks the help dialog, the intents sent outside the app, the
 * pages that open in the app, and whether the two switches survive a restart.
 */
using System.Linq;
using VelraDor.Data;
using Xunit;

namespace VelraDor.Tests
{
	// Settings: help, the intents sent outside the app, the screens it opens, and its two switches.
	public class SettingsTests
	{
		[Fact]
		public void SettingsHelpIntentsAndScreens()
		{
			using var host = new AppHost().Start();
			Assert.Contains("[dialog] Service Alerts", host.Run("tap pnlSettings", "tap pnlAllowServiceAlertsHelp"));
			// Pressing ok closes the help dialog first, so the next tap reaches the row.
			Assert.Contains("[Browser] android.intent.action.VIEW https://play.google.com/", host.Run("press ok", "tap pnlRateReview"));
			string s = host.Run("back", "tap pnlTellAFriend");
			Assert.Contains("[Mail] android.intent.action.SEND", s);
			Assert.Contains("subject: Here's an app you might find useful", s);
			Assert.Contains("email: support@taxagency.example", host.Run("back", "tap pnlSendFeedback"));
			// Coming back from the mail intent shows no chooser.
			Assert.DoesNotContain("[Chooser]", host.Run("back"));
			// Each row opens a page with its own title and content, and back must return to
			// Settings.
			foreach (var (row, title, shows) in new[] { ("pnlAbout", "About", "[web] webView: html \"VelraDor"), ("pnlTermsOfUse", "Terms Of Use", "[web] webView: http"),
				("pnlPrivacyPolicy", "Privacy Policy", "[web] webView: http"), ("pnlSubscribe", "Subscribe for News", "[web] webView: http"), ("pnlApplicationVersion", "Version", "lblAppVersion: \"1.0\"") })
			{
				s = host.Run("tap " + row);
				Assert.StartsWith("# " + title, s);
				Assert.Contains(shows, s);
				Assert.StartsWith("# Settings", host.Run("back"));
			}
		}

		[Fact]
		public void SwitchesAreKeptAcrossARestart()
		{
			using var host = new AppHost().Start();
			string s = host.Run("tap pnlSettings");
			// The defaults are alerts on and always-calculate off.
			Assert.Contains("chkServiceAlerts: on", s);
			Assert.Contains("chkAlwaysCalculate: off", s);
			host.Run("tap chkServiceAlerts", "tap chkAlwaysCalculate");
			string startup = "Action=Startup&ID=" + ServiceManager.ServiceID;
			host.Quit();
			int calls = AppHost.Service.Requests.Count(r => r.Contains(startup));
			host.Start();
			// With alerts off, a restart sends no Startup request.
			Assert.Equal(calls, AppHost.Service.Requests.Count(r => r.Contains(startup)));
			s = host.Run("tap pnlSettings");
			Assert.Contains("chkServiceAlerts: off", s);
			Assert.Contains("chkAlwaysCalculate: on", s);
			host.Run("tap chkServiceAlerts", "tap chkAlwaysCalculate");
			host.Quit();
			s = host.Start().Run("tap pnlSettings");
			Assert.Contains("chkServiceAlerts: on", s);
			Assert.Contains("chkAlwaysCalculate: off", s);
			// With alerts on again, the restart sends Startup once more.
			Assert.True(AppHost.Service.Requests.Count(r => r.Contains(startup)) > calls);
		}
	}
}
