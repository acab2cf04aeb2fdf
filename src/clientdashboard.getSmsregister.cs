/*
 * Reads SMS register entries sent between two dates for one firm and returns them as a DataTable,
 * newest first and then by client code. Each entry is joined with its client, template and
 * template-family details. The caller's ldclasslibrary object supplies the open connection and the
 * firm, user and branch context, and it receives status or error text in gcErrormessage.
 * Home-office logins add bound branch conditions, and may add policy-link conditions, ahead of the
 * firm and client-filter conditions. Every path, including the early returns, passes through the
 * finally block, which disposes the adapter and connection and sets gcConn to null, so each call
 * needs a freshly opened connection.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Oracle.ManagedDataAccess.Client;

namespace clientdashboard
{
    public partial class clientdashboard : BLL.BllDisposable
    {
        /// <summary>
        /// Returns null, with a message in gcErrormessage, in these cases: the connection is not
        /// open, a 32-bit process is running on a 64-bit OS, tcClientfilter is null or empty, or an
        /// exception is raised. Otherwise it returns the filled table, which can have zero rows.
        /// </summary>
        public DataTable getSmsregister(DateTime tdStartdate, DateTime tdEnddate,
              Ldcommon.ldclasslibrary loLdcommon, string tcClientfilter)
        {

            // Declared outside the try so the catch block can pass whatever SQL had been built so
            // far to the error log.
            string lcSqlstatement = string.Empty;
            try
            {
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {

                    loLdcommon.gcErrormessage = "CONNECTION NOT OPEN";
                    return null;
                }
                // Only a 32-bit process on a 64-bit OS is refused; a 64-bit process, or a 32-bit
                // process on a 32-bit OS, carries on.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "YOU ARE RUNNING THIS ON A 32 BIT PROCESS ON A 64 BIT OPERATING SYSTEM" +
                                                  " PLEASE DOWNLOAD THE CURRENT 32 BIT LAUNCHER SO YOU CAN ACCESS THIS SCREEN. PLEASE EMAIL" +
                                                  " support@vendor.example FOR THE DOWNLOAD LINK";

                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }

                        return null;
                    }
                }

                // The client filter is required because it becomes the final bracketed condition
                // of the WHERE clause.
                if (string.IsNullOrEmpty(tcClientfilter))
                {
                    loLdcommon.gcErrormessage = "NO CLIENT FILTER";

                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }



                    return null;
                }



                // Both fragments stay empty unless the login is a home-office one other than
                // "H---", so other logins get no branch restriction here. Parameters gathered in
                // laParameters are bound by name later, so their order in the list does not
                // matter.
                string lcBranchhosql = "";
                string lcBranchholinksql = "";
                List<OracleParameter> laParameters = new List<OracleParameter>();


                //Control the subbrach in the list
                if (loLdcommon.gcBranchid.Substring(0, 1) == "H") //must be home office
                {
                    if (loLdcommon.gcBranchid != "H---")   //not na user
                    {
                        if (loLdcommon.gnSubho == 1) //must be subbranch ho
                        {
                            int lnI;
                            // Up to 75 sub-branches, or any number for an individual login, are
                            // written as bind variables; larger lists fall back to the xowner
                            // subquery instead.
                            if ((loLdcommon.gaSubbranchho.Length <= 75) || (loLdcommon.gnIndividuallogin == 1))
                            {

                                lcBranchhosql = "   and xclient.branch in (";
                                // Example: gaSubbranchho {"B1","B2",""} adds :branchho0 and
                                // :branchho1 with a comma between them, then stops at the blank
                                // entry, giving "   and xclient.branch in ( :branchho0,
                                // :branchho1)".
                                for (lnI = 0; lnI <= loLdcommon.gaSubbranchho.Length - 1; lnI++)
                                {
                                    lcBranchhosql = lcBranchhosql + " :branchho" + lnI;
                                    laParameters.Add(new OracleParameter("branchho" + lnI, loLdcommon.gaSubbranchho[lnI]));

                                    // A separator is added only when a next entry exists and is
                                    // not blank; the first blank entry ends the list, so trailing
                                    // blank slots are ignored.
                                    if ((lnI + 1) <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[lnI + 1].Trim() != string.Empty)
                                        {
                                            lcBranchhosql += ",";
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }
                                lcBranchhosql += ")";

                                //links
                                if ((loLdcommon.gnFamilyfilter == 1) || (loLdcommon.gnSubFamilyfilter == 1) ||
                                    (loLdcommon.gnDealerfilter == 1) || (loLdcommon.gnTeamleaderfilter == 1) ||
                                    (loLdcommon.gnIntroducerfilter == 1) || (loLdcommon.gnRelationshipfilter == 1) ||
                                    (loLdcommon.gnCurDealerfilter == 1) || (loLdcommon.gnCrossdealerfilter == 1))
                                {
                                    // The first set flag, in the order tested below, chooses the
                                    // xpolicylink column. Each code in gaSubbranchcode is compared
                                    // with that column, and the comparisons are joined with or,
                                    // stopping at the first blank code. Example: codes {"D1","D2"}
                                    // with gnDealerfilter set give "   and ( xpolicylink.agentcode
                                    // = :subbranch0 or  xpolicylink.agentcode = :subbranch1)".
                                    lcBranchholinksql += "   and (";

                                    for (lnI = 0; lnI <= loLdcommon.gaSubbranchcode.Length - 1; lnI++)
                                    {
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcBranchholinksql = lcBranchholinksql + " xpolicylink.note = :subbranch" + lnI;
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcBranchholinksql = lcBranchholinksql + " xpolicylink.noteext = :subbranch" + lnI;
                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcBranchholinksql = lcBranchholinksql + " xpolicylink.agentcode = :subbranch" + lnI;
                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            lcBranchholinksql = lcBranchholinksql + " xpolicylink.curagentcode = :subbranch" + lnI;
                                        }
                                        else if (loLdcommon.gnCrossdealerfilter == 1)
                                        {
                                            // The cross-dealer case uses :subbranchN twice; name
                                            // binding lets the single parameter added below fill
                                            // both places.
                                            lcBranchholinksql = lcBranchholinksql + " xpolicylink.agentcode = :subbranch" + lnI + " and xpolicylink.curagentcode <> :subbranch" + lnI;
                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcBranchholinksql = lcBranchholinksql + " xpolicylink.teamleadercode = :subbranch" + lnI;
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcBranchholinksql = lcBranchholinksql + " xpolicylink.introducercode = :subbranch" + lnI;
                                        }
                                        else
                                        {
                                            lcBranchholinksql = lcBranchholinksql + " xpolicylink.relationshipmgrcode = :subbranch" + lnI;
                                        }
                                        laParameters.Add(new OracleParameter("subbranch" + lnI, loLdcommon.gaSubbranchcode[lnI]));

                                        if ((lnI + 1) <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[lnI + 1].Trim() != string.Empty)
                                            {
                                                lcBranchholinksql += " or ";
                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    lcBranchholinksql += ")";


                                }


                            }
                            else //no direct access to branch thru vn_branchho
                            {
                                // :firmnumber gets no parameter here; the firmnumber parameter
                                // added after the date conditions fills this placeholder too,
                                // because binding is by name.
                                lcBranchhosql = "   and xclient.branch in (select xowner.branch from xowner where ";
                                lcBranchhosql = lcBranchhosql + "xowner.firmnumber=:firmnumber" + " and xowner.useraccess=1 and xowner.owner=:userid" + " ";
                                laParameters.Add(new OracleParameter("userid", loLdcommon.gcUserid));
                                lcBranchhosql += ")  ";
                            }

                        }
                        else //not subbranch login
                        {
                            // A plain branch login is restricted to its own branch code.
                            lcBranchhosql = "   and xclient.branch=:branchcode" + " ";
                            laParameters.Add(new OracleParameter("branchcode", loLdcommon.gcBranchcode));
                        }

                    }
                }



                string lcWhereclause = string.Empty;

                // Keeps only clients whose sqldateset lies within 730 days of the database clock.
                // Semicolons are stripped from tcClientfilter, and the rest is inserted as one
                // bracketed condition. Because these tests are on xclient columns in the WHERE
                // clause, register rows with no matching client drop out even though xclient is
                // left joined.
                lcWhereclause = " and xclient.sqldateset>=sysdate-730 and (" + tcClientfilter.Replace(";", "") + ")";

                lcSqlstatement = string.Empty;
                // distinct removes rows that the joins repeat with identical values.
                lcSqlstatement = " select distinct xsmsregister.datesent,xsmsregister.clientcode,xclient.name,xsmsregister.providersmsregnumber,"; // 0,1
                lcSqlstatement += " xsmsregister.msgbody,xsmsregister.regdate,xsmsregister.regby,";//2,3,4
                lcSqlstatement += " xsmstemplate.name msgtemplate,xsmsregister.templatecode,xsmsregister.templatedesc,";//5,6,7
                lcSqlstatement += " xsmsregister.status,xsmsregister.reason,xsmsregister.sqldateset,"; //8,9,10
                lcSqlstatement += " xtemplatefamily.familytype,"; //11
                lcSqlstatement += " xsmsregister.servicedesc,"; //12
                lcSqlstatement += " xsmsregister.rev_userid,xsmsregister.rev_dateupdated,"; //13,14
                lcSqlstatement += " xclient.agent,xclient.serviceagent,xclient.branch";//15,16,17
                lcSqlstatement += " ,xsmsregister.mobilecode,xsmsregister.landcode"; //18,19
                lcSqlstatement += " ,xsmsregister.firmnumber" ;//20
                lcSqlstatement += " ,xsmsregister.payload" ;//21
                lcSqlstatement += " from xsmsregister ";//
                lcSqlstatement += " left join xclient on (xsmsregister.clientcode=xclient.code and xsmsregister.firmnumber=xclient.firmnumber) ";//
                lcSqlstatement += " left join xsmstemplate on (xsmsregister.templatecode=xsmstemplate.code and xsmsregister.firmnumber=xsmstemplate.firmnumber) ";//
                lcSqlstatement += " left join xtemplatefamily on (xsmsregister.templatecode=xtemplatefamily.templatecode and xsmsregister.service=xtemplatefamily.service and xsmsregister.firmnumber=xtemplatefamily.firmnumber) ";//
                // The start test compares the full timestamp with midnight of the start day. The
                // end test truncates datesent to its day, so a message sent late on the end day is
                // still included.
                lcSqlstatement = lcSqlstatement + " where xsmsregister.datesent>= to_date(" + "\'" + tdStartdate.ToString("dd/MM/yyyy") + "\'" + ",'dd/mm/yyyy')";//
                lcSqlstatement = lcSqlstatement + " and trunc(xsmsregister.datesent)<= to_date(" + "\'" + tdEnddate.ToString("dd/MM/yyyy") + "\'" + ",'dd/mm/yyyy')";//
                // Both fragments begin with " and", so they chain directly after the date
                // conditions; the link conditions come first.
                lcSqlstatement = lcSqlstatement + " " + lcBranchholinksql + lcBranchhosql;//
                lcSqlstatement = lcSqlstatement + " and xsmsregister.firmnumber=:firmnumber" + " ";//
                laParameters.Add(new OracleParameter("firmnumber", loLdcommon.gcFirmnumber));
                lcSqlstatement = lcSqlstatement + " " + lcWhereclause + " ";//
                lcSqlstatement += " order by xsmsregister.datesent desc";
                lcSqlstatement += ", xsmsregister.clientcode";

                // The adapter is stored on loLdcommon so the finally block can dispose of it on
                // every path.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstatement, loLdcommon.gcConn);//
                // Binding by name must be on before Fill; positional binding could not serve the
                // shared :firmnumber or a repeated :subbranchN from one parameter each.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                loLdcommon.moDataadapter.SelectCommand.Parameters.AddRange(laParameters.ToArray());
                DataTable loData = new DataTable();
                loLdcommon.moDataadapter.Fill(loData);

                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                

                
                lcSqlstatement = null;
                // gcErrormessage also carries the success status, so callers can read the row
                // count from it.
                loLdcommon.gcErrormessage = "RECORDS FOUND: " + loData.Rows.Count.ToString();

                return loData;
            }
            catch (Exception loError)
            {
                string lcSubcall = string.Empty;
                // When the pattern is found past the start of the stack trace, the text from six
                // characters after the match onward is appended to the message as the sub-call
                // detail; otherwise the detail stays empty.
                if (Regex.IsMatch(loError.StackTrace, "LD.TINA"))
                {
                    if (Regex.Match(loError.StackTrace, "LD.TINA").Index > 0)
                    {
                        lcSubcall = loError.StackTrace.Substring(Regex.Match(loError.StackTrace, "LD.TINA").Index + 6);
                    }
                }

                loLdcommon.gcErrormessage = "ERROR: " + loError.Message + Environment.NewLine + " In Module " + System.Reflection.MethodBase.GetCurrentMethod().Name + " SUBCALL" + lcSubcall;

                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // The log entry includes the SQL built before the failure, together with the firm,
                // user and login IP.
                loLdcommon.WriteToErrorLog("In Module getSmsregister", loError.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlstatement);
                return null;
            }
            finally
            {
                // Runs after every return, so even the early exits leave gcConn disposed and null.
                if (loLdcommon.moDataadapter != null)
                {
                    loLdcommon.moDataadapter.Dispose();
                }
                loLdcommon.moDataadapter = null;
                if (loLdcommon.gcConn != null)
                {
                    loLdcommon.gcConn.Dispose();
                }
                loLdcommon.gcConn = null;
            }
        }
    }
}
