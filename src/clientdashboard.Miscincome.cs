using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;

namespace clientdashboard
{
        public partial class clientdashboard : BLL.BllDisposable
        {
                //MISC INCOME SUMMARY-----------------------------------------------------------------
                /****************************************************************************************************/
                //Misc Income's Trx Type : 004, 024, 034, 044, 054, 124
                /****************************************************************************************************/
                public DataTable Miscincome(string tcBackend, string tcClientfilter, DateTime tdStartdate, DateTime tdEnddate, Ldcommon.ldclasslibrary loLdcommon, string tcFirmFilter)
                {
                        string lcSqlstatement = string.Empty;                                           //Empty string for sql statement to be used with
                        string lcFirmNoFilter = string.Empty;                                         //To store firmno filter conditions

                        try
                        {
                                //MUST HAVE: Add BLL.dll to references
                                //IMPORTANT check db connection to make sure its open for use in the process - if not stop process
                                if (loLdcommon.gcConn.State != ConnectionState.Open)
                                {
                                        loLdcommon.gcErrormessage = "Invalid Connection!";
                                        return default;
                                }

                                //IMPORTANT check machine specification (based on OS and user windows login)
                                //Only Agents with 64 bit OS and log on with 64bit window login are allowed to run anything in internet filer
                                //If its ticked as 32 bit, process will not be stop as 32 bit users did not come in picture in this module
                                if (Environment.Is64BitOperatingSystem)
                                {
                                        if (!Environment.Is64BitProcess)
                                        {
                                                loLdcommon.gcErrormessage = "Please change your THICK CLIENT from 32-bit to 64-bit..." + "IF YOU CONTINUE TO SEE THIS WARNING MESSAGE, PLEASE CONTACT YOUR NETWORK/INTERNET ADMINISTRATOR.";
                                                if (loLdcommon.gcConn.State == ConnectionState.Open)
                                                {
                                                        loLdcommon.gcConn.Close();
                                                }

                                                return default;
                                        }
                                }

                                //IF REPORT FILTERS ARE EMPTY RETURN WARNING MESSAGE
                                if (string.IsNullOrEmpty(tcClientfilter))
                                {
                                        loLdcommon.gcErrormessage = "PLEASE SELECT CLIENT CODE...";
                                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                                        {
                                                loLdcommon.gcConn.Close();
                                        }

                                        return default;
                                }

                                string lcSubFilter = "";                           //To store subbranch condition
                                string lcRebateFilter = "";                 //To store Rebate condition
                                List<OracleParameter> loParameters = new List<OracleParameter>();     //Bind values for the sql statement

                                //Report type
                                //0. Client wise i.e. 333/0008172 checks if for-client filter is empty or not
                                //1. Family wise i.e. All agents family of (00000) SPP checks if family is empty or not
                                //2. Dealer wise i.e. All agents under (5056 | 5087) checks if dealer is empty or not

                                //3. Added later SUb family wise i.e. All agents under + all Team leaders of (1161) ST
                                //4. Added later Curr Dealer Wise
                                //5. Added later Cross Dealer Wise

                                //IF client report is client/ all family / dealer / Team leader / Introducer 
                                //Check if logged in user branch is A0 (HQ) stored in N table to see what they can see
                                if (loLdcommon.gcBranchid.Substring(0, 1) == "A")
                                {
                                        if (loLdcommon.gcBranchid != "A0")
                                        {
                                                //If you are subbranch HO, your users can see more than one subbranch!!!

                                                //Check if subbranch HO flag = 1, unless will this report be empty!! dekat table cmr1player n6 column nsubho
                                                if (loLdcommon.gnSubho == 1)
                                                {
                                                        int ln;

                                                        //IMPORTANT: Check number of characters that can hold in array is not 75 (255=10)x(2=11)-4(noted).(With the assumption of 10 sub branches per user with 2 characters each) 
                                                        //gais = Display Subbranch cols

                                                        //IMPORTANT RESTRICT MORE THAN 75 SUBBRANCHES
                                                        //IF SUBHO CONIDTION IS NOT MORE THAN 75 AND USER IS NOT IMPLEMENTING INDIVIDUAL LOGIN CONCEPT
                                                        if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                                                        {
                                                                lcSubFilter = " AND (";

                                                                //Loop all array values to check if match exists in source data
                                                                //cmr1ctrl n21 column
                                                                for (ln = 0; ln <= loLdcommon.gaSubbranchho.Length - 1; ln++)
                                                                {
                                                                        //Concatenate all subover subbranch codes in filter
                                                                        lcSubFilter += "f.SUBOFSUBBRANCHHO = :pSubho" + ln;
                                                                        loParameters.Add(new OracleParameter("pSubho" + ln, loLdcommon.gaSubbranchho[ln]));

                                                                        //If last value which is usually ""
                                                                        //- minus 1 must have a sub branch code/ multiple sub branch code. 
                                                                        //You are getting the next character after the current character. add at the end of 
                                                                        //The OR must be added if there are multiple subbranch codes for the authorised user
                                                                        //It should stop as the next character (which will have no subbranch code so thus meaning its the end of subbranch codes against authorised firm)

                                                                        //MANUALLY SET OR AS CONCATENATION STRING
                                                                        if (ln + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                                                        {
                                                                                if (loLdcommon.gaSubbranchho[ln + 1].Trim() != string.Empty)
                                                                                {
                                                                                        lcSubFilter += " OR ";
                                                                                }
                                                                                else
                                                                                {
                                                                                        break;
                                                                                }
                                                                        }
                                                                }
                                                                lcSubFilter += ")";

                                                                //IF IS A FAMILY REPORT
                                                                //OR IF IS A DEALER REPORT 
                                                                //OR IF IS A TEAM LEADER REPORT
                                                                //OR IF IS A INTRODUCER REPORT
                                                                //OR IF IS A RELATIONSHIP REPORT
                                                                //OR IF IS A CURRENT DEALER REPORT
                                                                //OR IF IS A CROSS DEALER REPORT
                                                                if (loLdcommon.gnFamilyfilter == 1 ||
                                                                loLdcommon.gnSubFamilyfilter == 1 ||
                                                                loLdcommon.gnDealerfilter == 1 ||
                                                                loLdcommon.gnTeamleaderfilter == 1 ||
                                                                loLdcommon.gnIntroducerfilter == 1 ||
                                                                loLdcommon.gnRelationshipfilter == 1 ||
                                                                loLdcommon.gnCurDealerfilter == 1 ||
                                                                loLdcommon.gnCrossdealerfilter == 1
                                                                )
                                                                {
                                                                        //AND SF,STL,DL,or IL CODE IN

                                                                        lcRebateFilter += " AND (";

                                                                        //Direct code used for Family, subfamily & dealer
                                                                        //Array used for ST, CL , RL & IL
                                                                        for (ln = 0; ln <= loLdcommon.gaSubbranchcode.Length - 1; ln++)
                                                                        {
                                                                                //IF FAMILY wise FILTER 
                                                                                if (loLdcommon.gnFamilyfilter == 1)
                                                                                {
                                                                                        lcRebateFilter += "f.subofsupervisorofdealer = '" + loLdcommon.gaSubbranchcode[ln] + "'";
                                                                                }
                                                                                //ELSE IF SUBFAMILY wise FILTER 
                                                                                else if (loLdcommon.gnSubFamilyfilter == 1)
                                                                                {
                                                                                        lcRebateFilter += "f.subofdealer = '" + loLdcommon.gaSubbranchcode[ln] + "'";
                                                                                }
                                                                                //ELSE IF DEALER wise FILTER 
                                                                                else if (loLdcommon.gnDealerfilter == 1)
                                                                                {
                                                                                        lcRebateFilter += "f.dealerrebatecode = '" + loLdcommon.gaSubbranchcode[ln] + "'";
                                                                                }

                                                                                //CURR DEALER --> NEW
                                                                                else if (loLdcommon.gnCurDealerfilter == 1)
                                                                                {
                                                                                        lcRebateFilter += "f.currdealerrebatecode = '" + loLdcommon.gaSubbranchcode[ln] + "'";
                                                                                }

                                                                                //CROSS DEALER --> NEW
                                                                                else if (loLdcommon.gnCrossdealerfilter == 1)
                                                                                {
                                                                                        lcRebateFilter += "f.dealerrebatecode = '" + loLdcommon.gaSubbranchcode[ln] + "' or upper(f.DIBOOTCAMP) = '" + loLdcommon.gaSubbranchcode[ln] + "'";
                                                                                }

                                                                                //ELSE IF TEAM LEADER wise FILTER 
                                                                                else if (loLdcommon.gnTeamleaderfilter == 1)
                                                                                {
                                                                                        lcRebateFilter += "f.subofteamleader = '" + loLdcommon.gaSubbranchcode[ln] + "'";
                                                                                }
                                                                                //ELSE IF INTRO wise FILTER 
                                                                                else if (loLdcommon.gnIntroducerfilter == 1)
                                                                                {
                                                                                        lcRebateFilter += "f.subofintroducer = '" + loLdcommon.gaSubbranchcode[ln] + "'";
                                                                                }
                                                                                //ELSE IF CAWANGAN (CL) wise FILTER (RELATIONSHIP)
                                                                                else
                                                                                {
                                                                                        lcRebateFilter += "f.subcawangan = '" + loLdcommon.gaSubbranchcode[ln] + "'";
                                                                                }

                                                                                if (ln + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                                                                {
                                                                                        if (loLdcommon.gaSubbranchcode[ln + 1].Trim() != string.Empty)
                                                                                        {
                                                                                                lcRebateFilter += " OR ";
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                                break;
                                                                                        }
                                                                                }
                                                                        }
                                                                        lcRebateFilter += ")";
                                                                }
                                                        }
                                                        else
                                                        {
                                                                //IMPLEMENT INDIVIDUAL LOGIN CONCEPT
                                                                //Firm has exceed 75 sub branch codes!!!
                                                                //Hence implement below logic:
                                                                //Check if firm is NOT tagged as 'I' for Individual Login in cmr1play column mbindividuallogin
                                                                //Check if in repagecom column nsubho which is value 1 in cmr1play column nsubho
                                                                //Simply tagged user login type as I only sia.

                                                                //SAR --> Individual
                                                                lcSubFilter = " AND (";
                                                                lcSubFilter = lcSubFilter + "(FIRMNO=:pSubFirmno AND USERID=:pUserid";
                                                                loParameters.Add(new OracleParameter("pSubFirmno", loLdcommon.gcFirmnumber));
                                                                loParameters.Add(new OracleParameter("pUserid", loLdcommon.gcUserid));
                                                                lcSubFilter += ")) ";
                                                        }


                                                }
                                                else
                                                {
                                                        //You are individual branch user
                                                        //You cant see other subbranch HO subbranch users code trx !!!
                                                        lcSubFilter = " AND (f.SUBOFSUBBRANCH = :pBranchcode)";
                                                        loParameters.Add(new OracleParameter("pBranchcode", loLdcommon.gcBranchcode));
                                                }
                                        }
                                }

                                //IF IS NOT CLIENT WISE FILTER ADD NEW FLAG FILTERING METHOD
                                //USING FIRMNO USER CAN SELECT MORE THAN ONE FIRM TO SEE ... 
                                if (!string.IsNullOrEmpty(tcFirmFilter))
                                {
                                        lcFirmNoFilter = lcFirmNoFilter + " AND (rc.FIRMNO in " + BuildFirmNoList(tcFirmFilter, loParameters) + ")";
                                }
                                else
                                {
                                        lcFirmNoFilter = lcFirmNoFilter + " AND rc.FIRMNO=:pFirmno";
                                        loParameters.Add(new OracleParameter("pFirmno", loLdcommon.gcFirmnumber));
                                }

                                //This sql string uses column name stated as abbreviation or allias name to prevent ambigiutiy in sql statement
                                //Bypasses the real table name used by dotnet

                                //Store the whole complete SQL statement into a null string variable as the reference SQL statement 
                                //To be use for the query portion comes under main SQL select statement

                                lcSqlstatement = string.Empty;

                                //Get all Misc income's client trxno where Trxdate between input params 
                                //Misc income's Trx Type : 004, 024, 034, 044, 054, 124
                                lcSqlstatement = " SELECT rc.ClientTrxnoMI, rc.STARTDATE, rc.EndDate, rc.NBRANCHMining, rc.cIbSeqNo From cmr1cekcmb rc ";
                                lcSqlstatement += " Left Join initconnect.c_payor rp on rc.firmno = rp.firmno and rc.clientcode = rp.ClientCode ";
                                lcSqlstatement += " left join  initconnect.c_agent f on rp.firmno = f.firmno and rp.parentcode = f.agtcode ";
                                lcSqlstatement += " left join initconnect.c_agent sf on rp.firmno = sf.firmno and rp.parentcode = sf.agtcode ";
                                lcSqlstatement += " left join initconnect.c_agent d on rp.firmno = d.firmno and f.subofdealer = d.agtcode ";
                                lcSqlstatement += " left join initconnect.c_agent cd on rp.firmno = cd.firmno and rp.parentcode = cd.agtcode ";
                                lcSqlstatement += " left join initconnect.c_agent cdd on rp.firmno = cdd.firmno and cd.subofdealer = cdd.agtcode and nvl(length(CDD.SUBOFDEALER),0) <> '6' ";
                                lcSqlstatement += " left join initconnect.c_agent g on rp.firmno = g.firmno and g.subofcawangan = g.agtcode ";
                                lcSqlstatement += " left join initconnect.c_agent p on SUBSTR (rc.clientcode, 1, 3) = p.agtcode ";
                                lcSqlstatement += " Left Join initconnect.c_agent st on rp.firmno = st.firmno and g.subofteamleader = st.agtcode ";
                                lcSqlstatement += " Left join initconnect.c_agent gm on st.firmno = gm.firmno and substr (g.group_cd, 4, 3) = gm.agtcode ";
                                lcSqlstatement += " Left Join initconnect.c_agent ds on rp.firmno = ds.firmno and rp.parentcode = ds.agtcode ";
                                lcSqlstatement += " Left join initconnect.c_agent ds2 on rp.firmno = ds2.firmno and rp.clientcode = ds2.agtcode ";
                                lcSqlstatement += " Left Join initconnect.c_agent ds3 on rp.firmno = ds3.firmno and ds2.subofdealer = ds3.agtcode ";
                                lcSqlstatement += " WHERE rp.agenttype ='CA' ";
                                lcSqlstatement += " AND rc.status = 'PO' AND rc.sctrxtype = 'MI' ";
                                lcSqlstatement = lcSqlstatement + " " + lcFirmNoFilter + " ";
                                lcSqlstatement = lcSqlstatement + " AND rc.clientcode = :pClientfilter";
                                loParameters.Add(new OracleParameter("pClientfilter", tcClientfilter));
                                lcSqlstatement = lcSqlstatement + " AND trunc(rc.startdate) Between To_date('" + tdStartdate.ToString("dd/MM/yyyy") + "','DD/MM/YYYY')";
                                lcSqlstatement = lcSqlstatement + " And To_date('" + tdEnddate.ToString("dd/MM/yyyy") + "','DD/MM/YYYY')" + lcSubFilter + lcRebateFilter;
                                lcSqlstatement += " AND(trxtype='034' or trxtype='004' or trxtype='054' or trxtype='044' or trxtype='124' or TRXTYPE='024' ) ";
                                lcSqlstatement = lcSqlstatement + "AND rc.yearno in (" + loLdcommon.gnFinancialyear.ToString() + " ";
                                lcSqlstatement = lcSqlstatement + "," + loLdcommon.gnFinancialyear.ToString() + " ";

                                //The archive branch takes the same conditions; the parenthesis after them ends its year list
                                string lcWhereclause = lcSqlstatement.Substring(lcSqlstatement.IndexOf(" WHERE "));
                                lcSqlstatement += ") Union All ";
                                lcSqlstatement += " SELECT rc.ClientTrxno, rC.STARTDATE, rC.EndDate, rC.NBRANCHMining, rc.cIbSeqNo From cmr1cekcmb_rep rc ";
                                lcSqlstatement += " Left Join initconnect.c_payor rp on rc.firmno = rp.firmno and rc.clientcode = rp.ClientCode ";
                                lcSqlstatement += " left join  initconnect.c_agent f on rp.firmno = f.firmno and rp.parentcode = f.agtcode ";
                                lcSqlstatement += " left join initconnect.c_agent sf on rp.firmno = sf.firmno and rp.parentcode = sf.agtcode ";
                                lcSqlstatement += " left join initconnect.c_agent d on rp.firmno = d.firmno and f.subofdealer = d.agtcode ";
                                lcSqlstatement += " left join initconnect.c_agent cd on rp.firmno = cd.firmno and rp.parentcode = cd.agtcode ";
                                lcSqlstatement += " left join initconnect.c_agent cdd on rp.firmno = cdd.firmno and cd.subofdealer = cdd.agtcode and nvl(length(CDD.SUBOFDEALER),0) <> '6' ";
                                lcSqlstatement += " left join initconnect.c_agent g on rp.firmno = g.firmno and g.subofcawangan = g.agtcode ";
                                lcSqlstatement += " left join initconnect.c_agent p on SUBSTR (rc.clientcode, 1, 3) = p.agtcode ";
                                lcSqlstatement += " Left Join initconnect.c_agent st on rp.firmno = st.firmno and g.subofteamleader = st.agtcode ";
                                lcSqlstatement += " Left join initconnect.c_agent gm on st.firmno = gm.firmno and substr (g.group_cd, 4, 3) = gm.agtcode ";
                                lcSqlstatement += " Left Join initconnect.c_agent ds on rp.firmno = ds.firmno and rp.parentcode = ds.agtcode ";
                                lcSqlstatement += " Left join initconnect.c_agent ds2 on rp.firmno = ds2.firmno and rp.clientcode = ds2.agtcode ";
                                lcSqlstatement += " Left Join initconnect.c_agent ds3 on rp.firmno = ds3.firmno and ds2.subofdealer = ds3.agtcode ";

                                lcSqlstatement += lcWhereclause;
                                lcSqlstatement += " )";

                                //Create instance of oracledataadpater using sql string and global db connection object 
                                //to execute sql statement against DB
                                OracleCommand loCommand = new OracleCommand(lcSqlstatement, loLdcommon.gcConn);
                                loCommand.BindByName = true;
                                loCommand.Parameters.AddRange(loParameters.ToArray());
                                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);

                                //Create instance of data table object 
                                DataTable loDatatable = new DataTable();

                                //Populate the data table object with data reader returns based on the query output result
                                loLdcommon.moDataadapter.Fill(loDatatable);

                                //Close connection after done. Troubleshooting as well to free up connection!!
                                if (loLdcommon.gcConn.State == ConnectionState.Open)
                                {
                                        loLdcommon.gcConn.Close();
                                }

                                //Dispose SQL
                                lcSqlstatement = null;

                                //Global variable single quote to denote error not found
                                loLdcommon.gcErrormessage = ""; // Empty

                                //Return datatable
                                return loDatatable;
                        }
                        catch (Exception loEx)
                        {
                                //Handling the exception that has caught
                                //If Classname method or overriden method is found in stack trace, get the substring that begins 6 charcaters after
                                string lcOverridenmethod = string.Empty;
                                if (Regex.IsMatch(loEx.StackTrace, @"(auto[a-z0-9]{1,20})(g__)[A-Za-z0-9_$]{1,40}(\|[0-9]{1,20}_[0-9]{0,20})"))
                                {
                                        if (Regex.Match(loEx.StackTrace, @"(auto[a-z0-9]{1,20})(g__)[A-Za-z0-9_$]{1,40}(\|[0-9]{1,20}_[0-9]{0,20})").Index > 0)
                                        {
                                                lcOverridenmethod = loEx.StackTrace.Substring(loEx.StackTrace.IndexOf("to", 0) + 6);
                                        }
                                }

                                //Set error message with base exception message pre pended to Class name and Method name and inner exception handling by calling classname
                                loLdcommon.gcErrormessage = @"Internal Exception: " + loEx.Message + Environment.NewLine + @"Class: " + System.Reflection.MethodBase.GetCurrentMethod().Name + @"    Overriden Method: " + lcOverridenmethod;

                                //Log error using writeToerrorlog subroutine
                                //Frequent apps can use this without having to add error logging dependancy as the code is within the dll
                                //Never write error log in finally section
                                loLdcommon.WriteToErrorLog("Misc Income Summary (sy) - 004,024,034,044,054,124", loEx.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, string.Empty, lcSqlstatement);

                                //Close connection after done. Troubleshooting as well to free up connection!!
                                if (loLdcommon.gcConn.State == ConnectionState.Open)
                                {
                                        loLdcommon.gcConn.Close();
                                }

                                return default;
                        }

                        finally
                        {
                                //Dispose data adapter, its command and connection
                                loLdcommon.moDataadapter?.SelectCommand?.Dispose();
                                loLdcommon.moDataadapter?.Dispose();
                                loLdcommon.moDataadapter = null;
                                loLdcommon.gcConn.Dispose();
                                loLdcommon.gcConn = null;
                        }
                }

                //Turns a firm list such as [a,b) or ['a','b') into a bound IN list
                private static string BuildFirmNoList(string tcFirmFilter, List<OracleParameter> loParameters)
                {
                        string[] laFirms = tcFirmFilter.Trim().TrimStart('[', '(').TrimEnd(')', ']').Split(',');
                        List<string> laNames = new List<string>();
                        for (int ln = 0; ln < laFirms.Length; ln++)
                        {
                                string lcFirm = laFirms[ln].Trim().Trim('\'').Trim();
                                if (lcFirm.Length == 0)
                                {
                                        continue;
                                }
                                string lcName = "pFirmList" + ln;
                                laNames.Add(":" + lcName);
                                loParameters.Add(new OracleParameter(lcName, lcFirm));
                        }
                        return "(" + string.Join(",", laNames) + ")";
                }
        }
}
