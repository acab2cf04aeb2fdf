using System;
using System.Collections.Generic;
using System.IO;
using Oracle.ManagedDataAccess.Client;

namespace Ldcommon
{
	/// <summary>
	/// Shared state of one dashboard call: the caller sets the connection and its login and
	/// filter fields, a job reads them, writes gcErrormessage, and disposes and clears
	/// gcConn and moDataadapter before it returns.
	/// </summary>
	public class ldclasslibrary
	{
		public OracleConnection gcConn;
		public OracleDataAdapter moDataadapter;

		public string gcErrormessage;
		public string gcFirmnumber;
		public string gcBranchid;
		public string gcBranchcode;
		public string gcUserid;
		public string gcLoginipaddress;

		public int gnSubho;
		public int gnIndividuallogin;
		public int gnFamilyfilter;
		public int gnSubFamilyfilter;
		public int gnDealerfilter;
		public int gnTeamleaderfilter;
		public int gnIntroducerfilter;
		public int gnRelationshipfilter;
		public int gnCurDealerfilter;
		public int gnCrossdealerfilter;
		public int gnAccessControl;
		public int gnFinancialyear;

		public string[] gaSubbranchho;
		public string[] gaSubbranchcode;

		/// <summary>
		/// Turns a comma-separated list of client codes into the SQL condition that the caller
		/// splices into its statement. Items are trimmed, blank items skipped, and each written
		/// as a quoted literal with its single quotes doubled.
		/// </summary>
		public string Inputstringsplitter(string tcInput, int tnMode)
		{
			List<string> laItems = new List<string>();
			foreach (string lcItem in tcInput.Split(','))
			{
				string lcValue = lcItem.Trim();
				if (lcValue.Length > 0)
				{
					laItems.Add("'" + lcValue.Replace("'", "''") + "'");
				}
			}
			string lcInlist = "IN (" + string.Join(",", laItems) + ")";

			switch (tnMode)
			{
				case 1:
					// turnover part: grouped by the bare client code
					return "clicode " + lcInlist;
				case 2:
					// dispatch part: matches trimmed client codes
					return "TRIM(clicode) " + lcInlist;
				case 22:
					// client part
					return "client1.clicode " + lcInlist;
				case 29:
					// other income part: joins CLIENT1 to BANK_VOUCHER sett_mst, the next condition follows
					return "sett_mst.dr_cr = client1.clicode AND client1.clicode " + lcInlist + " AND ";
				default:
					throw new ArgumentOutOfRangeException(nameof(tnMode));
			}
		}

		/// <summary>
		/// Appends one entry to ErrorLog.txt in the application's base directory.
		/// </summary>
		public void WriteToErrorLog(string tcModule, string tcStacktrace, string tcMessage, string tcFirmnumber, string tcUser, string tcSql)
		{
			string lcEntry = "Date : " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + Environment.NewLine
				+ "Module : " + tcModule + Environment.NewLine
				+ "Message : " + tcMessage + Environment.NewLine
				+ "Firm : " + tcFirmnumber + Environment.NewLine
				+ "User : " + tcUser + Environment.NewLine
				+ "Stack trace : " + tcStacktrace + Environment.NewLine
				+ "SQL : " + tcSql + Environment.NewLine
				+ new string('-', 60) + Environment.NewLine;
			File.AppendAllText(Path.Combine(AppContext.BaseDirectory, "ErrorLog.txt"), lcEntry);
		}
	}
}
