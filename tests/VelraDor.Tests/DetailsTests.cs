/*
 * Details tests that check the screen text after a lookup and, through DbScalar queries, the
 * Location table that saving writes to. The saved entry is reopened from the list to check its
 * read-only and editing states, and its row is altered directly to test expiry and Refresh.
 */
using System;
using Xunit;

namespace VelraDor.Tests
{
	// Details after a lookup: the found place, its title and saving, the expired rate and Refresh.
	public class DetailsTests
	{
		[Fact]
		public void DetailsShowThePlaceSaveWithATitleAndEditIt()
		{
			using var host = new AppHost().Start();
			string s = host.AddressLookup("7000 Marine Dr NE", "Tulalip", "98271");
			foreach (string line in new[] { "# Tax Details", "lblSalesTaxRateLabel: \"Sales Tax Rate\"", "lblSalesTaxRateValue: \".0915\"", "lblLocationCodeValue: \"3109\"",
				"lblEffectiveDatesValue: \"" + AppSteps.CurrentQuarter() + "\"", "lblCityValue: \"Snohomish Unincorporated\"", "lblCountyValue: \"Snohomish\"", "lblTribeValue: \"Tulalip Tribes\"", "[toolbar] btnSave  \"Save\"" })
				Assert.Contains(line, s);
			// Tax lines appear only after the calculator keeps an amount, so a fresh lookup shows
			// none.
			Assert.DoesNotContain("lblTaxValue", s);
			s = host.Run("tap pnlShare");
			Assert.Contains("android.intent.action.SEND (text/plain)", s);
			Assert.Contains("Location Code: 3109", s);
			Assert.StartsWith("# Map", host.Run("back", "tap pnlMap"));
			Assert.StartsWith("# Calculate Tax", host.Run("back", "tap pnlCalculate"));
			Assert.StartsWith("# Tax Details", host.Run("back"));

			Assert.StartsWith("# Saved Locations", host.Run("type txtItemTitle Home", "tap btnSave"));
			Assert.Equal("Home", host.DbScalar<string>("select Title from Location"));
			// Two taps in foldersView reach the saved entry, which opens read-only with Edit in
			// the toolbar.
			s = host.Run("tap foldersView 0", "tap foldersView 1");
			Assert.Contains("[toolbar] btnSave  \"Edit\"", s);
			Assert.Contains("txtItemTitle = \"Home\" (disabled)", s);
			host.Run("tap btnSave", "type txtItemTitle Work", "tap btnSave");
			// Editing the title updates the existing row instead of adding a second one.
			Assert.Equal(1, host.DbScalar<int>("select count(*) from Location"));
			Assert.Equal("Work", host.DbScalar<string>("select Title from Location"));
		}

		[Fact]
		public void SaveWithoutTitleRevisesOrContinuesAsUntitledThenBackGoesHome()
		{
			using var host = new AppHost().Start();
			host.OlympiaLookup();
			Assert.Contains("[dialog] No Title Entered", host.Run("tap btnSave"));
			// Revise returns to the details without writing anything, as the zero count that
			// follows shows.
			Assert.StartsWith("# Tax Details", host.Run("press Revise"));
			Assert.Equal(0, host.DbScalar<int>("select count(*) from Location"));
			host.Run("tap btnSave");
			// Continue saves anyway, with Untitled as the title, and then back from the list goes
			// to the home page.
			Assert.StartsWith("# Saved Locations", host.Run("press Continue"));
			Assert.Equal("Untitled", host.DbScalar<string>("select Title from Location"));
			Assert.StartsWith("# " + Strings.HomePageTitle, host.Run("back"));
		}

		[Fact]
		public void ExpiredRateShowsRefreshWhichBringsTheCurrentRateBack()
		{
			using var host = new AppHost().Start();
			host.OlympiaLookup();
			host.Run("type txtItemTitle Office", "tap btnSave");
			// Moving the saved row's TimeStamp (passed as ticks) three months back makes the entry
			// expired, and the changed .09 rate shows whether Refresh really replaces it.
			host.DbScalar<int>("update Location set TimeStamp = ?, SalesTaxRate = 0.09", DateTime.Now.AddMonths(-3).Ticks);
			string s = host.Run("back", "tap pnlList", "tap foldersView 0", "tap foldersView 1");
			foreach (string line in new[] { "lblSalesTaxRateLabel: \"Expired Tax Rate\"", "lblSalesTaxRateValue: \".090\"", "txtItemTitle = \"Office\" (disabled)", "[tap] pnlRefresh" })
				Assert.Contains(line, s);
			// An expired entry offers no calculator and no current-quarter dates.
			Assert.DoesNotContain("pnlCalculate", s);
			Assert.DoesNotContain(AppSteps.CurrentQuarter(), s);
			// Refresh brings back the current .098 rate and quarter and keeps the title, after
			// which the Refresh panel is gone.
			s = host.Run("tap pnlRefresh");
			foreach (string line in new[] { "lblSalesTaxRateLabel: \"Sales Tax Rate\"", "lblSalesTaxRateValue: \".098\"", AppSteps.CurrentQuarter(), "txtItemTitle = \"Office\"" })
				Assert.Contains(line, s);
			Assert.DoesNotContain("pnlRefresh", s);
		}
	}
}
