/*
 * Checks how each dashboard job fails when handed a shared common object whose Oracle connection
 * was built but never opened. One helper builds that object. A second runs one job inside a
 * dashboard that is then disposed, and asserts three things: the null result, the job's own error
 * text, and that the connection and data adapter fields end up null. Each fact supplies only the
 * job call with its arguments and the message that job is expected to set.
 */
using System;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;
using Xunit;

namespace clientdashboard.Tests
{
	// Each job called as a dashboard page calls it, on a connection that is never opened and with no
	// adapter, as an earlier job leaves it: the job returns null with its own message and disposes and
	// clears the connection and adapter.
	public class jobtests
	{
		/// <summary>
		/// Shared period handed to the jobs that take a from and to date, so their calls differ
		/// only in their other arguments.
		/// </summary>
		private static readonly DateTime ldStart = new DateTime(2026, 4, 1);
		private static readonly DateTime ldEnd = new DateTime(2026, 6, 30);

		private static ldclasslibrary Newldcommon()
		{
			ldclasslibrary loLdcommon = new ldclasslibrary();
			// Constructing an OracleConnection does not open it, so its state stays Closed and the
			// job meets an unopened connection.
			loLdcommon.gcConn = new OracleConnection("User Id=dashboard;Password=dashboard;Data Source=localhost:1521/FREEPDB1");
			loLdcommon.gcFirmnumber = "F01";
			loLdcommon.gcBranchid = "HB01";
			loLdcommon.gcBranchcode = "B01";
			loLdcommon.gcUserid = "U01";
			loLdcommon.gcLoginipaddress = "127.0.0.1";
			loLdcommon.gaSubbranchho = new[] { "B01", "B02", "" };
			loLdcommon.gaSubbranchcode = new[] { "S01", "" };
			return loLdcommon;
		}

		/// <summary>
		/// The job is passed as a function returning object, so jobs with different result types
		/// share one check.
		/// </summary>
		private static void Assertclosedconnection(Func<clientdashboard, ldclasslibrary, object> toJob, string tcMessage)
		{
			ldclasslibrary loLdcommon = Newldcommon();
			using (clientdashboard loDashboard = new clientdashboard())
			{
				Assert.Null(toJob(loDashboard, loLdcommon));
			}
			// These asserts run after the using block, so they see the common object as it stands
			// once the dashboard has also been disposed.
			Assert.Equal(tcMessage, loLdcommon.gcErrormessage);
			Assert.Null(loLdcommon.gcConn);
			Assert.Null(loLdcommon.moDataadapter);
		}

		[Fact]
		public void getTurnplusbrok_closed_connection() =>
			Assertclosedconnection((loDashboard, loLdcommon) => loDashboard.getTurnplusbrok(0, "NSE", 0, "N", 0, 0, ldStart, ldEnd, 0, 1, 1, "", "", "", 0, 0, 0, loLdcommon, "", 1, "", 1, "", 1, "", 1, "", 1, 10, 1, "A001,A002"),
				"Database connection not open");

		/// <summary>
		/// This job's message is a code and a bar joined to a message constant, so the expected
		/// text is built the same way.
		/// </summary>
		[Fact]
		public void ccmClientmaster_closed_connection() =>
			Assertclosedconnection((loDashboard, loLdcommon) => loDashboard.ccmClientmaster(1, loLdcommon, "CL001"),
				"301|" + ldmessages.exdatabaseconnectionmissing);

		[Fact]
		public void Ledgerbreakup_closed_connection() =>
			Assertclosedconnection((loDashboard, loLdcommon) => loDashboard.Ledgerbreakup("", "CL001", ldStart, ldEnd, loLdcommon, "F01"),
				"Connection opening failed ! Please try again ! If it persists contact Administrator.");

		[Fact]
		public void getClientlisttable_closed_connection() =>
			Assertclosedconnection((loDashboard, loLdcommon) => loDashboard.getClientlisttable(1, 1, "", "1", "", "", "", loLdcommon),
				"E6003 - Unable to open the connection to database ... please try again");

		[Fact]
		public void Qtrlysettle_closed_connection() =>
			Assertclosedconnection((loDashboard, loLdcommon) => loDashboard.Qtrlysettle("", "'CLIENT ONE'", loLdcommon),
				"CONNECTION CLOSED.");

		[Fact]
		public void getSmsregister_closed_connection() =>
			Assertclosedconnection((loDashboard, loLdcommon) => loDashboard.getSmsregister(ldStart, ldEnd, loLdcommon, "xsmsregister.clientcode = 'CL001'"),
				"CONNECTION NOT OPEN");

		[Fact]
		public void Miscincome_closed_connection() =>
			Assertclosedconnection((loDashboard, loLdcommon) => loDashboard.Miscincome("", "CL001", ldStart, ldEnd, loLdcommon, "F01"),
				"Invalid Connection!");

		/// <summary>
		/// The expected text is read from the message resource rather than written as a literal.
		/// </summary>
		[Fact]
		public void getInternetTradingvolume_closed_connection() =>
			Assertclosedconnection((loDashboard, loLdcommon) => loDashboard.getInternetTradingvolume(0, ldStart, ldEnd, "NSE", loLdcommon, 0, "CL001"),
				ResourcesMsg.MessageResource.NO_SERVER_CONNECTION);

		[Fact]
		public void Nbfcctrl_closed_connection() =>
			Assertclosedconnection((loDashboard, loLdcommon) => loDashboard.Nbfcctrl(0, 0, "", ldStart, 1, ldStart, ldEnd, loLdcommon, 0, "CL001"),
				"No Valid Oracle Connection Provided");

		[Fact]
		public void getEmailregister_closed_connection() =>
			Assertclosedconnection((loDashboard, loLdcommon) => loDashboard.getEmailregister(1, ldStart, ldEnd, loLdcommon, "CLIENT ONE", "F01"),
				"1 - Error! Unable to connect Database!");
	}
}
