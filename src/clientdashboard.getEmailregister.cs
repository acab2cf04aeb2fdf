/*
 * Builds and runs an Oracle query that lists client registration records for a date range, with
 * firm, branch, family, dealer, user and mail-count details, and returns them as a DataTable.
 * getEmailregister checks the shared connection and process bitness on the common library object.
 * It then turns that object's session values into branch and link SQL fragments, and passes the
 * client and firm lists through BuildBoundInList so they become named bind parameters. Results and
 * errors are reported through gcErrormessage. On every exit the adapter and connection are
 * disposed and set to null, so each call needs a freshly opened connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Oracle.ManagedDataAccess.Client;

namespace clientdashboard
{
	public partial class clientdashboard
	{
		/// <summary>
		/// Returns null on any failure with a numbered message in gcErrormessage; on success the
		/// message is "Success! " followed by the row count.
		/// </summary>
		public System.Data.DataTable getEmailregister(int tnAngleselection, System.DateTime tdStartdate, System.DateTime tdEnddate, Ldcommon.ldclasslibrary loLdcommon, string tcClientfilter, string tcFirmfilter)
		{
			string lcSelectsql = string.Empty;
			try
			{
				// The connection must already be open, because this method never opens it. Even
				// this early return goes through finally, which disposes the connection.
				if (loLdcommon.gcConn.State != ConnectionState.Open)
				{
					loLdcommon.gcErrormessage = "1 - Error! Unable to connect Database!";
					return null;
				}
				else
				{
					// 32Bit Issue Fix
					if (Environment.Is64BitOperatingSystem)
					{
						// A 32-bit process on a 64-bit OS is rejected with code 205. On a 32-bit
						// OS this check is skipped.
						if (!Environment.Is64BitProcess)
						{
							loLdcommon.gcErrormessage = "205 - Error! Please check the bitness of the Server and IIS app pool." + " Please set enable 32 bit applications to false.";
							if (loLdcommon.gcConn.State == ConnectionState.Open)
								loLdcommon.gcConn.Close();
							return null;
						}
					}
					// A client list is required because the client IN clause is always appended to
					// the query.
					if (string.IsNullOrEmpty(tcClientfilter))
					{
						loLdcommon.gcErrormessage = "326 - Error! Client filter cannot be empty!";
						if (loLdcommon.gcConn.State == ConnectionState.Open)
							loLdcommon.gcConn.Close();
						return null;
					}

					string lcBranchfilter = "";
					string lcLinkfilter = "";
					// Only branch ids starting with "H", other than "HO" itself, get a branch
					// restriction. "HO" and all other ids query without one.
					if (loLdcommon.gcBranchid.Substring(0, 1) == "H")
					{
						if (loLdcommon.gcBranchid != "HO")
						{
							if (loLdcommon.gnSubho == 1)
							{
								int i;
								// With at most 75 sub-branches, or an individual login, the branch
								// codes are listed explicitly. Otherwise a subquery picks the
								// sub-firms created by this user under this firm.
								if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
								{
									lcBranchfilter = "AND a.BRANCHCODE IN(";
									i = 0;
									// Example: {"B1","B2",""} gives "AND a.BRANCHCODE
									// IN('B1','B2',null)", because the blank entry closes the list
									// early. {"B1","B2"} gives "IN('B1','B2')".
									for (; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
									{
										lcBranchfilter = lcBranchfilter + "'" + loLdcommon.gaSubbranchho[i] + "'";
										if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
										{
											if (loLdcommon.gaSubbranchho[i + 1].Trim() !="")
											{
												lcBranchfilter = lcBranchfilter + ",";
											}
											else
											{
												lcBranchfilter = lcBranchfilter + "null)";
												break;
											}
										}
										else
											lcBranchfilter = lcBranchfilter + ")";
									}

									// The link filter is built only in this explicit-list case.
									// When several flags are 1, the first matching branch of the
									// else-if chain below picks the column, so the family filter
									// wins over all the others.
									if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
									{
										i = 0;
										lcLinkfilter += "AND (";
										// This loop walks gaSubbranchcode, not gaSubbranchho, and
										// joins terms with " or ". It closes the parenthesis at
										// the first blank entry or at the end. Example: dealer
										// flag with {"D1","D2"} gives "AND (b.dealercode = 'D1' or
										// b.dealercode = 'D2')".
										for (; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
										{
											if (loLdcommon.gnFamilyfilter == 1)
											{
												lcLinkfilter = lcLinkfilter + "b.familycode = " + "'" + loLdcommon.gaSubbranchcode[i] + "'";
											}
											else if (loLdcommon.gnSubFamilyfilter == 1)
											{
												lcLinkfilter = lcLinkfilter + "b.Subfamilycode = " + "'" + loLdcommon.gaSubbranchcode[i] + "'";
											}
											else if (loLdcommon.gnDealerfilter == 1)
											{
												lcLinkfilter = lcLinkfilter + "b.dealercode = " + "'" + loLdcommon.gaSubbranchcode[i] + "'";
											}
											else if (loLdcommon.gnCurDealerfilter == 1)
											{
												lcLinkfilter = lcLinkfilter + "b.currentdealercode = " + "'" + loLdcommon.gaSubbranchcode[i] + "'";
											}
											else if (loLdcommon.gnCrossdealerfilter == 1)
											{
												// Cross-dealer matches a code against either
												// dealercode or wmsdealercode.
												lcLinkfilter = lcLinkfilter + "b.dealercode = " + "'" + loLdcommon.gaSubbranchcode[i] + "'" + " or b.wmsdealercode = " + "'" + loLdcommon.gaSubbranchcode[i] + "'";
											}
											else if (loLdcommon.gnTeamleaderfilter == 1)
											{
												lcLinkfilter = lcLinkfilter + "b.teamleader = " + "'" + loLdcommon.gaSubbranchcode[i] + "'";
											}
											else if (loLdcommon.gnIntroducerfilter == 1)
											{
												lcLinkfilter = lcLinkfilter + "b.introducer = " + "'" + loLdcommon.gaSubbranchcode[i] + "'";
											}
											else
											{
												lcLinkfilter = lcLinkfilter + "null" + loLdcommon.gaSubbranchcode[i] + "'";
											}

											if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
											{
												if (loLdcommon.gaSubbranchcode[i + 1].Trim() !="")
												{
													lcLinkfilter = lcLinkfilter + " or ";
												}
												else
												{
													lcLinkfilter = lcLinkfilter + ")";
													break;
												}
											}
											else
												lcLinkfilter = lcLinkfilter + ")";
										}
									}
								}
								else
								{
									lcBranchfilter = "And a.FIRM_NO in (";
									lcBranchfilter = lcBranchfilter + "Select subfirm_no from subcompany_detail where parent_firm_no = " + "'" + loLdcommon.gcFirmnumber + "'" + " and createdby = " + "'" + loLdcommon.gcUserid + "'";
									lcBranchfilter += ")";
								}
							}
							else
							{
								// When gnSubho is not 1, rows are limited to the single
								// gcBranchcode.
								lcBranchfilter = "AND a.BRANCHCODE = " + "'" + loLdcommon.gcBranchcode + "'";
							}
						}
					}

					// Client and firm parameters share this one list. The distinct clientval and
					// firmval prefixes keep their names from colliding.
					var loFilterparams = new List<OracleParameter>();
					string lcClientfilter = string.Empty;
					lcClientfilter = "  and c.client_name in (" + BuildBoundInList(tcClientfilter, "clientval", loFilterparams) + ")";

					string lcFirmfilter = string.Empty;
					if (!(string.IsNullOrEmpty(tcFirmfilter)))
					{
						lcFirmfilter = "  and d.firm_name in (" + BuildBoundInList(tcFirmfilter, "firmval", loFilterparams) + ")";
					}
					else
					{
						// With no firm filter, the session firm number is bound instead, and the
						// match moves from firm_name to firm_no.
						lcFirmfilter = "  and d.firm_no in (" + BuildBoundInList(loLdcommon.gcFirmnumber, "firmval", loFilterparams) + ")";
					}

					lcSelectsql = string.Empty;
					lcSelectsql = "SELECT a.autoid,"
					+ "to_char(a.created_date,'DD/MM/YYYY') as DATE_,"
					+ "c.firm_mailid as FIRM_EMAIL,"
					+ "d.firm_name as FIRM_NAME,"
					+ "c.client_code as Client_code,"
					+ "c.client_name as CLIENT_NAME,"
					+ "c.client_email as CLIENT_EMAIL,"
					+ "c.client_mobileno as CLIENT_MOBILENO,"
					+ "f.branchname as BRANCH,"
					+ "g.familyname as FAMILY,"
					+ "h.subfamilyname as SUBFAMILY,"
					+ "i.dealername as DEALER,"
					+ "j.username as USER_,"
					+ "e.total_value as MAIL_COUNT,"
					+ "a.status as STATUS";
					if (loLdcommon.gnAccessControl == 1)
					{
						// Adds a REGISTERED_BY column. It is 'Firm' when the subquery's minimum
						// sort_order exceeds sort_order. Otherwise it is FA, SA or DA found in
						// firm_no, checked in that order, with 'Firm' as the default.
						lcSelectsql = lcSelectsql + " ,(case when ( ( select min(sort_order) from user_master a inner join Usergroup_Mapping b on a.autoid=b.fk_user_id" + " inner join Usergroup c on  b.fk_ugid =c.Autoid  inner join UltraMenu_Permission ";
						lcSelectsql += "d on c.autoid  =d.fk_groupid inner join UltraMenuItem e on d.menucode =e.menucode and d.parentcode =e.parentcode  where";
						lcSelectsql = lcSelectsql + " a.created_by = " + "'" + loLdcommon.gcUserid + "'";

						lcSelectsql += "))";
						lcSelectsql += " > sort_order ";

						lcSelectsql += " THEN 'Firm' ELSE CASE WHEN a.firm_no like '%FA%' THEN 'Family' when a.firm_no like '%SA%' then 'SubFamily' when a.firm_no like '%DA%' then 'Dealer' else 'Firm' END END)  as REGISTERED_BY";
					}

					lcSelectsql += " from crmt_clients_reg a left join Ref_imports b  on a.client_import_id = b.autoid left join crmt_clients_master c on a.fk_client_code = c.client_code  left join firm_master d on c.firm_no=d.firm_no left join mailer_dynamic e on a.client_import_id=e.autoid ";
					lcSelectsql += "left join branchmaster f on a.firm_no=f.firm_no left join familymaster g on a.firm_no=g.firm_no left join subfamilymaster h on a.firm_no=h.firm_no left join dealermaster i on a.firm_no=i.firm_no left join user_master j on j.autoid=a.created_by";

					// trunc drops the time of day, so both dates are inclusive whole days. They
					// are formatted to match the DD/MM/YYYY mask.
					lcSelectsql += " where trunc(a.created_date) between to_date(" + "'" + tdStartdate.ToString("dd/MM/yyyy") + "','DD/MM/YYYY') " + "and to_date(" + "'" + tdEnddate.ToString("dd/MM/yyyy") + "','DD/MM/YYYY') ";
					// Each fragment starts with its own AND, so they concatenate directly, and
					// empty fragments add nothing.
					lcSelectsql = lcSelectsql + " " + lcFirmfilter + lcLinkfilter + lcBranchfilter;
					lcSelectsql = lcSelectsql + " " + lcClientfilter + " ";
					lcSelectsql += " and e.src_file_name in('Postcards.pdf','Quote.pdf','backgrounds.pdf') ";
					// These status tests sit in the WHERE clause, so rows whose left joins to f, i
					// or j found no match are dropped, since null fails <>. Newest records come
					// first.
					lcSelectsql += " and f.system_code = 'EMAILSTATUS' and f.status<>'CLOSE' and d.status<>'CLOSE' and i.system_code = 'EMAILSTATUS' and i.status<>'CLOSE' and j.status<>'CLOSE' GROUP BY c.firm_mailid,d.firm_name,a.created_date,c.client_code, c.client_name,c.client_email, c.client_mobileno,f.branchname,g.familyname,h.subfamilyname,i.dealername,j.username,a.status,e.total_value,c.record_created,a.autoid,a.firm_no order by c.record_created desc ";
					var loSelectcommand = new OracleCommand(lcSelectsql, loLdcommon.gcConn);
					// Placeholders like :clientval0 are matched by name. ODP.NET binds by position
					// unless BindByName is set.
					loSelectcommand.BindByName = true;
					loSelectcommand.Parameters.AddRange(loFilterparams.ToArray());
					loLdcommon.moDataadapter = new OracleDataAdapter(loSelectcommand);
					var ldtMyDatatable = new DataTable();
					loLdcommon.moDataadapter.Fill(ldtMyDatatable);
					if (loLdcommon.gcConn.State == ConnectionState.Open)
						loLdcommon.gcConn.Close();

					//Dispose Select Query
					lcSelectsql = null;
					loLdcommon.gcErrormessage = "Success! " + ldtMyDatatable.Rows.Count.ToString();
					return ldtMyDatatable;
				}
			}
			catch (Exception loDBEXCP)
			{
				string lcLineno = string.Empty;
				// Appends the stack-trace text six characters past the first "Line " match, but
				// only when that match is not at the very start.
				if (System.Text.RegularExpressions.Regex.IsMatch(loDBEXCP.StackTrace, "Line "))
				{
					if (System.Text.RegularExpressions.Regex.Match(loDBEXCP.StackTrace, "Line ").Index > 0)
					{
						lcLineno = loDBEXCP.StackTrace.Substring(System.Text.RegularExpressions.Regex.Match(loDBEXCP.StackTrace, "Line ").Index + 6);
					}
				}

				loLdcommon.gcErrormessage = "149 - Error! " + loDBEXCP.Message + Environment.NewLine + "Function Name:" + System.Reflection.MethodBase.GetCurrentMethod().Name + " " + lcLineno;
				if (loLdcommon.gcConn.State == ConnectionState.Open)
					loLdcommon.gcConn.Close();
				// Logs whatever SQL text had been built when the exception occurred. It is empty
				// if the failure came before the query was assembled.
				loLdcommon.WriteToErrorLog("Clientdashboard", loDBEXCP.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSelectsql);
				return null;
			}
			finally
			{
				// finally runs on every path, including the early returns, so both the adapter and
				// the connection are discarded after each call.
				loLdcommon.moDataadapter?.Dispose();
				loLdcommon.moDataadapter = null;
				loLdcommon.gcConn?.Dispose();
				loLdcommon.gcConn = null;
			}
		}

		/// <summary>
		/// Splits on commas and trims each item. When an item is wrapped in single quotes, the
		/// quotes are stripped and doubled quotes become one. Each item gets its own Varchar2
		/// parameter, named by prefix plus position. A comma inside quotes still splits the item.
		/// Example: "'A','O''Neil', B" with prefix clientval returns
		/// ":clientval0,:clientval1,:clientval2", bound to A, O'Neil and B.
		/// </summary>
		private static string BuildBoundInList(string tcValues, string tcPrefix, List<OracleParameter> loParams)
		{
			var loNames = new List<string>();
			foreach (string lcItem in tcValues.Split(','))
			{
				string lcValue = lcItem.Trim();
				if (lcValue.Length >= 2 && lcValue.StartsWith("'") && lcValue.EndsWith("'"))
					lcValue = lcValue.Substring(1, lcValue.Length - 2).Replace("''", "'");
				// Numbering restarts at 0 on each call, so uniqueness within the shared list
				// depends on each caller passing a different prefix.
				string lcName = tcPrefix + loNames.Count.ToString();
				loNames.Add(":" + lcName);
				loParams.Add(new OracleParameter(lcName, OracleDbType.Varchar2, lcValue, ParameterDirection.Input));
			}
			return string.Join(",", loNames);
		}
	}
}
