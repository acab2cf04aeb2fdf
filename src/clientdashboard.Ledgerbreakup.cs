/*
 * Loads one client's ledger breakup for a date range as a DataSet with two tables:
 * "TransactionDetails" from one query and "Holdingdetails" from a second, UNION ALL query. Both
 * statements share a select tail built once, plus firm, branch and client conditions whose values
 * go into one dictionary of bind values that CreateAdapter binds by name. The caller must set an
 * open gcConn and the branch, firm, user and year fields on ldclasslibrary first. The finally
 * block disposes and clears both gcConn and moDataadapter on every exit, so each call needs a
 * fresh connection.
 */
using BLL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Oracle.ManagedDataAccess.Client;
using Ldcommon;
using System.Reflection;
using System.Text.RegularExpressions;

namespace clientdashboard
{
  public partial class clientdashboard : BllDisposable
  {

    /// <summary>
    /// Returns null with gcErrormessage set when the connection is not open, when a 32-bit process
    /// runs on a 64-bit OS, when the client filter is empty, or when any step throws; otherwise it
    /// returns both tables.
    /// </summary>
    public DataSet Ledgerbreakup(string tcBackend, string tcClientfilter, DateTime tdStartdate, DateTime tdEnddate, ldclasslibrary loLdcommon,string tcFirmFilter)
    {
            // Declared outside the try so that the catch block can log whichever statement was
            // being built or run when the failure happened.
            string lcSelectSql = string.Empty;
            try
            {
                // Even this early return passes through the finally block, which disposes the
                // connection and sets gcConn to null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Connection opening failed ! Please try again ! If it persists contact Administrator.";
                    return null;
                }

                // Only a 32-bit process on a 64-bit OS is stopped; on a 32-bit OS this check lets
                // the call through.
                if(Environment.Is64BitOperatingSystem)
                {
                    if(!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "msug23Mfku1s8ni3ef/yxcfh87aQbnmjgu8ughjKJHdfg==";
                        if(loLdcommon.gcConn.State == ConnectionState.Open)
                        {loLdcommon.gcConn.Close();}
                         
                        return null;
                    }
                }

                if (string.IsNullOrEmpty(tcClientfilter))
                {
                    loLdcommon.gcErrormessage = "Please select any client to proceed further.";
                    if(loLdcommon.gcConn.State == ConnectionState.Open)
                    {loLdcommon.gcConn.Close();}
                    return null;
                }

                string lcTranwhereClause = string.Empty;
                string lcItranwhereClause = string.Empty;
                string lcCondition = "";
                // Keys are parameter names without the colon; each one must match a :name written
                // into the SQL. Assigning by indexer overwrites, so "firmnumber", which can be set
                // both here in the branch block and in the firm block, binds once with the same
                // value.
                Dictionary<string, string> loBindvalues = new Dictionary<string, string>();
                loBindvalues["clientfilter"] = tcClientfilter;

                // A branch condition is added only for branch ids starting with "H" other than
                // "H9999"; any other id gets no branch restriction. A null or empty gcBranchid
                // throws here and ends in the catch path.
                if(loLdcommon.gcBranchid.Substring(0,1) == "H")
                {
                    if(loLdcommon.gcBranchid != "H9999")
                    {
                        if(loLdcommon.gnSubho == 1)
                        {
                            int lnI;
                            // With up to 75 sub-branches, or with individual login, each
                            // sub-branch is bound as its own variable; otherwise the branches come
                            // from a unit_mast subquery for this firm and user.
                            if(loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                lcCondition = lcCondition + " and apptran.BRANCH_CD in (";
                                // The list ends at the first blank entry. Example: {"B1","B2"," "}
                                // gives ":subbranch0," at index 0, then at index 1 the next entry
                                // is blank, so ")" is added and the loop breaks, leaving " and
                                // apptran.BRANCH_CD in (:subbranch0,:subbranch1)". When the last
                                // entry is reached, the else branch closes the list.
                                for(lnI = 0;lnI <= loLdcommon.gaSubbranchho.Length-1; lnI++)
                                {
                                    lcCondition = lcCondition + ":subbranch" + lnI;
                                    // The bind value is added before the next-entry check, so each
                                    // placeholder just written always has a value, including a
                                    // blank first entry.
                                    loBindvalues["subbranch" + lnI] = loLdcommon.gaSubbranchho[lnI];
                                            
                                    if(lnI + 1 <= loLdcommon.gaSubbranchho.Length-1)
                                    {
                                        if(loLdcommon.gaSubbranchho[lnI+1].Trim() != string.Empty)
                                        {lcCondition = lcCondition + ",";}
                                        else
                                        {lcCondition = lcCondition + ")";break;}
                                    }
                                    else
                                    {lcCondition = lcCondition + ")";}
                                }
                            }
                            else
                            {
                                lcCondition = " and apptran.branch_cd in (";
                                lcCondition = lcCondition + "select distinct unit_cd from unit_mast where firm_number = :firmnumber and user_id = :userid";
                                loBindvalues["firmnumber"] = loLdcommon.gcFirmnumber;
                                loBindvalues["userid"] = loLdcommon.gcUserid;
                                lcCondition = lcCondition + ")";
                            }
                        }
                        else
                        {
                            lcCondition = " and apptran.branch_cd = :branchcode";
                            loBindvalues["branchcode"] = loLdcommon.gcBranchcode;
                        }
                    }
                }

                // The firm filter is split on commas with no trimming, so "F01,F02" becomes " and
                // apptran.firm_cd in (:firm0,:firm1)" and each piece binds exactly as written,
                // spaces included.
                if(!string.IsNullOrEmpty(tcFirmFilter))
                {
                    string[] laFirms = tcFirmFilter.Split(',');
                    lcTranwhereClause = lcTranwhereClause + " and apptran.firm_cd in (";
                    for(int lnFirm = 0; lnFirm < laFirms.Length; lnFirm++)
                    {
                        lcTranwhereClause = lcTranwhereClause + (lnFirm > 0 ? "," : "") + ":firm" + lnFirm;
                        loBindvalues["firm" + lnFirm] = laFirms[lnFirm];
                    }
                    lcTranwhereClause = lcTranwhereClause + ")";
                }
                else
                {
                    lcTranwhereClause = lcTranwhereClause + " and apptran.firm_cd = :firmnumber";
                    loBindvalues["firmnumber"] = loLdcommon.gcFirmnumber;
                }
                                    
                // The end date as a yyyyMMdd number, for example 31 March 2024 gives 20240331,
                // which the SQL turns back into a date to flag rows on or before it as Currentyear
                // 'Y'.
                int lnFinyearenddate = Convert.ToInt32(tdEnddate.ToString("yyyyMMdd"));

                // The shared part of both statements: the select columns after the first, FROM,
                // joins and base WHERE. It ends inside the WHERE clause, so each statement appends
                // further "and" conditions after it.
                string lcCommonSql = string.Empty;
                lcCommonSql = lcCommonSql + "       ,clientmaster.CM_SHORT_NAME AS LedgerName     ";
                lcCommonSql = lcCommonSql + "       ,clientmaster.CM_SUB_CD     AS GroupCode      ";
                lcCommonSql = lcCommonSql + "       ,GroupName.Name             AS GroupName      ";
                lcCommonSql = lcCommonSql + "       ,clientmaster.APPEND_CD     AS SubGroupCode   ";
                lcCommonSql = lcCommonSql + "       ,";
                lcCommonSql = lcCommonSql + "SubGroupName.Name AS SubGroupName ";
                lcCommonSql = lcCommonSql + "       ,case when apptran.DOC_DATE <= to_date('" + lnFinyearenddate.ToString() + "','yyyymmdd') then 'Y' else 'N' end AS Currentyear ";
                lcCommonSql = lcCommonSql + "       ,apptran.BRANCH_CD          AS Branchcd       ";
                lcCommonSql = lcCommonSql + "       ,apptran.DOC_DATE           AS Trdate         ";
                lcCommonSql = lcCommonSql + "       ,apptran.DRCR_FLAG          AS Longshort      ";
                lcCommonSql = lcCommonSql + "       ,apptran.TRAN_DESC          AS TranDesc       ";
                lcCommonSql = lcCommonSql + " FROM clientmaster ";
                lcCommonSql = lcCommonSql + " INNER JOIN apptran ON apptran.FIRM_CD = clientmaster.FIRM_CD ";
                lcCommonSql = lcCommonSql + " AND apptran.CM_CD = clientmaster.CM_CD ";
                lcCommonSql = lcCommonSql + " LEFT OUTER JOIN scripmaster ON apptran.FIRM_CD = scripmaster.FIRM_CD AND apptran.ITEM_CD = scripmaster.ITEM_CD ";
                // GroupName joins the clientmaster rows whose append_cd is all zeros, matched on
                // CM_SUB_CD; SubGroupName joins rows with a non-zero cm_sub_cd, matched on the
                // ledger's APPEND_CD.
                lcCommonSql = lcCommonSql + " LEFT OUTER JOIN (SELECT FIRM_CD, CM_SUB_CD AS Code ";
                lcCommonSql = lcCommonSql + "       ,";
                lcCommonSql = lcCommonSql + "CM_SHORT_NAME AS Name ";
                lcCommonSql = lcCommonSql + " FROM clientmaster ";
                lcCommonSql = lcCommonSql + " WHERE ";
                lcCommonSql = lcCommonSql + "append_cd = '0000000000') GroupName ON GroupName.FIRM_CD = clientmaster.FIRM_CD AND GroupName.Code = clientmaster.CM_SUB_CD ";
                lcCommonSql = lcCommonSql + " LEFT OUTER JOIN (SELECT FIRM_CD, CM_SUB_CD AS Code ";
                lcCommonSql = lcCommonSql + "       ,APPEND_CD AS Parentcode ,";
                lcCommonSql = lcCommonSql + "CM_SHORT_NAME AS Name ";
                lcCommonSql = lcCommonSql + " FROM clientmaster ";
                lcCommonSql = lcCommonSql + " WHERE ";
                lcCommonSql = lcCommonSql + "cm_sub_cd != '0000000000') SubGroupName ON SubGroupName.FIRM_CD = clientmaster.FIRM_CD AND SubGroupName.Code = clientmaster.APPEND_CD ";
                lcCommonSql = lcCommonSql + " LEFT OUTER JOIN unit_mast ON apptran.UNIT_CD = unit_mast.UNIT_CD ";
                lcCommonSql = lcCommonSql + " WHERE clientmaster.CM_SUB_CD != '0000000000' ";
                lcCommonSql = lcCommonSql + " and apptran.DOC_DATE is not null ";
                lcCommonSql = lcCommonSql + " and apptran.CM_CD is not null ";
                        
                lcSelectSql = string.Empty;
                // Transaction rows: this client, the firm and branch conditions, the financial
                // year and date range, excluding opening-balance ('OB') rows and reversed rows,
                // where a null REVERSAL_FLAG counts as 'N'.
                lcSelectSql = "select clientmaster.CM_CD AS LedgerCode ";
                lcSelectSql = lcSelectSql + lcCommonSql;
                lcSelectSql = lcSelectSql + lcTranwhereClause;
                lcSelectSql = lcSelectSql + " and clientmaster.CM_CD = :clientfilter";
                lcSelectSql = lcSelectSql + " and apptran.FINYEAR = " + loLdcommon.gnFinancialyear.ToString();
                // Dates are written with the invariant culture so that the dd/MM/yyyy text always
                // matches the to_date mask, whatever the thread culture.
                lcSelectSql = lcSelectSql + " and apptran.DOC_DATE between to_date('" + tdStartdate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + "','dd/mm/yyyy') ";
                lcSelectSql = lcSelectSql + " and to_date('" + tdEnddate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + "','dd/mm/yyyy') " + lcCondition;
                lcSelectSql = lcSelectSql + " and nvl(apptran.REVERSAL_FLAG,'N') != 'Y' ";
                lcSelectSql = lcSelectSql + " and apptran.DOC_TYPE != 'OB' ";
                lcSelectSql = lcSelectSql + " and clientmaster.CM_OUT_DATE is null ";
                lcSelectSql = lcSelectSql + " and apptran.DOC_STAGEID is not null ";
                        
                // Both statements use the same bind dictionary, since both name :clientfilter and
                // the same firm and branch placeholders.
                loLdcommon.moDataadapter = CreateAdapter(lcSelectSql, loLdcommon, loBindvalues);
                DataTable loDatatable = new DataTable();
                DataSet loDataset = new DataSet();

                loLdcommon.moDataadapter.Fill(loDatatable);
                loDatatable.TableName = "TransactionDetails";
                loDataset.Tables.Add(loDatatable);

                lcSelectSql = string.Empty;
                // Holding rows come from two branches joined by UNION ALL: opening-balance rows
                // with a non-zero QUANTITY, and other rows with a non-zero BAL_QTY. Both need
                // ITEM_CD and BAL_QTY to be non-null. DISTINCT applies within each branch, while
                // UNION ALL keeps rows found by both.
                lcSelectSql = "select distinct clientmaster.CM_CD AS LedgerCode ";
                lcSelectSql = lcSelectSql + lcCommonSql;
                lcSelectSql = lcSelectSql + " and apptran.ITEM_CD is not null ";
                lcSelectSql = lcSelectSql + " and apptran.DOC_TYPE = 'OB' " + lcItranwhereClause;
                lcSelectSql = lcSelectSql + " and apptran.QUANTITY != 0 ";
                lcSelectSql = lcSelectSql + " and clientmaster.CM_CD = :clientfilter";
                lcSelectSql = lcSelectSql + " " + lcTranwhereClause;
                lcSelectSql = lcSelectSql + " and apptran.FINYEAR = " + loLdcommon.gnFinancialyear.ToString();
                lcSelectSql = lcSelectSql + " and apptran.DOC_DATE between to_date('" + tdStartdate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + "','dd/mm/yyyy') ";
                lcSelectSql = lcSelectSql + " and to_date('" + tdEnddate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + "','dd/mm/yyyy') " + lcCondition;
                lcSelectSql = lcSelectSql + " and nvl(apptran.REVERSAL_FLAG,'N') != 'Y' ";
                lcSelectSql = lcSelectSql + " and apptran.BAL_QTY is not null ";
                lcSelectSql = lcSelectSql + " and clientmaster.CM_OUT_DATE is null ";
                lcSelectSql = lcSelectSql + " and apptran.DOC_STAGEID is not null ";
                lcSelectSql = lcSelectSql + " union all ";
                lcSelectSql = lcSelectSql + "select distinct clientmaster.CM_CD AS LedgerCode ";
                lcSelectSql = lcSelectSql + lcCommonSql;
                lcSelectSql = lcSelectSql + " and apptran.ITEM_CD is not null ";
                lcSelectSql = lcSelectSql + " and apptran.DOC_TYPE != 'OB' " + lcItranwhereClause;
                lcSelectSql = lcSelectSql + " and apptran.BAL_QTY != 0 ";
                lcSelectSql = lcSelectSql + " and clientmaster.CM_CD = :clientfilter";
                lcSelectSql = lcSelectSql + " " + lcTranwhereClause;
                lcSelectSql = lcSelectSql + " and apptran.FINYEAR = " + loLdcommon.gnFinancialyear.ToString();
                lcSelectSql = lcSelectSql + " and apptran.DOC_DATE between to_date('" + tdStartdate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + "','dd/mm/yyyy') ";
                lcSelectSql = lcSelectSql + " and to_date('" + tdEnddate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + "','dd/mm/yyyy') " + lcCondition;
                lcSelectSql = lcSelectSql + " and nvl(apptran.REVERSAL_FLAG,'N') != 'Y' ";
                lcSelectSql = lcSelectSql + " and apptran.BAL_QTY is not null ";
                lcSelectSql = lcSelectSql + " and clientmaster.CM_OUT_DATE is null ";
                lcSelectSql = lcSelectSql + " and apptran.DOC_STAGEID is not null ";

                // The first adapter and its command are disposed before being replaced, because
                // the finally block only disposes the adapter still held in moDataadapter.
                loLdcommon.moDataadapter.SelectCommand.Dispose();
                loLdcommon.moDataadapter.Dispose();
                loLdcommon.moDataadapter = CreateAdapter(lcSelectSql, loLdcommon, loBindvalues);
                DataTable loHoldingtable = new DataTable();
                               
                loLdcommon.moDataadapter.Fill(loHoldingtable);
                loHoldingtable.TableName = "Holdingdetails";
                loDataset.Tables.Add(loHoldingtable);

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                lcSelectSql = null;
                loLdcommon.gcErrormessage = "Saved successfully.";
                
                return loDataset;
            }
            catch (Exception ex)
            {
                String lcSourceLineno = string.Empty;
                if (Regex.IsMatch(ex.StackTrace, "line"))
                { if (Regex.Match(ex.StackTrace, "line").Index > 0) { lcSourceLineno = Regex.Match(ex.StackTrace, @"line (\d+)").Groups[1].Value; } }

                // The message joins the exception text, this method's name and the line number,
                // with fixed separator strings between them.
                loLdcommon.gcErrormessage = "Failed with Error: " + ex.Message +
                  Environment.NewLine + "msug23Mfkf32As23gH6MfgvMMfg==" + MethodBase.GetCurrentMethod().Name + "msug2S5vnP1rf/Au7xM2" + lcSourceLineno;


                // lcSelectSql holds whichever statement was last assigned, or is empty if the
                // failure came before the first query was built.
                loLdcommon.WriteToErrorLog("Dashboard-Clientfilter", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, string.Empty, lcSelectSql);
                
                // close the connection
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
                // Runs after every return, including the early ones, so the shared object never
                // keeps this call's adapter or connection.
                if (loLdcommon.moDataadapter != null)
                {
                    loLdcommon.moDataadapter.SelectCommand?.Dispose();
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

    /// <summary>
    /// Binds every dictionary entry by name as Varchar2, with null values sent as DBNull. Binding
    /// by name is needed because the dictionary order does not follow the placeholder order, and
    /// the holdings statement uses :clientfilter in both branches, which positional binding would
    /// need one parameter for at each use.
    /// </summary>
    private static OracleDataAdapter CreateAdapter(string tcSelectSql, ldclasslibrary loLdcommon, Dictionary<string, string> toBindvalues)
    {
        OracleCommand loCommand = new OracleCommand(tcSelectSql, loLdcommon.gcConn);
        loCommand.BindByName = true;
        foreach (KeyValuePair<string, string> loBind in toBindvalues)
        {
            loCommand.Parameters.Add(loBind.Key, OracleDbType.Varchar2).Value = (object)loBind.Value ?? DBNull.Value;
        }
        return new OracleDataAdapter(loCommand);
    }
  }
}
