/*
 * Calls the parsing and formatting members of GISData and Location directly, with no host. The
 * static constructor fixes en-US as the culture so decimals and currency format the same way on
 * every machine.
 */
using System;
using System.Globalization;
using VelraDor.Data;
using Xunit;

namespace VelraDor.Tests
{
	// The rules the lookups rest on: the service answer's parse, the address formats, and a record's
	// rate, amounts, quarter, CSV line and text.
	public class RulesTests
	{
		static RulesTests() { CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("en-US"); }

		/// <summary>
		/// The placeholders are, in order: result, extra response attributes, location, city, zip
		/// and plus-4.
		/// </summary>
		const string Found = "<response result='{0}' loccode='3406' conf='AB12' rate='0.098'{1}><results location='{2}' city='{3}' zip='{4}' plus4='{5}' latitude='47.04' longitude='-122.9'/><rate jurisdiction='Olympia' county='Thurston' tribe=''/></response>";

		[Fact]
		public void ParseFillsFoundFieldsBelowSixOnly()
		{
			var location = new Location();
			Assert.Equal(0, GISData.ParseResponseXML(string.Format(Found, "0", "", "1000 Capitol Way S", "Olympia", "98501", "12"), location));
			// FoundLocation pads plus-4 "12" to "0012", while FoundZip keeps it as it was
			// received.
			Assert.Equal("1000 Capitol Way S, Olympia, WA 98501-0012", location.FoundLocation);
			Assert.Equal("98501-12", location.FoundZip);
			Assert.Equal(("3406", "AB12", 0.098f, "Olympia", "Thurston", 47.04), (location.LocationCode, location.ConfirmationCode, location.SalesTaxRate, location.FoundJurisdiction, location.FoundCounty, location.FoundLatitude));

			var notFound = new Location();
			Assert.Equal(6, GISData.ParseResponseXML("<response result='6' loccode='0' conf='' rate='0' debughint='outside state'/>", notFound));
			// Result 6 leaves FoundLocation empty and keeps the debug hint.
			Assert.Equal(("", "outside state", 0f), (notFound.FoundLocation, notFound.DebugHint, notFound.SalesTaxRate));

			// The test fixes -1 for a root element that is not response, and -2 for result 5.
			Assert.Equal(-1, GISData.ParseResponseXML("<answer result='0'/>", new Location()));
			Assert.Equal(-2, GISData.ParseResponseXML("<response result='5' loccode='1' conf='' rate='0.1'/>", new Location()));
		}

		[Fact]
		public void ParseGivesCoordinatesWhenOnlyTheStateIsFound()
		{
			var location = new Location();
			Assert.Equal(0, GISData.ParseResponseXML(string.Format(Found, "0", "", "", "", "", ""), location));
			// With no address parts, the location falls back to the coordinates with six decimals.
			Assert.Equal("(47.040000,-122.900000)", location.FoundLocation);
		}

		[Fact]
		public void AddressZipAndPlusFourFormats()
		{
			// An empty address still gives the state.
			Assert.Equal("WA", GISData.FormatAddress("", "", "", ""));
			// A plus-4 of "0000" is dropped.
			Assert.Equal("Olympia, WA 98501", GISData.FormatAddress("", "Olympia", "98501", "0000"));
			Assert.Equal("1 Main, Olympia, WA 98501", GISData.FormatAddress("1 Main", "Olympia", "98501", ""));
			// "7" is padded to "0007", while a value that is too long and a zero value both give
			// an empty string.
			Assert.Equal(("0007", "", ""), (GISData.FormatPlus4("7"), GISData.FormatPlus4("12345"), GISData.FormatPlus4("0")));
			// A null zip gives empty, the spaces around a zip are trimmed, and a plus-4 is
			// appended after a hyphen.
			Assert.Equal(("", "98501", "98501-0001"), (GISData.FormatZip(null, "1"), GISData.FormatZip(" 98501 ", ""), GISData.FormatZip("98501", "0001")));
		}

		[Fact]
		public void RateTaxAndTotalRoundEachFromTheProduct()
		{
			var location = new Location { SalesTaxRate = 0.1025f, TaxedAmount = 100.05 };
			// Tax is 100.05 × .1025 = 10.255… → $10.26, and the total is 100.05 × 1.1025 =
			// 110.305… → $110.31.
			Assert.Equal((".1025", "$100.05", "$10.26", "$110.31"), (location.SalesTaxRateFormatted, location.TaxedAmountFormatted, location.TaxAmountFormatted, location.TotalAmountFormatted));
			// The rate is shown without its leading zero and without padding zeros.
			Assert.Equal(".103", new Location { SalesTaxRate = 0.103f }.SalesTaxRateFormatted);
			Assert.True(Location.ParseCurrencyAsDouble("$1,234.50", out double amount) && amount == 1234.5);
			Assert.False(Location.ParseCurrencyAsDouble("", out _));
		}

		[Fact]
		public void QuarterDatesAndCurrentRate()
		{
			// A May timestamp gives the April-to-June quarter.
			Assert.Equal("04/01/24 - 06/30/24", new Location { TimeStamp = new DateTime(2024, 5, 9) }.EffectiveDates);
			// The last day of a quarter still belongs to that quarter.
			Assert.Equal("10/01/23 - 12/31/23", new Location { TimeStamp = new DateTime(2023, 12, 31) }.EffectiveDates);
			// A new Location counts as the current rate, while one from three months back does
			// not.
			Assert.True(new Location().IsCurrentRate());
			Assert.False(new Location { TimeStamp = DateTime.Now.AddMonths(-3) }.IsCurrentRate());
		}

		[Fact]
		public void CsvLineAndTextBody()
		{
			var location = new Location { TimeStamp = new DateTime(2024, 5, 9, 14, 3, 4), Title = "Sho\"p\n", FoundLocation = "1 Main, Olympia, WA 98501", SearchLocation = "1 Main, Olympia, WA 98501", SalesTaxRate = 0.098f, LocationCode = "3406", ConfirmationCode = "AB12", FoundLatitude = 47.5, FoundLongitude = -122 };
			// The CSV line removes the title's quote and newline, and unset amounts are written as
			// 0.00.
			Assert.Equal("\"05/09/2024 02:03:04 PM\",\"Shop\",\"1 Main, Olympia, WA 98501\",\"(47.500000,-122.000000)\",\".098\",\"3406\",\"AB12\",\"0.00\",\"0.00\",\"0.00\"", location.CSVValues);
			Assert.Equal(10, Location.CSVHeader.Split(',').Length);
			string nl = Environment.NewLine;
			// The text body keeps the raw title.
			Assert.Equal("Sho\"p\n" + nl + "Matched Location: 1 Main, Olympia, WA 98501" + nl + "Date: 05/09/2024 02:03:04 PM" + nl + "Sales Tax Rate: .098" + nl + "Location Code: 3406" + nl + "Confirmation Code: AB12" + nl, location.TextBody);

			location.SearchLocation = "(47.500000,-122.000000)";
			location.SearchLatitude = 47.5;
			location.SearchLongitude = -122;
			location.TaxedAmount = 10;
			// When the search was a position, the body labels it as a GPS position and lists the
			// found location separately.
			Assert.Contains("Searched GPS Position (47.500000,-122.000000)" + nl + "Found Location: 1 Main", location.TextBody);
			// At .098, a $10 amount gives $0.98 tax and a $10.98 total.
			Assert.EndsWith("Taxable Amount: $10.00" + nl + "Tax Due: $0.98" + nl + "Total: $10.98" + nl, location.TextBody);
		}
	}
}
