/*
 * Each calculator test scripts the app through a fresh AppHost, usually after OlympiaLookup, whose
 * .098 rate produces every expected figure. Run returns the text of the screen shown after its
 * steps, and the asserts search that text for labels, field values with their state, and toolbar
 * buttons.
 */
using Xunit;

namespace VelraDor.Tests
{
	// The calculator: tax and total rounded half away from zero, Done / Save keep the amount, back restores it.
	public class CalculatorTests
	{
		/// <summary>
		/// This checks that the screen is Tax Details and that the amount, tax and total labels
		/// show exactly the given text, including the dollar sign.
		/// </summary>
		static void Totals(string screen, string amount, string tax, string total)
		{
			Assert.StartsWith("# Tax Details", screen);
			foreach (string line in new[] { $"lblTaxedAmountValue: \"{amount}\"", $"lblTaxValue: \"{tax}\"", $"lblTotalValue: \"{total}\"" })
				Assert.Contains(line, screen);
		}

		[Fact]
		public void AmountGivesTaxAndTotalAndDoneOrSaveKeepsIt()
		{
			using var host = new AppHost().Start();
			host.OlympiaLookup();
			string s = host.Run("tap pnlCalculate", "type txtTaxedAmount 12.50");
			// 12.50 x .098 = 1.225: half away from zero gives 1.23, not 1.22.
			Assert.Contains("lblSalesTaxRateValue: \"$1.23\"", s);
			Assert.Contains("lblTotalAmountValue: \"$13.73\"", s);
			Totals(host.Run("tap pnlDone"), "$12.50", "$1.23", "$13.73");

			s = host.Run("tap pnlCalculate");
			Assert.Contains("txtTaxedAmount = \"$12.50\" (disabled)", s);
			Assert.Contains("[toolbar] btnSave  \"Edit\"", s);
			// The first tap on btnSave switches the Edit button into editing and the second keeps
			// 30, giving 30 x .098 = 2.94 tax and 30 + 2.94 = 32.94 total.
			Totals(host.Run("tap btnSave", "type txtTaxedAmount 30", "tap btnSave"), "$30.00", "$2.94", "$32.94");
		}

		[Fact]
		public void BackRestoresTheEarlierAmount()
		{
			using var host = new AppHost().Start();
			host.OlympiaLookup();
			// Back from the calculator drops the typed 5, so Tax Details shows no tax lines at
			// all.
			Assert.DoesNotContain("lblTaxValue", host.Run("tap pnlCalculate", "type txtTaxedAmount 5", "back"));
			Totals(host.Run("tap pnlCalculate", "type txtTaxedAmount 100", "done txtTaxedAmount"), "$100.00", "$9.80", "$109.80");
			// Editing to 200 shows 200 x .098 = 19.60 tax, but back discards it and keeps the 100
			// saved earlier, still read-only.
			Assert.Contains("$19.60", host.Run("tap pnlCalculate", "tap btnSave", "type txtTaxedAmount 200"));
			Totals(host.Run("back"), "$100.00", "$9.80", "$109.80");
			Assert.Contains("txtTaxedAmount = \"$100.00\" (disabled)", host.Run("tap pnlCalculate"));
		}

		[Fact]
		public void AlwaysOpenCalculatorOpensItAfterALookup()
		{
			using var host = new AppHost().Start();
			Assert.Contains("chkAlwaysCalculate: on", host.Run("tap pnlSettings", "tap chkAlwaysCalculate"));
			Assert.StartsWith("# Calculate Tax", host.Run("back", "tap lblAddressTab", "type txtStreet 500 Pike St", "type txtCity Seattle", "type txtZip 98101", "done txtZip"));
			// At Seattle's rate, 10 gives 1.04 tax, so this lookup is not using Olympia's .098.
			Totals(host.Run("type txtTaxedAmount 10", "tap pnlDone"), "$10.00", "$1.04", "$11.04");
			Assert.Contains("chkAlwaysCalculate: off", host.Run("back", "tap pnlSettings", "tap chkAlwaysCalculate"));
			// With the setting turned off again, the same lookup lands on Tax Details instead of
			// the calculator.
			Assert.StartsWith("# Tax Details", host.Run("back", "done txtZip"));
		}
	}
}
