/*
 * Runs one dashboard load from the command line: it fills the shared ldclasslibrary with an Oracle
 * connection, firm, user and address, opens the connection, calls ccmClientmaster for one client
 * code, then prints the returned message and the row count of each table it gets back.
 */
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;

// Calls the library as a dashboard page would: loads one client's master tables.
// Usage: dotnet run --project example -- [clientcode] [firmnumber]
class Program
{
	static void Main(string[] taArgs)
	{
		// The environment variable, when set and not empty, takes the place of the built-in
		// fallback connection string.
		string lcConnectionstring = Environment.GetEnvironmentVariable("CLIENTDASHBOARD_ORACLE");
		if (string.IsNullOrEmpty(lcConnectionstring))
		{
			lcConnectionstring = "User Id=dashboard;Password=dashboard;Data Source=localhost:1521/FREEPDB1";
		}
		string lcClientcode = taArgs.Length > 0 ? taArgs[0] : "CL001";

		Ldcommon.ldclasslibrary loLdcommon = new Ldcommon.ldclasslibrary();
		loLdcommon.gcConn = new OracleConnection(lcConnectionstring);
		loLdcommon.gcFirmnumber = taArgs.Length > 1 ? taArgs[1] : "F01";
		loLdcommon.gcUserid = Environment.UserName;
		loLdcommon.gcLoginipaddress = "127.0.0.1";

		// A failure to open is only printed, so the dashboard call below still runs with the
		// unopened connection.
		try
		{
			loLdcommon.gcConn.Open();
		}
		catch (Exception loEx)
		{
			Console.WriteLine(loEx.Message);
		}

		using (clientdashboard.clientdashboard loDashboard = new clientdashboard.clientdashboard())
		{
			DataSet ldsClient = loDashboard.ccmClientmaster(1, loLdcommon, lcClientcode);
			Console.WriteLine(loLdcommon.gcErrormessage);
			if (ldsClient != null)
			{
				foreach (DataTable ldtTable in ldsClient.Tables)
				{
					Console.WriteLine(ldtTable.TableName + ": " + ldtTable.Rows.Count + " rows");
				}
			}
		}
	}
}
