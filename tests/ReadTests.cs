/*
 * Checks how SAPApplication.CreateFromXML turns submission XML into fields, with no database
 * involved. Read adds an XML declaration and a root element, and each type number goes with its
 * own root, from 1 DGSAPApplication1_0 to 4 DGSAPReplacementDoorsAndWindows1_0. The tests cover
 * joined names and addresses, flags, cost, dates, defaults, the type-dependent USE, and input that
 * fails.
 */
using System;
using GALRENO.Modules.SAP;
using GALRENO.UniformAppServices;
using Xunit;

public class ReadTests
{
	private static SAPApplication Read(string body, int type = 1, string root = "DGSAPApplication1_0")
	{
		return SAPApplication.CreateFromXML("<?xml version=\"1.0\" encoding=\"utf-8\"?><" + root + ">" + body + "</" + root + ">", type);
	}

	[Fact]
	public void ReadsASubmission()
	{
		SAPApplication app = Read("<APP_SURNAME>Smith</APP_SURNAME><LOC_ADD1>1 High St</LOC_ADD1><USE>House</USE><WORK_DESC>Extension</WORK_DESC>", 2, "DGSAPBuildingNotice1_0");
		Assert.Equal("BN", app.APPLICATION_TYPE);
		// With no title, the joined name keeps two leading spaces before the surname.
		Assert.Equal("  Smith", app.APP_NAME);
		Assert.Equal("1 High St", app.LOC_ADDRESS);
		Assert.Equal("House", app.USE);
		Assert.Equal("Extension", app.WORK_DESC);
	}

	[Fact]
	public void JoinsNamesAndAddresses()
	{
		SAPApplication app = Read("<APP_TITLE>Mr</APP_TITLE><APP_SURNAME>Smith</APP_SURNAME><APP_ADD1> 1 High St </APP_ADD1><APP_ADD3>Town</APP_ADD3><APP_ADD4></APP_ADD4><APP_POSTCODE>AB1 2CD</APP_POSTCODE>");
		Assert.Equal("Mr  Smith", app.APP_NAME);
		// Address parts are trimmed, the missing APP_ADD2 and the empty APP_ADD4 are skipped, and
		// the rest are joined with CRLF.
		Assert.Equal("1 High St\r\nTown\r\nAB1 2CD", app.APP_ADDRESS);
		Assert.Equal(string.Empty, app.AGE_ADDRESS);
	}

	[Fact]
	public void ConvertsFlagsCostStoreysAndDates()
	{
		SAPApplication app = Read("<LANTAC>T</LANTAC><CONSENT>N</CONSENT><EST_COST>£12,500.50</EST_COST><NUMBER_STOREYS>2</NUMBER_STOREYS><WORK_DATE>2026-03-01</WORK_DATE><COMMENCEMENT_DATE/>");
		Assert.Equal("T", app.LANTAC.ToString());
		// "N" and the absent FIREACT both give "F".
		Assert.Equal("F", app.CONSENT.ToString());
		Assert.Equal("F", app.FIREACT.ToString());
		// The expected cost is formatted with the current culture, as ToString formats it.
		Assert.Equal(12500.50m.ToString(), app.EST_COST.ToString());
		Assert.Equal("2", app.NUMBER_STOREYS.ToString());
		Assert.Equal(new DateTime(2026, 3, 1).ToString(), app.WORK_DATE.ToString());
		// A self-closing element reads as no date, which prints as an empty string.
		Assert.Equal(string.Empty, app.COMMENCEMENT_DATE.ToString());
	}

	[Fact]
	public void DefaultsMissingTextFields()
	{
		SAPApplication app = Read("<GLAZING_TYPE> Double </GLAZING_TYPE>");
		Assert.Equal("Double", app.GLAZING_TYPE);
		// Absent text fields take defaults: "None", "Air", and a single space for ADD_INFO.
		Assert.Equal("None", app.GLAZING_GAP);
		Assert.Equal("Air", app.GLAZING_GAP_GAS);
		Assert.Equal(" ", app.ADD_INFO);
		Assert.Equal(string.Empty, app.EST_COST.ToString());
		Assert.Equal(string.Empty, Read("<EST_COST></EST_COST>").EST_COST.ToString());
	}

	[Fact]
	public void TakesUseFromPresentUseForRegularisationOnly()
	{
		string body = "<USE>Shop</USE><PRESENT_USE>Office</PRESENT_USE>";
		// Only type 3 takes USE from PRESENT_USE; type 4 keeps USE.
		Assert.Equal("Office", Read(body, 3, "DGSAPRegularisationCertificate1_0").USE);
		Assert.Equal("Shop", Read(body, 4, "DGSAPReplacementDoorsAndWindows1_0").USE);
	}

	[Fact]
	public void RefusesWhatCannotBeRead()
	{
		SAPApplication app = Read("<APP_TITLE>Mr</APP_TITLE><APP_SURNAME>" + new string('x', 60) + "</APP_SURNAME>");
		// The over-long surname is accepted on reading, and the error comes only when APP_NAME is
		// read, as a plain Exception.
		Assert.Throws<Exception>(() => app.APP_NAME);
		// Both a number that cannot be parsed and XML that is not well formed surface as
		// UniformException, the first with its cause as the inner exception.
		Assert.NotNull(Assert.Throws<UniformException>(() => Read("<NUMBER_STOREYS>two</NUMBER_STOREYS>")).InnerException);
		Assert.Throws<UniformException>(() => SAPApplication.CreateFromXML("<DGSAPApplication1_0>", 1));
	}
}
