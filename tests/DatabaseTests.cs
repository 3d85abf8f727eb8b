/*
 * Runs SAPManager against a live PostgreSQL database and checks the tables directly. Manager opens
 * a manager as user "tester", Read wraps a body in a type 1 submission, and Count queries through
 * its own connection. Rows are created and never removed, so checks use counts taken before and
 * after, or the SubID of the submission just read.
 */
using System;
using GALRENO.CentralServices.SC;
using GALRENO.CentralServices.SC.Authentication;
using GALRENO.Modules.SAP;
using Npgsql;
using Xunit;

// Runs against the database "uniform" on the server that db/start starts.
public class DatabaseTests
{
	private static SAPManager Manager()
	{
		AuthenticationCredentials credentials = new AuthenticationCredentials();
		credentials.DatabaseID = "uniform";
		credentials.CurrentUniformUser = new UniformUser();
		credentials.CurrentUniformUser.Name = "tester";
		return new SAPManager(credentials);
	}

	private static SAPApplication Read(string body)
	{
		// Every body gets EST_COST "£1,000", which the first test expects back as "1000", with the
		// pound sign and comma stripped.
		return SAPApplication.CreateFromXML("<DGSAPApplication1_0>" + body + "<EST_COST>£1,000</EST_COST></DGSAPApplication1_0>", 1);
	}

	/// <summary>
	/// The count uses a separate connection, outside the manager's session, so it sees only
	/// committed rows. PostgreSQL's count(*) is a bigint, which is why the result is cast to long.
	/// </summary>
	private static long Count(string sql, string value = null)
	{
		using (NpgsqlConnection connection = new NpgsqlConnection("Host=" + Environment.GetEnvironmentVariable("PGHOST") + ";Port=" + Environment.GetEnvironmentVariable("PGPORT") + ";Username=" + Environment.GetEnvironmentVariable("PGUSER") + ";Database=uniform"))
		{
			connection.Open();
			NpgsqlCommand command = new NpgsqlCommand(sql, connection);
			if (value != null) command.Parameters.AddWithValue("value", value);
			return (long) command.ExecuteScalar();
		}
	}

	[Fact]
	public void CreatesAndFindsASubmission()
	{
		using (SAPManager manager = Manager())
		{
			SAPApplication app = Read("<APP_TITLE>Ms</APP_TITLE><APP_SURNAME>Jones</APP_SURNAME><LOC_ADD1>2 Mill Lane</LOC_ADD1><LANTAC>T</LANTAC><NUMBER_STOREYS>2</NUMBER_STOREYS>");
			string appNo = manager.CreateSAPApplication(app);
			// Generated application numbers carry the "BC/SAP/" prefix.
			Assert.StartsWith("BC/SAP/", appNo);
			// Both lookups must give the same stored row.
			foreach (SAPApplication found in new SAPApplication[] { manager.GetSAPApplicationByAppNo(appNo), manager.GetSAPApplicationBySubID(app.SubID) })
			{
				Assert.Equal(app.SubID, found.SubID);
				Assert.Equal(appNo, found.APPNO);
				Assert.Equal("NEW", found.BCSPSTAT);
				// The received time is compared within one second rather than exactly, so a
				// database round trip that drops sub-second precision still passes.
				Assert.True(Math.Abs((found.DATETIMERECEIVED - app.DATETIMERECEIVED).TotalSeconds) < 1);
				Assert.Equal("Ms  Jones", found.APP_NAME);
				Assert.Equal("2 Mill Lane", found.LOC_ADDRESS);
				Assert.Equal("T", found.LANTAC.ToString());
				Assert.Equal("1000", found.EST_COST.ToString());
				Assert.Equal("2", found.NUMBER_STOREYS.ToString());
			}
			// Creating writes exactly one log item and one audit record keyed by the SubID, and
			// the audit user is the name set in Manager.
			Assert.Equal(1, Count("SELECT count(*) FROM ApplicationLogItem WHERE KeyVal = @value AND Status = 'NEW' AND Description = 'BCSBPLAN'", app.SubID));
			Assert.Equal(1, Count("SELECT count(*) FROM AuditRecord WHERE UniqueIdentifier = @value AND ScreenName = 'UNISAP' AND UserName = 'tester' AND Action = 'Create'", app.SubID));
		}
	}

	[Fact]
	public void WritesNothingWhenAFieldIsTooLong()
	{
		using (SAPManager manager = Manager())
		{
			long rows = Count("SELECT count(*) FROM SAPApplication");
			// A nine-character postcode is refused with an empty string, and no
			// SubmissionApplication row is written.
			Assert.Equal(string.Empty, manager.CreateSAPApplication(Read("<APP_POSTCODE>AB12 3CDEF</APP_POSTCODE>")));
			Assert.Equal(rows, Count("SELECT count(*) FROM SAPApplication"));
			// The eight-character postcode is accepted, so it fits the limit. This call does
			// create a row.
			Assert.NotEqual(string.Empty, manager.CreateSAPApplication(Read("<APP_POSTCODE>AB12 3CD</APP_POSTCODE>")));

			SAPApplication overLongName = Read("<APP_TITLE>Mr</APP_TITLE><APP_SURNAME>" + new string('x', 60) + "</APP_SURNAME>");
			// The over-long surname gets past the length check and throws a plain Exception during
			// creation.
			Assert.Throws<Exception>(() => manager.CreateSAPApplication(overLongName));
			// The SubID must already be non-empty here, since an empty one throws
			// ArgumentException instead of giving null. With no row, log or audit record
			// afterwards, the whole creation must be undone.
			Assert.Null(manager.GetSAPApplicationBySubID(overLongName.SubID));
			Assert.Equal(0, Count("SELECT count(*) FROM ApplicationLogItem WHERE KeyVal = @value", overLongName.SubID));
			Assert.Equal(0, Count("SELECT count(*) FROM AuditRecord WHERE UniqueIdentifier = @value", overLongName.SubID));
		}
	}

	[Fact]
	public void LooksUpOnlyValidValues()
	{
		using (SAPManager manager = Manager())
		{
			Assert.Throws<ArgumentException>(() => manager.GetSAPApplicationBySubID(""));
			// Both an empty SubID and a 21-character application number must be refused before any
			// query runs.
			Assert.Throws<ArgumentException>(() => manager.GetSAPApplicationByAppNo(new string('x', 21)));
			Assert.Null(manager.GetSAPApplicationBySubID("NO-SUCH-ID"));
			// The statement builder puts values into the SQL as given, so the apostrophe must be
			// escaped on the way in. That lets the lookup give null instead of failing.
			Assert.Null(manager.GetSAPApplicationByAppNo("O'Brien"));
		}
	}
}
