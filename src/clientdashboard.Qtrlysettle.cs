/*
 * Loads outstanding maturity and RPU claim cases for a list of clients into one DataTable, using
 * the open Oracle connection, firm number and shared data adapter held on the passed
 * ldclasslibrary object. After checking the connection, the process bitness and that a client
 * filter is present, it binds the client list as parameters and runs a single UNION ALL query over
 * the firm's maturity and RPU tables. On success the table is returned with gcErrormessage set to
 * "success"; failures return null with a message instead. On every path the shared adapter and
 * connection are disposed and cleared, so each call needs a freshly opened connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.Reflection;
using BLL;
using Ldcommon;

namespace clientdashboard
{
    public partial class clientdashboard : BllDisposable
    {
        /// <summary>
        /// Returns the filled table, or null with loLdcommon.gcErrormessage set on any failure, so
        /// callers must test for null before reading rows.
        /// </summary>
        public DataTable Qtrlysettle(string tcBackend, string tcClientfilter, ldclasslibrary loLdcommon)
        {
            // Declared outside the try so the catch block can pass the query text to the error
            // log; it is still empty if the failure comes before the query is built.
            string lcSqlstring = string.Empty;

            try
            {
                // The caller must open the connection; this method never opens it, and the finally
                // block still disposes it after this early return.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "CONNECTION CLOSED.";
                    return null;
                }

                // Rejects only a 32-bit process on a 64-bit OS; on a 32-bit OS any process passes
                // this check.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "32-BIT MACHINE CANNOT Process on 64-BIT OS!";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                // Both null and empty filters are rejected before any SQL is built, since the
                // client IN list below would have no values.
                if (string.IsNullOrEmpty(tcClientfilter))
                {
                    loLdcommon.gcErrormessage = "PLEASE PASS CLIENT LIST...!!!";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                string lcSubbranchho = "";
                string lcSubbranchcode = "";

                if (loLdcommon.gcBranchid.Substring(0, 1) == "H")
                {
                    if (loLdcommon.gcBranchid != "HO")
                    {
                        if (loLdcommon.gnSubho == 1)
                        {
                            int lnI;
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                lcSubbranchho = "IN (";
                                for (lnI = 0; lnI <= loLdcommon.gaSubbranchho.Length - 1; lnI++)
                                {
                                    lcSubbranchho = lcSubbranchho + "'" + loLdcommon.gaSubbranchho[lnI] + "'" + ",";
                                    if (lnI + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[lnI + 1].Trim() != string.Empty)
                                        {
                                            lcSubbranchho = lcSubbranchho + " ) OR b.branch_id IN (";
                                        }
                                        else
                                        {
                                            lcSubbranchho = lcSubbranchho + " ) ";
                                            break;
                                        }
                                    }
                                }


                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
                                {
                                    lcSubbranchcode = lcSubbranchcode + "IN (";
                                    for (lnI = 0; lnI <= loLdcommon.gaSubbranchcode.Length - 1; lnI++)
                                    {
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcSubbranchcode = lcSubbranchcode + "'" + "C-" + loLdcommon.gaSubbranchcode[lnI] + "'" + ",";
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcSubbranchcode = lcSubbranchcode + "'" + "B-" + loLdcommon.gaSubbranchcode[lnI] + "'" + ",";
                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcSubbranchcode = lcSubbranchcode + "'" + "D-" + loLdcommon.gaSubbranchcode[lnI] + "'" + ",";
                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            lcSubbranchcode = lcSubbranchcode + "'" + "AD-" + loLdcommon.gaSubbranchcode[lnI] + "'" + ",";
                                        }
                                        else if (loLdcommon.gnCrossdealerfilter == 1)
                                        {
                                            lcSubbranchcode = lcSubbranchcode + "'" + "D-" + loLdcommon.gaSubbranchcode[lnI] + "'" + " ) OR c.introducercode IN (" + "'" + "D-" + loLdcommon.gaSubbranchcode[lnI] + "'" + ",";
                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcSubbranchcode = lcSubbranchcode + "'" + "T-" + loLdcommon.gaSubbranchcode[lnI] + "'" + ",";
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcSubbranchcode = lcSubbranchcode + "'" + "SDA-" + loLdcommon.gaSubbranchcode[lnI] + "'" + ",";
                                        }
                                        else
                                        {
                                            lcSubbranchcode = lcSubbranchcode + "'" + "SRA-" + loLdcommon.gaSubbranchcode[lnI] + "'" + ",";
                                        }
                                        if (lnI + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[lnI + 1].Trim() != string.Empty)
                                            {
                                                lcSubbranchcode = lcSubbranchcode + " ) OR d.subbrokcode IN (";
                                            }
                                            else
                                            {
                                                lcSubbranchcode = lcSubbranchcode + " ) ";
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                lcSubbranchho = "IN (";
                                lcSubbranchho = lcSubbranchho + "SELECT TRIM(BRANCH_ID) FROM " + loLdcommon.gcFirmnumber + "_BACKEND.USERINFO WHERE" + " USERID = " + "'" + loLdcommon.gcUserid + "'" + ")";
                                lcSubbranchho = lcSubbranchho + " ";
                            }
                        }
                        else
                        {
                            lcSubbranchho = "='" + loLdcommon.gcBranchcode + "'";
                        }
                    }
                }

                // BuildBoundInList returns the text placed inside the IN brackets and adds
                // matching OracleParameter objects to laClientparams, which are attached to the
                // command before Fill.
                List<OracleParameter> laClientparams = new List<OracleParameter>();
                string lcClientlist = BuildBoundInList(tcClientfilter, "clientval", laClientparams);

                lcSqlstring = string.Empty;
                // Fragments are joined with no separator, so some pieces meet as ")AND" or ")UNION
                // ALL("; Oracle splits those tokens at the brackets, but a new fragment starting
                // with a keyword after a name needs a leading space.
                lcSqlstring += "SELECT * FROM ";
                // Both branches select the same columns in the same order, with constant zeros for
                // pending and received amounts and a fixed FEE label, because UNION ALL pairs
                // columns by position.
                lcSqlstring += "((SELECT TRIM(p.MATURITYCODE) CASENO,p.DOCUMENTDATE DOCDATE,p.ACCOUNTID,a.NAME_OF_THE_BENEFICIARY CLIENT,f.POLICYTYPE,";
                lcSqlstring += "TO_CHAR(p.ACCOUNTINGDATE, 'DD/MM/YYYY') REVDATE,'O/S MATURITY' FEE,P.TAKENCASE PAIDCASE,p.MATURITYCLAIMAMTFC FCACEAMT,p.MATURITYCLAIMAMT ACEAMT,";
                // DECODE maps a TAKENCASE of 'DISCHARGE' to 'DISCHARGED' and any other value, null
                // included, to 'UNDER PROCESS'. Subtracting one Oracle date from another gives a
                // count of days.
                lcSqlstring += "to_date(sysdate ,'DD/MM/YYYY') - to_date((p.ACCOUNTINGDATE) ,'DD/MM/YYYY') PENDINGDAY,DECODE(p.TAKENCASE,'DISCHARGE','DISCHARGED','UNDER PROCESS') STATUS,0 PENDAMT,0 PENDFC,0 RECEIVED,0 RECEIVEDFC,SYSDATE ";
                lcSqlstring += "FROM " + loLdcommon.gcFirmnumber + "_BACKEND.MATURITY P,";
                lcSqlstring += loLdcommon.gcFirmnumber + "_BACKEND.LMASTER A,";
                lcSqlstring += loLdcommon.gcFirmnumber + "_BACKEND.BRANCHMASTER B,";
                lcSqlstring += loLdcommon.gcFirmnumber + "_BACKEND.INTRODUCER C,";
                lcSqlstring += loLdcommon.gcFirmnumber + "_BACKEND.POLICYTYPE F ";
                lcSqlstring += "WHERE ";
                lcSqlstring += "p.ACCOUNTID = a.ACCOUNTID ";
                lcSqlstring += "AND p.branch_code = b.branch_code ";
                // The (+) makes the introducer an outer join, so a maturity row with no matching
                // introducer is still returned with null introducer columns.
                lcSqlstring += "AND p.introducercode = c.code (+)";
                lcSqlstring += "AND a.POLICYTYPEID = f.POLICYTYPEID ";
                // The beneficiary name is trimmed and upper-cased before comparing, so a bound
                // value matches only in that form; for example 'CLIENT A' matches a stored '
                // Client a '.
                lcSqlstring += " AND nvl(c.branch_code,'-') = b.branch_code(+)" + " AND TRIM(UPPER(a.NAME_OF_THE_BENEFICIARY))  IN (" + lcClientlist + ")";
                // Rows without an accounting date or with TAKENCASE 'NONE' are left out; a null
                // TAKENCASE also fails the <> test and is dropped.
                lcSqlstring += "AND P.ACCOUNTINGDATE IS NOT NULL ";
                lcSqlstring += "AND P.TAKENCASE <> 'NONE' ";
                lcSqlstring += ")";
                // UNION ALL keeps every row from both sources, so the same client can show cases
                // from both tables, told apart by the FEE column.
                lcSqlstring += "UNION ALL";
                // Mirrors the maturity branch over the RPU table, taking the case code and claim
                // amounts from the RPU columns and labelling rows 'O/S RPU'.
                lcSqlstring += "(SELECT TRIM(p.RPUCODE) CASENO,p.DOCUMENTDATE DOCDATE,p.ACCOUNTID,a.NAME_OF_THE_BENEFICIARY CLIENT,f.POLICYTYPE,";
                lcSqlstring += "TO_CHAR(p.ACCOUNTINGDATE, 'DD/MM/YYYY') REVDATE,'O/S RPU' FEE,P.TAKENCASE PAIDCASE,p.RPUCLAIMAMTFC FCACEAMT,p.RPUCLAIMAMT ACEAMT,";
                lcSqlstring += "to_date(sysdate ,'DD/MM/YYYY') - to_date((p.ACCOUNTINGDATE) ,'DD/MM/YYYY') PENDINGDAY,DECODE(p.TAKENCASE,'DISCHARGE','DISCHARGED','UNDER PROCESS') STATUS,0 PENDAMT,0 PENDFC,0 RECEIVED,0 RECEIVEDFC,SYSDATE ";
                lcSqlstring += "FROM " + loLdcommon.gcFirmnumber + "_BACKEND.RPU P,";
                lcSqlstring += loLdcommon.gcFirmnumber + "_BACKEND.LMASTER A,";
                lcSqlstring += loLdcommon.gcFirmnumber + "_BACKEND.BRANCHMASTER B,";
                lcSqlstring += loLdcommon.gcFirmnumber + "_BACKEND.INTRODUCER C,";
                lcSqlstring += loLdcommon.gcFirmnumber + "_BACKEND.POLICYTYPE F ";
                lcSqlstring += "WHERE ";
                lcSqlstring += "p.ACCOUNTID = a.ACCOUNTID ";
                lcSqlstring += "AND p.branch_code = b.branch_code ";
                lcSqlstring += "AND p.introducercode = c.code (+)";
                lcSqlstring += "AND a.POLICYTYPEID = f.POLICYTYPEID ";
                lcSqlstring += " AND nvl(c.branch_code,'-') = b.branch_code(+)" + " AND TRIM(UPPER(a.NAME_OF_THE_BENEFICIARY))  IN (" + lcClientlist + ")";
                lcSqlstring += "AND P.ACCOUNTINGDATE IS NOT NULL ";
                lcSqlstring += "AND p.TAKENCASE <> 'NONE' ";
                lcSqlstring += ")";
                lcSqlstring += ")";
                // The adapter is stored on the shared object so the finally block can dispose it
                // whatever happens.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstring, loLdcommon.gcConn);
                // The client list appears in both branches; binding by name lets one set of
                // parameters fill both occurrences, where positional binding would need a value
                // for each placeholder in order.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                loLdcommon.moDataadapter.SelectCommand.Parameters.AddRange(laClientparams.ToArray());
                DataTable loData = new DataTable();
                // Fill leaves the connection open here because it was already open when called.
                loLdcommon.moDataadapter.Fill(loData);

                // Closed on the success path; the finally block then disposes it anyway.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                loLdcommon.gcErrormessage = "success";
                // Cleared only on success, so after a failure the variable still holds the SQL for
                // the log.
                lcSqlstring = null;
                return loData;
            }
            catch (Exception lo_Err)
            {
                string lcLineno = string.Empty;
                // Without RegexOptions.Multiline the $ anchors at the end of the whole trace, so
                // the number taken comes from the last frame listed, this method's own; it stays
                // empty when the trace carries no line information.
                if (System.Text.RegularExpressions.Regex.IsMatch(lo_Err.StackTrace, @":line (\d+)$"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(lo_Err.StackTrace, @":line (\d+)$").Index > 0)
                    {
                        lcLineno = System.Text.RegularExpressions.Regex.Match(lo_Err.StackTrace, @":line (\d+)$").Groups[1].Value;
                    }
                }
                // GetCurrentMethod reports this method's name because the catch block is part of
                // it.
                loLdcommon.gcErrormessage = "Module:" + lo_Err.Message + Environment.NewLine + "Procedure Name : " + MethodBase.GetCurrentMethod().Name + " at line no " + lcLineno;
                // The logged SQL is the full query when the failure came from Fill, or empty when
                // it came before the query was built.
                loLdcommon.WriteToErrorLog("T400CNAME", lo_Err.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "240", lcSqlstring);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
                // Runs after every return, including the validation returns; the ?. skips disposal
                // when no adapter is set.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                // The shared connection is disposed and set to null on every path, success
                // included, so the caller's ldclasslibrary object needs a new open connection
                // before the next call.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }

    }
}
