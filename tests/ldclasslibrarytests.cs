/*
 * Checks two helpers of the common class: the splitter that turns a comma-separated client list
 * into an SQL condition, and the writer that appends entries to an error log beside the test
 * binaries.
 */
using System;
using System.IO;
using Ldcommon;
using Xunit;

namespace clientdashboard.Tests
{
	public class ldclasslibrarytests
	{
		// The client condition that getTurnplusbrok and getInternetTradingvolume splice into their SQL.
		[Theory]
		[InlineData(1, "clicode IN ('A001','O''Neil')")]
		[InlineData(2, "TRIM(clicode) IN ('A001','O''Neil')")]
		[InlineData(22, "client1.clicode IN ('A001','O''Neil')")]
		[InlineData(29, "sett_mst.dr_cr = client1.clicode AND client1.clicode IN ('A001','O''Neil') AND ")]
		public void Inputstringsplitter_modes(int tnMode, string tcExpected)
		{
			// The input splits on commas into "A001", " " and "O'Neil". The blank item is dropped,
			// spaces are trimmed and the quote is doubled, giving 'A001','O''Neil', which each
			// mode then wraps; mode 2, for example, puts TRIM around the column.
			Assert.Equal(tcExpected, new ldclasslibrary().Inputstringsplitter("A001, ,O'Neil", tnMode));
		}

		[Fact]
		public void WriteToErrorLog_appends_entry()
		{
			// New module names make each run's entries unique, since the log is appended to and
			// may hold earlier runs.
			string lcFirst = "Module" + Guid.NewGuid().ToString("N");
			string lcSecond = "Module" + Guid.NewGuid().ToString("N");
			ldclasslibrary loLdcommon = new ldclasslibrary();
			loLdcommon.WriteToErrorLog(lcFirst, "at Ledgerbreakup", "ORA-00942: table or view does not exist", "F01", "U01127.0.0.1", "select 1 from apptran");
			loLdcommon.WriteToErrorLog(lcSecond, "at Qtrlysettle", "ORA-00904: invalid identifier", "F02", "U02", "select 2 from dual");

			string lcLog = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ErrorLog.txt"));
			foreach (string lcPart in new[] { lcFirst, "ORA-00942: table or view does not exist", "F01", "U01127.0.0.1", "select 1 from apptran", lcSecond, "select 2 from dual" })
			{
				Assert.Contains(lcPart, lcLog);
			}
		}
	}
}
