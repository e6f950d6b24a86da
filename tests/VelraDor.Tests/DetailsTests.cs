using System;
using System.Globalization;
using SQLite;
using Xunit;

namespace VelraDor.Tests
{
	static class DetailsSteps
	{
		public static string AddressLookup(this AppHost host, string street, string city, string zip) =>
			host.Run("tap lblAddressTab", "type txtStreet " + street, "type txtCity " + city, "type txtZip " + zip, "done txtZip");

		public static string OlympiaLookup(this AppHost host) => host.AddressLookup("1000 Capitol Way S", "Olympia", "98501");

		public static T DbScalar<T>(this AppHost host, string sql, params object[] args)
		{
			using var db = new SQLiteConnection(host.Data("databases/Locations.db3"));
			return db.ExecuteScalar<T>(sql, args);
		}
	}

	// Details after a lookup: the found place, its title and saving, the expired rate and Refresh.
	public class DetailsTests
	{
		static string Quarter()
		{
			var first = new DateTime(DateTime.Now.Year, (DateTime.Now.Month - 1) / 3 * 3 + 1, 1);
			return first.ToString("MM/dd/yy", CultureInfo.InvariantCulture) + " - " + first.AddMonths(3).AddDays(-1).ToString("MM/dd/yy", CultureInfo.InvariantCulture);
		}

		[Fact]
		public void DetailsShowThePlaceSaveWithATitleAndEditIt()
		{
			using var host = new AppHost().Start();
			string s = host.AddressLookup("7000 Marine Dr NE", "Tulalip", "98271");
			foreach (string line in new[] { "# Tax Details", "lblSalesTaxRateLabel: \"Sales Tax Rate\"", "lblSalesTaxRateValue: \".0915\"", "lblLocationCodeValue: \"3109\"",
				"lblEffectiveDatesValue: \"" + Quarter() + "\"", "lblCityValue: \"Snohomish Unincorporated\"", "lblCountyValue: \"Snohomish\"", "lblTribeValue: \"Tulalip Tribes\"", "[toolbar] btnSave  \"Save\"" })
				Assert.Contains(line, s);
			Assert.DoesNotContain("lblTaxValue", s);
			s = host.Run("tap pnlShare");
			Assert.Contains("android.intent.action.SEND (text/plain)", s);
			Assert.Contains("Location Code: 3109", s);
			Assert.StartsWith("# Map", host.Run("back", "tap pnlMap"));
			Assert.StartsWith("# Calculate Tax", host.Run("back", "tap pnlCalculate"));
			Assert.StartsWith("# Tax Details", host.Run("back"));

			Assert.StartsWith("# Saved Locations", host.Run("type txtItemTitle Home", "tap btnSave"));
			Assert.Equal("Home", host.DbScalar<string>("select Title from Location"));
			s = host.Run("tap foldersView 0", "tap foldersView 1");
			Assert.Contains("[toolbar] btnSave  \"Edit\"", s);
			Assert.Contains("txtItemTitle = \"Home\" (disabled)", s);
			host.Run("tap btnSave", "type txtItemTitle Work", "tap btnSave");
			Assert.Equal(1, host.DbScalar<int>("select count(*) from Location"));
			Assert.Equal("Work", host.DbScalar<string>("select Title from Location"));
		}

		[Fact]
		public void SaveWithoutTitleRevisesOrContinuesAsUntitledThenBackGoesHome()
		{
			using var host = new AppHost().Start();
			host.OlympiaLookup();
			Assert.Contains("[dialog] No Title Entered", host.Run("tap btnSave"));
			Assert.StartsWith("# Tax Details", host.Run("press Revise"));
			Assert.Equal(0, host.DbScalar<int>("select count(*) from Location"));
			host.Run("tap btnSave");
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
			host.DbScalar<int>("update Location set TimeStamp = ?, SalesTaxRate = 0.09", DateTime.Now.AddMonths(-3).Ticks);
			string s = host.Run("back", "tap pnlList", "tap foldersView 0", "tap foldersView 1");
			foreach (string line in new[] { "lblSalesTaxRateLabel: \"Expired Tax Rate\"", "lblSalesTaxRateValue: \".090\"", "txtItemTitle = \"Office\" (disabled)", "[tap] pnlRefresh" })
				Assert.Contains(line, s);
			Assert.DoesNotContain("pnlCalculate", s);
			Assert.DoesNotContain(Quarter(), s);
			s = host.Run("tap pnlRefresh");
			foreach (string line in new[] { "lblSalesTaxRateLabel: \"Sales Tax Rate\"", "lblSalesTaxRateValue: \".098\"", Quarter(), "txtItemTitle = \"Office\"" })
				Assert.Contains(line, s);
			Assert.DoesNotContain("pnlRefresh", s);
		}
	}
}
