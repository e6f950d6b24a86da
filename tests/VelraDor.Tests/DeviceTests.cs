/*
 * Device-level tests: rotation relayout, back after an unkept calculator amount, the fixed font
 * scale, dialogs answered by script steps, and the analytics log. Besides AppHost steps, they read
 * StandIn.Forms.CurrentPage directly, open a dialog through MainThread, and load a prepared place
 * through Places.Into.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using StandIn;
using Xamarin.Forms;
using Xunit;

namespace VelraDor.Tests
{
	public class DeviceTests
	{
		[Fact]
		public void RotateRelaysOutTheShownPageBackReachesItAndFontScaleStaysAtOne()
		{
			using var host = new AppHost().Start();
			// The pages behind pnlList and pnlAbout are each opened, rotated and checked, then
			// rotated back and left with back.
			foreach (string[] open in new[] { new[] { "tap pnlList" }, new[] { "tap pnlSettings", "tap pnlAbout" } })
			{
				host.Run(open);
				var page = StandIn.Forms.CurrentPage;
				// This records the footer row's height before rotating; landscape must give it a
				// smaller value.
				double footer = page.FindByName<RowDefinition>("row2").Height.Value;
				// The page's renderer follows its size through the page's PropertyChanged.
				var changed = new System.Collections.Generic.List<string>();
				page.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
				host.Run("rotate");
				Assert.True(page.Width > page.Height);
				Assert.Contains("Width", changed);
				Assert.True(page.FindByName<RowDefinition>("row2").Height.Value < footer, page.Title);
				host.Run("rotate", "back");
			}
			host.Run("back");

			host.OlympiaLookup();
			// 50 x .098 = 4.90, so the total is 54.90.
			Assert.Contains("lblTotalAmountValue: \"$54.90\"", host.Run("tap pnlCalculate", "type txtTaxedAmount 50"));
			string s = host.Run("back");
			Assert.StartsWith("# Tax Details", s);
			// Back without Done keeps no amount, so Tax Details shows no taxed-amount line.
			Assert.DoesNotContain("lblTaxedAmountValue", s);

			host.Run("fontscale 1.3");
			// The fontscale step asks for 1.3, yet the system font scale must stay at 1.
			Assert.Equal(1f, Android.Content.Res.Resources.System.Configuration.FontScale);
		}

		[Fact]
		public async Task DialogAnswersComeFromDialogAndroid()
		{
			using var host = new AppHost().Start();
			string s = host.Run("tap lblAddressTab", "type txtStreet 1000 Capitol Way S", "type txtZip 985", "done txtZip");
			Assert.Contains("[dialog] Invalid Zip\n  Zip code must be 5 or 9 digits\n  press: OK (or back)", s);
			Assert.DoesNotContain("[dialog]", host.Run("press ok"));
			foreach (var (answer, result) in new[] { ("press yes", "true"), ("press no", "false"), ("back", "cancelled") })
			{
				// The dialog is shown on MainThread, and its task is awaited only after the
				// scripted answer; back resolves it as cancelled rather than as either button.
				var shown = MainThread.Invoke(() => App.Popup.Show("Sure?", "Really?", "Yes", "No"));
				// Run with an empty step returns the current screen with the dialog open, listing
				// the buttons as NO | YES.
				Assert.Contains("[dialog] Sure?\n  Really?\n  press: NO | YES", host.Run(""));
				host.Run(answer);
				Assert.Equal(result, await shown);
			}
		}

		[Fact]
		public void PageViewsLookupsAndFailedServiceCallsReachAnalytics()
		{
			string bad = Path.GetTempFileName();
			// A status file that is cut short makes the startup status call fail, which must be
			// logged as a Startup Failure error.
			File.WriteAllText(bad, "<message><status>");
			// A place saved three months back is expired, so its details offer the Refresh that
			// the test taps.
			var place = Places.Of("Office", "3406", .09f, DateTime.Now.AddMonths(-3));
			place.SearchLatitude = place.FoundLatitude = 47.0404;
			place.SearchLongitude = place.FoundLongitude = -122.9007;
			try
			{
				using var host = Places.Into(new AppHost(bad), place);
				host.Run("tap pnlList", "tap foldersView 0", "tap foldersView 1", "tap pnlRefresh");
				string log = File.ReadAllText(host.Data("files/analytics.log"));
				Assert.Contains("\tevent\tscreen_view\t", log);
				Assert.Contains("screen_name=Tax Details", log);
				Assert.Matches("\tevent\tDetailsPage\t.*action=RefreshLocation", log);
				Assert.Matches("\terror\tService Manager\t.*action=Startup Failure", log);
			}
			finally { File.Delete(bad); }
		}
	}
}
