/*
 * Builds one Oracle query that sums turnover, charge, tax and brokerage columns by account pair,
 * broker code, sort name and category over a date range, runs it, and returns the table ordered by
 * largest PCT first. Each filter fragment (exchange, book type, settlement, date, firm, login
 * branch, product, sub-broker) ends in " AND " so it can be chained into the WHERE clauses of a
 * UNION ALL. That union has a bank-voucher turnover branch, a zero-valued client2 branch, a
 * regrouped client branch and, when tnIncludeotherincome is 1, an other-income branch. The union
 * is grouped as derived table A, then wrapped and grouped again. loLdcommon supplies connection
 * and login context and receives status text, and its adapter and connection are disposed on every
 * path.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;

namespace clientdashboard
{
	public partial class clientdashboard : BLL.BllDisposable
	{

//Function used for Dashboard page Income Analysis Differential
		public DataTable getTurnplusbrok(int tnEntireexchange, string tcExchangecode, int tnEntirebooktype, string tcBooktypecode, int tnStartsettlement, int tnEndSettlement, DateTime tdStartdate, DateTime tdEnddate, int tnIgnorefirmnumber, int tnAngleselection, int tnDatasessionid, string tcBackend, string tcMainstring, string tcSubstring, int tnIgnoreexchange, int tnSebiturnover, int tnAdjustrefund, Ldcommon.ldclasslibrary loLdcommon, string tcFirmFilter, int tnEntireZone, string tcZonefilter, int tnEntireregion, string tcRegionfilter, int tnEntirebranch, string tcBranchfilter, int tnEntireproduct, string tcProductfilter, int tnIncludeotherincome, int tnTopXnumber, int tnMethodtype, string tcClientfilter)
		{
			// Declared outside the try so the catch block can log the SQL built up to the failure.
			string lcSqlstrturn = String.Empty;
			try
			{
				// These early returns still pass through the finally block, which disposes gcConn
				// and sets it to null.
				if (loLdcommon.gcConn.State != ConnectionState.Open)
				{
					loLdcommon.gcErrormessage = "Database connection not open";
					return null;
				}

				if (Environment.Is64BitOperatingSystem)
				{
					if (!Environment.Is64BitProcess)
					{
						loLdcommon.gcErrormessage = "This function can only be executed in a 64 Bit server";
						if (loLdcommon.gcConn.State == ConnectionState.Open)
						{
							loLdcommon.gcConn.Close();
						}
						return null;
					}
				}

				if (String.IsNullOrEmpty(tcClientfilter))
				{
					loLdcommon.gcErrormessage = "Filter value for client is empty";
					if (loLdcommon.gcConn.State == ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
					return null;
				}

				string lcSqlstrexchange = string.Empty;
				string lcSqlstrbooktype = string.Empty;
				string lcSqlstrsettlement = string.Empty;
				string lcSqlstrdate = string.Empty;
				string lcSqlstrfirm = string.Empty;

				// The exchange condition is added only when the code is non-blank and
				// tnEntireexchange is 0; single quotes in the code are doubled inside the literal.
				if (!String.IsNullOrWhiteSpace(tcExchangecode))
				{
					lcSqlstrexchange = tnEntireexchange == 0 ? "sett_mst.exch = '" + tcExchangecode.Replace("'", "''") + "' AND " : "";
				}

				if (!String.IsNullOrWhiteSpace(tcBooktypecode))
				{
					// The book-type condition needs a non-blank code and both tnEntireexchange and
					// tnEntirebooktype set to 0.
					lcSqlstrbooktype = tnEntireexchange == 0 && tnEntirebooktype == 0 ? "booktype.exch_bookty = '" + tcBooktypecode.Replace("'", "''") + "' AND " : "";
				}

				lcSqlstrsettlement = "";
				// Settlement numbers are compared as quoted text. Both 0 means no condition; equal
				// numbers give an equality test; otherwise start 101 and end 105 give
				// "sett_mst.sett_no BETWEEN '101' AND '105' AND ".
				if (tnEntireexchange == 0 && tnEntirebooktype == 0)
				{
					if (tnStartsettlement == 0 && tnEndSettlement == 0)
					{
						lcSqlstrsettlement = "";
					}
					else if (tnStartsettlement == tnEndSettlement)
					{
						lcSqlstrsettlement = "sett_mst.sett_no='" + tnStartsettlement.ToString() + "' AND ";
					}
					else
					{
						lcSqlstrsettlement = "sett_mst.sett_no BETWEEN '" + tnStartsettlement.ToString() + "' AND '" + tnEndSettlement.ToString() + "' AND ";
					}
				}

				lcSqlstrdate = "";
				// A DateTime always converts to a non-empty string, so a date condition is always
				// added. It is an equality when the two values are identical, including time, and
				// a BETWEEN otherwise; MMM follows the current culture's abbreviated month names.
				if (Convert.ToString(tdStartdate) != string.Empty)
				{
					if (Convert.ToString(tdEnddate) != string.Empty)
					{
						if (tdStartdate == tdEnddate) //single date
						{
							lcSqlstrdate = "sett_mst.sales_dt = '" + tdStartdate.ToString("dd-MMM-yyyy") + "' AND ";
						}
						else
						{
							lcSqlstrdate = "sett_mst.sales_dt BETWEEN '" + tdStartdate.ToString("dd-MMM-yyyy") + "' AND '" + tdEnddate.ToString("dd-MMM-yyyy") + "' AND "; //data between the date range of period start date to period end date
						}
					}
				}

				// With tnIgnorefirmnumber at 0 the login firm is used; any other value uses
				// tcFirmFilter, with its quotes doubled.
				lcSqlstrfirm = tnIgnorefirmnumber == 0 ? "sett_mst.firmnumber = '" + loLdcommon.gcFirmnumber + "' AND " : "sett_mst.firmnumber = '" + tcFirmFilter.Replace("'", "''") + "' AND ";

				string lcSqlstrhobranch = "";

				// Only logins whose gcBranchid starts with "A", other than "A00A0000", get a
				// condition on HO. Sub-HO logins get an IN list or a created-by test, and other
				// logins are held to their own sub-broker code.
				if (loLdcommon.gcBranchid.Substring(0, 1) == "A")
				{
					if (loLdcommon.gcBranchid != "A00A0000")
					{
						if (loLdcommon.gnSubho == 1)
						{
							if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
							{ //for individual client login maximum 75 subbranchcode supported
								lcSqlstrhobranch = "HO.subbrokercode IN (";
								// Each code is quoted and followed by a comma, and "BRKERR) AND "
								// closes the list at the first blank entry or after the last
								// entry. Example: {"S1","S2",""} gives "HO.subbrokercode IN
								// ('S1','S2',BRKERR) AND ".
								for (int idx = 0; idx <= loLdcommon.gaSubbranchho.Length - 1; idx++)
								{
									lcSqlstrhobranch = lcSqlstrhobranch + "'" + loLdcommon.gaSubbranchho[idx] + "'" + ",";
									if (idx + 1 <= loLdcommon.gaSubbranchho.Length - 1)
									{
										if (Convert.ToString(loLdcommon.gaSubbranchho[idx + 1]).Trim() != String.Empty)
										{
											lcSqlstrhobranch += "";
										}
										else
										{
											lcSqlstrhobranch += "BRKERR) AND ";
											break;
										}
									}
									else
									{
										lcSqlstrhobranch += "BRKERR) AND ";
									}
								}
							}
							else
							{
								// Larger sub-HO lists fall back to matching HO rows by firm and by
								// the creating user.
								lcSqlstrhobranch = "(HO.firmnumber = '" + loLdcommon.gcFirmnumber + "' AND HO.crby ='" + loLdcommon.gcUserid + "'" + ")";
								lcSqlstrhobranch += " AND ";
							}
						}
						else
						{
							lcSqlstrhobranch = "HO.subbrokercode = '" + loLdcommon.gcBranchcode + "' AND ";
						}
					}
				}

				string lcSqlstrProdcod = string.Empty;
				// The whole product filter, with its quotes doubled, becomes one quoted value
				// inside the IN list.
				if (tnEntireproduct == 0)
				{
					lcSqlstrProdcod = "sett_mst.ins_cd IN ('" + tcProductfilter.Replace("'", "''") + "') AND ";
				}

				// Four pieces of client-filter text are taken from tcClientfilter by mode number.
				// Mode 1 goes into the first union branch, 2 into the second, 22 into the third
				// and 29 into the other-income branch.
				string lcInClientcode = loLdcommon.Inputstringsplitter(tcClientfilter, 1);
				string lcInClientselect = loLdcommon.Inputstringsplitter(tcClientfilter, 2);
				string lcInClientjoin = loLdcommon.Inputstringsplitter(tcClientfilter, 29);
				string lcInSql = loLdcommon.Inputstringsplitter(tcClientfilter, 22);

				// Opens the outer SELECT over derived table A and its first branch: bank_voucher
				// with client1, tagged with the hint 'bank turn'. Turnover comes from amount,
				// AddnTransVal from TransCharges, and many other columns repeat sum(MiscCharges).
				// The scalar subquery counts distinct product categories in current_turnover where
				// pr is 'Z'.
				lcSqlstrturn = "SELECT " + " A.ACCONT1,A.ACCONT2,A.BROKCD,A.ANGLE, A.sortname1" +
						  ",sum(A.PCT)  AS PCT, sum(prtscpct)  as prtscpct,sum(fincharges)  as fincharges,sum(Turnover)  as Turnover, sum(normalvalue)  AS normalvalue ," +
						  " sum(AddnTransVal)  as AddnTransVal,sum(otherCharges)  as otherCharges,sum(sttval)  as sttval,sum(gst)  as gst, sum(cgst) AS cgst, sum(sgst) AS sgst, sum(igst) AS igst, sum(AddnTransCharges) AS AddnTransCharges" +
						  ", category, sum(TurnPlus) TurnPlus " +
						  ", sum(consttclient) AS consttclient " +
						  ", sum(addntransvalclient) as addntransvalclient, sum(normalvalueclient) as normalvalueclient, sum(pctclient) as pctclient, sum(fincharges) as fincharges, sum(OtherChargesclient) as OtherChargesclient, sum(StampDutyclient) as StampDutyclient, sum(stpayclient) as stpayclient, sum(exposure_charges) as exposure_charges,sum(min_brockerage) as min_brockerage,sum (delivery_amt) as delivery_amt " +
						  ", category " +
						  ", sum(desptbrok) despt,sum(sebiturn) sebiturn, sum(stmpduty) AS stmpduty,sum(dpcharges) as dpcharges,sum(vatbrok) vatbrok FROM(select " +
						  " gst ,cgst ,sgst ,igst  ,AddnTransCharges ,stpay , Accont1,Accont2 , trdcat AS category  , " +
						  "Brokcd, " +
						  "'' ANGLE, sortname1,'bank turn' as hint,clicode,sum(amount) as Turnover,sum(amount) as normalvalue,sum(TransCharges) as AddnTransVal,sum(MiscCharges) as otherCharges, sum(MiscCharges) as sttval, sum(MiscCharges) AS  normalvalueclient, sum(MiscCharges) AS  pctclient, sum(MiscCharges) AS  fincharges ,sum(MiscCharges) AS  StampDutyclient ,sum(MiscCharges) AS  OtherChargesclient ,sum(MiscCharges) AS  consttclient ,sum(MiscCharges) AS  addntransvalclient ,sum(MiscCharges) AS  stpayclient, sum(MiscCharges) AS desptbrok, sum(MiscCharges) AS sebiturn,sum(MiscCharges) as TurnPlus ,sum(MiscCharges) as PCT,sum(MiscCharges) as  sttval , sum(MiscCharges) AS  stmpduty  ,sum(MiscCharges) AS  dpcharges ,sum(MiscCharges) AS  vatbrok ,sum(MiscCharges) AS  prtscpct,sum(MiscCharges) AS  exposure_charges,sum(MiscCharges) AS  min_brockerage,sum(MiscCharges) AS  delivery_amt,sum(MiscCharges) AS ACDATA, (select count(distinct productcatg) FROM current_turnover where pr = 'Z') AS prodcatg" +
						 " FROM bank_voucher bank_mst_dum, client1 WHERE ";

				// tcMainstring and tcSubstring are inserted verbatim between the exchange and
				// book-type fragments.
				lcSqlstrturn = lcSqlstrturn + " pr = 'Z' AND " + lcSqlstrdate + lcSqlstrexchange + tcMainstring + tcSubstring;
				lcSqlstrturn = lcSqlstrturn + lcSqlstrbooktype + lcSqlstrsettlement + lcSqlstrfirm + lcSqlstrhobranch;

				if (tnEntirebranch == 0)
				{
					lcSqlstrturn = lcSqlstrturn + " client1.subbroker = '" + tcBranchfilter.Replace("'", "''") + "' AND "; //sub-broker code
				}

				lcSqlstrturn = lcSqlstrturn + " " + lcSqlstrProdcod;
				// The mode-1 client text is the last piece before GROUP BY, so it has to complete
				// the trailing " AND " left by the fragments before it.
				lcSqlstrturn = lcSqlstrturn + " " + lcInClientcode + " ";

				lcSqlstrturn = lcSqlstrturn + " group by " +
							"accont1,accont2, trdcat ,Brokcd,  sortname1 ,clicode, gst ,cgst ,sgst ,igst   ,AddnTransCharges ,stpay";

				// The second branch needs its own branch fragment because its tables are reached
				// through the branch prefix instead of HO; the list is built the same way as
				// above.
				string lcSqlstrbranchho = "";

				if (loLdcommon.gcBranchid.Substring(0, 1) == "A" && loLdcommon.gcBranchid != "A00A0000")
				{
					if (loLdcommon.gnSubho == 1)
					{
						if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
						{ //for individual client login maximum 75 subbranchcode supported
							lcSqlstrbranchho = "branch.subbrokercode IN (";
							for (int idx = 0; idx <= loLdcommon.gaSubbranchho.Length - 1; idx++)
							{
								lcSqlstrbranchho = lcSqlstrbranchho + "'" + loLdcommon.gaSubbranchho[idx] + "'" + ",";
								if (idx + 1 <= loLdcommon.gaSubbranchho.Length - 1)
								{
									if (Convert.ToString(loLdcommon.gaSubbranchho[idx + 1]).Trim() != String.Empty)
									{
										lcSqlstrbranchho += "";
									}
									else
									{
										lcSqlstrbranchho += "BRKERR) AND ";
										break;
									}
								}
								else
								{
									lcSqlstrbranchho += "BRKERR) AND ";
								}
							}
						}
						else
						{
							lcSqlstrbranchho = "(branch.firmnumber = '" + loLdcommon.gcFirmnumber + "' AND branch.crby ='" + loLdcommon.gcUserid + "'" + ")";
							lcSqlstrbranchho += " AND ";
						}
					}
					else
					{
						lcSqlstrbranchho = "branch.subbrokercode = '" + loLdcommon.gcBranchcode + "' AND ";
					}
				}

				// Recomputed with the same text as before, so the second branch gets the same
				// product condition as the first.
				if (tnEntireproduct == 0)
				{
					lcSqlstrProdcod = "sett_mst.ins_cd IN ('" + tcProductfilter.Replace("'", "''") + "') AND ";
				}

				// The second branch reads client2 joined to client1 on trimmed client codes and
				// returns zero for every amount, tagged with the hint 'dispatch code'. Oracle
				// matches UNION ALL columns by position, so this column list must keep the count
				// and order of the first branch.
				lcSqlstrturn = lcSqlstrturn + "  UNION ALL   " + "SELECT" + " 0 as gst,0 as cgst,0 as sgst,0 as igst,0 AddnTransCharges,0 as stpay, Accont1,Accont2,Clicat category,Brokcd BROKCD, ''  AS ANGLE,sortname1,'dispatch code' hint,clicode,0 Turnover,0 normalvalue,0 AddnTransVal,0 otherCharges," +
							" 0 as sttval,0 AS  normalvalueclient,  0 AS  pctclient,0 AS  fincharges ,0 AS  StampDutyclient ,0 AS  OtherChargesclient ,0 AS  consttclient ,0 AS  addntransvalclient ,0 AS  stpayclient,0 AS desptbrok, 0 AS sebiturn , 0 AS TurnPlus,0 AS  PCT  ,0 as sttval , 0 AS  stmpduty  ,0 AS  dpcharges ,0 AS  vatbrok ,0 AS  prtscpct,0 AS  exposure_charges  ,0 AS  min_brockerage,0 AS  delivery_amt,0 AS ACDATA,0 AS prodcatg FROM client2, client1 WHERE nsdl_clicd IS NOT NULL AND trim(clicd) = trim(clicode) AND TRIM(clicd) = TRIM(clicode) and ";

				lcSqlstrturn = lcSqlstrturn + lcSqlstrdate + lcSqlstrexchange + tcMainstring + tcSubstring;
				lcSqlstrturn = lcSqlstrturn + lcSqlstrbooktype + lcSqlstrsettlement + lcSqlstrfirm + lcSqlstrbranchho;
				lcSqlstrturn = lcSqlstrturn + " " + lcSqlstrProdcod;

				if (tnEntirebranch == 0)
				{
					lcSqlstrturn = lcSqlstrturn + " client1.subbroker = '" + tcBranchfilter.Replace("'", "''") + "' AND "; //sub-broker code
				}

				lcSqlstrturn = lcSqlstrturn + " " + lcInClientselect;
				lcSqlstrturn = lcSqlstrturn + " group by " +
							" accont1,accont2, category ,Brokcd,  sortname1 ,clicode ";

				// Built like the first branch's fragment, except that an ordinary branch login is
				// matched on client3.subbroker instead of HO.
				string lcSqlstrclientbranch = string.Empty;

				if (loLdcommon.gcBranchid.Substring(0, 1) == "A")
				{
					if (loLdcommon.gcBranchid != "A00A0000")
					{
						if (loLdcommon.gnSubho == 1)
						{
							if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
							{ //for individual client login maximum 75 subbranchcode supported
								lcSqlstrclientbranch = "HO.subbrokercode IN (";
								for (int idx = 0; idx <= loLdcommon.gaSubbranchho.Length - 1; idx++)
								{
									lcSqlstrclientbranch = lcSqlstrclientbranch + "'" + loLdcommon.gaSubbranchho[idx] + "'" + ",";
									if (idx + 1 <= loLdcommon.gaSubbranchho.Length - 1)
									{
										if (Convert.ToString(loLdcommon.gaSubbranchho[idx + 1]).Trim() != String.Empty)
										{
											lcSqlstrclientbranch += "";
										}
										else
										{
											lcSqlstrclientbranch += "BRKERR) AND ";
											break;
										}
									}
									else
									{
										lcSqlstrclientbranch += "BRKERR) AND ";
									}
								}
							}
							else
							{
								lcSqlstrclientbranch = "(HO.firmnumber = '" + loLdcommon.gcFirmnumber + "' AND HO.crby='" + loLdcommon.gcUserid + "'" + ")";
								lcSqlstrclientbranch += " AND ";
							}
						}
						else
						{
							lcSqlstrclientbranch = "client3.subbroker = '" + loLdcommon.gcBranchcode + "' AND ";
						}
					}
				}

				if (tnEntireproduct == 0)
				{
					lcSqlstrProdcod = "sett_mst.ins_cd IN ('" + tcProductfilter.Replace("'", "''") + "') AND ";
				}

				// The third branch sums its own grouped subquery, tagged 'client1 turn', then
				// regroups it by the tax columns, account pair and category. Brokcd is blanked and
				// sortname1 and clicode take their maximum, so per-broker rows collapse into one
				// row per account group. prodcatg adds the category count to prodcatg_dep, which
				// is always 0.
				lcSqlstrturn = lcSqlstrturn + " UNION ALL " + "SELECT gst,cgst,sgst,igst,AddnTransCharges,stpay, Accont1,Accont2,Category , '' AS Brokcd, '' AS ANGLE " + ",max(sortname1) as sortname1,'client1 turn' hint,max(clicode) as clicode, sum(Turnover) Turnover, sum(normalvalue) normalvalue " + ", sum(AddnTransVal)  as AddnTransVal,sum(otherCharges)  as otherCharges " + ", sum(consttclient) AS consttclient " + ", sum(addntransvalclient) as addntransvalclient, sum(normalvalueclient) as normalvalueclient, sum(pctclient) as pctclient, sum(fincharges) as fincharges, sum(OtherChargesclient) as OtherChargesclient, sum(StampDutyclient) as StampDutyclient, sum(stpayclient) as stpayclient, sum(exposure_charges) as exposure_charges,sum(min_brockerage) as min_brockerage,sum (delivery_amt) as delivery_amt" + ", sum(desptbrok) AS desptbrok , sum(sebiturn) AS sebiturn,sum(turnplus) AS turnplus, SUM (PCT) AS pct,SUM (sttval) AS sttval ,SUM(stmpduty) AS stmpduty,SUM (dpcharges) AS dpcharges,SUM (VATBROK) AS VATBROK,sum(prtscpct) AS prtscpct,sum(exposure_charges) AS exposure_charges,sum(min_brockerage) AS min_brockerage,SUM (delivery_amt) AS delivery_amt" + ",max(prodcatg) + max(prodcatg_dep) AS prodcatg  FROM(select " +
						 " gst ,cgst ,sgst ,igst  ,AddnTransCharges ,stpay , Accont1,Accont2, client1.trdcat AS category  , " + " bank_mst_dum.Brokcd, " + "'' ANGLE, sortname1,'client1 turn' hint,client1.clicode,sum(amount) as Turnover,sum(amount) as normalvalue,sum(TransCharges) as AddnTransVal,sum(MiscCharges) as otherCharges, sum(MiscCharges) as sttval, sum(MiscCharges) AS  normalvalueclient, sum(MiscCharges) AS  pctclient, sum(MiscCharges) AS  fincharges ,sum(MiscCharges) AS  StampDutyclient ,sum(MiscCharges) AS  OtherChargesclient ,sum(MiscCharges) AS  consttclient ,sum(MiscCharges) AS  addntransvalclient ,sum(MiscCharges) AS  stpayclient, sum(MiscCharges) AS desptbrok, sum(MiscCharges) AS sebiturn,sum(MiscCharges) as TurnPlus ,sum(MiscCharges) as PCT,sum(MiscCharges) as  sttval , sum(MiscCharges) AS  stmpduty  ,sum(MiscCharges) AS  dpcharges ,sum(MiscCharges) AS  vatbrok ,sum(MiscCharges) AS  prtscpct,sum(MiscCharges) AS  exposure_charges,sum(MiscCharges) AS  min_brockerage,sum(MiscCharges) AS  delivery_amt,sum(MiscCharges) AS ACDATA, (select count(distinct productcatg) FROM current_turnover where pr = 'Z') AS prodcatg, 0 as prodcatg_dep" +
						 " FROM bank_voucher bank_mst_dum,client1 WHERE ";

				lcSqlstrturn = lcSqlstrturn + " pr = 'Z' AND " + lcSqlstrdate + lcSqlstrexchange + lcSqlstrbooktype + lcSqlstrsettlement;
				lcSqlstrturn = lcSqlstrturn + lcSqlstrfirm + tcMainstring + tcSubstring + lcSqlstrclientbranch + lcSqlstrProdcod;

				if (tnEntirebranch == 0)
				{
					lcSqlstrturn = lcSqlstrturn + " client1.subbroker = '" + tcBranchfilter.Replace("'", "''") + "' AND "; //sub-broker code
				}

				lcSqlstrturn = lcSqlstrturn + " " + lcInSql;

				lcSqlstrturn = lcSqlstrturn + " group by " +
							" accont1,accont2,client1.trdcat ," + "bank_mst_dum.Brokcd, " + " sortname1 ,client1.clicode, gst ,cgst ,sgst ,igst   ,AddnTransCharges ,stpay";

				// Closes the third branch's subquery and groups its rows.
				lcSqlstrturn = lcSqlstrturn + " ) GROUP BY" + " gst, cgst, sgst, igst, AddnTransCharges, stpay, Accont1,Accont2, Category  ";

				//call function for include other income in calculation
				if (tnIncludeotherincome == 1)
				{
					lcSqlstrturn = lcSqlstrturn + " UNION ALL ";

					// Recomputed with the same rule as before, so the other-income branch filters
					// on the same firm.
					lcSqlstrfirm = tnIgnorefirmnumber == 0 ? "sett_mst.firmnumber = '" + loLdcommon.gcFirmnumber + "' AND " : "sett_mst.firmnumber = '" + tcFirmFilter.Replace("'", "''") + "' AND ";

					lcSqlstrclientbranch = string.Empty;
					string lcSqlstrbranch = string.Empty;

					if (loLdcommon.gcBranchid.Substring(0, 1) == "A")
					{
						if (loLdcommon.gcBranchid != "A00A0000")
						{
							if (loLdcommon.gnSubho == 1)
							{
								if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
								{ //for individual client login maximum 75 subbranchcode supported
									lcSqlstrclientbranch = "branch.subbrokercode IN (";
									for (int idx = 0; idx <= loLdcommon.gaSubbranchho.Length - 1; idx++)
									{
										lcSqlstrclientbranch = lcSqlstrclientbranch + "'" + loLdcommon.gaSubbranchho[idx] + "'" + ",";
										if (idx + 1 <= loLdcommon.gaSubbranchho.Length - 1)
										{
											if (Convert.ToString(loLdcommon.gaSubbranchho[idx + 1]).Trim() != String.Empty)
											{
												lcSqlstrclientbranch += "";
											}
											else
											{
												lcSqlstrclientbranch += "BRKERR) AND ";
												break;
											}
										}
										else
										{
											lcSqlstrclientbranch += "BRKERR) AND ";
										}
									}
								}
								else
								{
									lcSqlstrclientbranch = "(branch.firmnumber = '" + loLdcommon.gcFirmnumber + "' AND branch.crby='" + loLdcommon.gcUserid + "'" + ")";
									lcSqlstrclientbranch += " AND ";
								}

								// When any link flag is set, a client3.subbroker IN list is built
								// from gaSubbranchcode and closed with "BRKERR) AND " like the
								// lists above. Every flag appends the same quoted code, and
								// cross-dealer appends it twice.
								if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
								{
									int idx = 0;

									lcSqlstrbranch = lcSqlstrbranch + "client3.subbroker IN (";
									for (idx = 0; idx <= loLdcommon.gaSubbranchcode.Length - 1; idx++)
									{
										if (loLdcommon.gnFamilyfilter == 1)
										{
											lcSqlstrbranch = lcSqlstrbranch + "'" + loLdcommon.gaSubbranchcode[idx] + "'" + ",";
										}
										else if (loLdcommon.gnSubFamilyfilter == 1)
										{
											lcSqlstrbranch = lcSqlstrbranch + "'" + loLdcommon.gaSubbranchcode[idx] + "'" + ",";
										}
										else if (loLdcommon.gnDealerfilter == 1)
										{
											lcSqlstrbranch = lcSqlstrbranch + "'" + loLdcommon.gaSubbranchcode[idx] + "'" + ",";
										}
										else if (loLdcommon.gnCurDealerfilter == 1)
										{
											lcSqlstrbranch = lcSqlstrbranch + "'" + loLdcommon.gaSubbranchcode[idx] + "'" + ",";
										}
										else if (loLdcommon.gnCrossdealerfilter == 1)
										{
											lcSqlstrbranch = lcSqlstrbranch + "'" + loLdcommon.gaSubbranchcode[idx] + "'" + ",";
											lcSqlstrbranch = lcSqlstrbranch + "'" + loLdcommon.gaSubbranchcode[idx] + "'" + ",";
										}
										else if (loLdcommon.gnTeamleaderfilter == 1)
										{
											lcSqlstrbranch = lcSqlstrbranch + "'" + loLdcommon.gaSubbranchcode[idx] + "'" + ",";
										}
										else if (loLdcommon.gnIntroducerfilter == 1)
										{
											lcSqlstrbranch = lcSqlstrbranch + "'" + loLdcommon.gaSubbranchcode[idx] + "'" + ",";
										}
										else
										{
											lcSqlstrbranch = lcSqlstrbranch + "'" + loLdcommon.gaSubbranchcode[idx] + "'" + ",";
										}

										if (idx + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
										{
											if (Convert.ToString(loLdcommon.gaSubbranchcode[idx + 1]).Trim() != String.Empty)
											{
												lcSqlstrbranch += "";
											}
											else
											{
												lcSqlstrbranch += "BRKERR) AND ";
												break;
											}
										}
										else
										{
											lcSqlstrbranch += "BRKERR) AND ";
										}
									}
								}
							}
							else
							{
								lcSqlstrclientbranch = "branch.subbrokercode = '" + loLdcommon.gcBranchcode + "' AND ";
							}
						}
					}

					if (tnEntireproduct == 0)
					{
						// In this branch the product filter tests the segment column instead of
						// sett_mst.ins_cd.
						lcSqlstrProdcod = "segment IN ('" + tcProductfilter.Replace("'", "''") + "') AND ";
					}

					// Groups other-income vouchers by trcode and remarks, with a hint such as
					// "(+/-) trcode- remarks". BROK_ADD is summed into PCT and stax_auto into
					// fincharges, while every turnover column stays 0 and category takes the
					// largest accont1.
					lcSqlstrturn = lcSqlstrturn +
						" select " +
						" max(ACCONT1) ACCONT1 ,max(ACCONT2) ACCONT2 ,gst ,cgst ,sgst,igst   ,AddnTransCharges ,stpay, '' as BROKCD, '' as ANGLE " +
					",'' sortname1" +
						", '(+/-) ' || trcode || '- '|| remarks hint " +
						",max(DR_cr) as CLICODE,0 as Turnover, 0 as normalvalue, 0 as AddnTransVal, 0 as otherCharges, 0 as sttval,0 AS  normalvalueclient, 0 AS  pctclient, 0 AS  fincharges," +
						" 0 AS  StampDutyclient ,0 AS  OtherChargesclient ,0 AS  consttclient ,0 AS  addntransvalclient ,0 AS  stpayclient, 0 AS desptbrok, 0 AS sebiturn, 0 AS turnplus," +
						" sum(BROK_ADD) AS  PCT,0 as prtscpct, sum(stax_auto) as fincharges,  0 as sttval ,0 AS  stmpduty  ,0 AS  dpcharges ,0 AS  vatbrok ,0 AS  exposure_charges ,0 AS  min_brockerage,0 AS  delivery_amt" +
						",max(accont1) AS category,0 AS ACDATA " +
						",0 AS prodcatg  " +
						"FROM CLIENT1, BANK_VOUCHER sett_mst WHERE ";

					// This branch always uses BETWEEN on the raw start and end dates, whatever
					// lcSqlstrdate holds.
					lcSqlstrturn = lcSqlstrturn + " sett_mst.sales_dt BETWEEN '" + tdStartdate.ToString("dd-MMM-yyyy") + "'";
					lcSqlstrturn = lcSqlstrturn + " AND '" + tdEnddate.ToString("dd-MMM-yyyy") + "' AND ";
					lcSqlstrturn = lcSqlstrturn + " " + lcInClientjoin;
					lcSqlstrturn = lcSqlstrturn + lcSqlstrexchange + lcSqlstrfirm;
					lcSqlstrturn = lcSqlstrturn + tcMainstring + tcSubstring + lcSqlstrclientbranch + lcSqlstrProdcod;
					lcSqlstrturn = lcSqlstrturn + " " + lcSqlstrbranch;

					if (tnEntirebranch == 0)
					{
						lcSqlstrturn = lcSqlstrturn + "client1.subbroker = '" + tcBranchfilter.Replace("'", "''") + "' AND "; //sub-broker code
					}

					// 1=1 completes the trailing " AND " left by the last fragment, whichever
					// fragments were empty.
					lcSqlstrturn = lcSqlstrturn + " 1=1 GROUP BY gst ,cgst ,sgst ,igst   ,AddnTransCharges ,stpay,'', trcode, remarks  ";
				}

				// Closes the derived table opened by the first SELECT and groups the union as A.
				lcSqlstrturn = lcSqlstrturn + " ) A GROUP BY A.ACCONT1,A.ACCONT2,A.BROKCD,A.ANGLE,A.sortname1,category";

				//to sum up all the rest columns
				lcSqlstrturn = "SELECT ACCONT1,ACCONT2,BROKCD,ANGLE,sortname1, sum(PCT) as PCT,PRTSCPCT,FINCHARGES,Turnover,NORMALVALUE, sum(AddnTransVal) as AddnTransVal," +
					" sum(otherCharges) as otherCharges,sttval,sum(gst) gst, sum(cgst)  AS cgst, sum(sgst)  AS sgst, sum(igst)  AS igst, sum(AddnTransCharges) AS AddnTransCharges" +
					",category, sum(TurnPlus) TurnPlus , sum(consttclient) AS consttclient " +
					", sum(addntransvalclient) as addntransvalclient, sum(normalvalueclient) as normalvalueclient, sum(pctclient) as pctclient, sum(fincharges) as fincharges, sum(OtherChargesclient) as OtherChargesclient, sum(StampDutyclient) as StampDutyclient, sum(stpayclient) as stpayclient, sum(exposure_charges) as exposure_charges,sum(min_brockerage) as min_brockerage,sum( delivery_amt) as delivery_amt" +
					",category,sum(desptbrok) as  despt, sum(sebiturn)  AS  sebiturn , sum(stmpduty) AS stmpduty,sum(dpcharges) AS dpcharges,sum(VATBROK) AS VATBROK" +
					",max(prodcatg) prodcatg FROM (" + lcSqlstrturn + ")";

				// nvl treats a null PCT total as 0, so those rows sort after positive totals and
				// ahead of negative ones.
				lcSqlstrturn = lcSqlstrturn + " GROUP BY ACCONT1,ACCONT2,BROKCD,ANGLE,sortname1,PRTSCPCT,FINCHARGES,Turnover,NORMALVALUE,sttval,category " +
					" ORDER BY nvl(" + "PCT" + ",0) DESC ";

				// No parameters are bound; every value is already written into the SQL text.
				loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstrturn, loLdcommon.gcConn);
				DataTable returnTable = new DataTable();
				loLdcommon.moDataadapter.Fill(returnTable);
				// gcErrormessage carries the row count on success as a status line.
				loLdcommon.gcErrormessage = "Turnover and Brokerage Details Held for Dashboard: " + returnTable.Rows.Count;
				lcSqlstrturn = null;
				return returnTable;
			}
			catch (Exception mderr)
			{
				int lnLineno = 0;

				if (Regex.IsMatch(mderr.StackTrace, ".cs:line"))
				{
					if (Regex.Match(mderr.StackTrace, ".cs:line").Index > 0)
					{
						lnLineno = Convert.ToInt32(Regex.Match(mderr.StackTrace, @"cs:line (\d+)").Groups[1].Value);
					}
				}

				loLdcommon.gcErrormessage = "Error at: " + mderr.Message + Environment.NewLine + "Util: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " Line No: " + lnLineno.ToString();
				if (loLdcommon.gcConn.State == ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}
				// The log entry records the partial SQL along with the firm, user and login IP.
				loLdcommon.WriteToErrorLog("cpldash01.cs", mderr.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlstrturn);
				return null;
			}
			finally
			{
				// The finally block runs after every return, so the connection object cannot be
				// reused by a later call; the caller must assign a new one.
				loLdcommon.moDataadapter?.Dispose();
				loLdcommon.moDataadapter = null;

				loLdcommon.gcConn.Dispose();
				loLdcommon.gcConn = null;
			}
		}
	}
}
