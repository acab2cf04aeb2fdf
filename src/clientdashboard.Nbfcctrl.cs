/*
 * Builds and runs one Oracle query that returns a single client's balance, stock and pledge
 * figures as a DataTable for a dashboard. Nbfcctrl first checks the open connection held by
 * loLdcommon, the process bitness and the client code. It then reads the FINANCIAL_PARAMETERS row
 * from NBFCADMIN.FIRMPARAM to get a flag that is spliced into many of the later filters and
 * captions. Firm and branch filters come from tcFirmFilter and the loLdcommon state, and
 * tnAngleselection picks one of two SQL layouts; the client code is bound as :Clientcode before
 * the result table is filled. Outcome text goes to loLdcommon.gcErrormessage, failures return
 * null, and the finally block disposes and nulls both loLdcommon.moDataadapter and
 * loLdcommon.gcConn, so each call needs a fresh open connection.
 */
using System;
using System.Data;
using BLL;
using Oracle.ManagedDataAccess.Client;

namespace clientdashboard
{
    //████████████████████████████████████████████████████
    // DashBoard
    //████████████████████████████████████████████████████
    public partial class clientdashboard : BllDisposable
    {
        /// <summary>
        /// Client dashboard  fetch  Data
        /// </summary>
        /// <param name="tnClearbalance"></param>
        /// <param name="tnClearstocks"></param>
        /// <param name="tdPoadate"></param>
        /// <param name="tnAngleselection"></param>
        /// <param name="tnTransfermodeclearance"></param>
        /// <param name="tdFinancedate"></param>
        /// <param name="tdMarketdate"></param>
        /// <param name="tcClientcode"></param>
        /// <param name="loLdcommon"></param>
        /// <returns></returns>
        public System.Data.DataTable Nbfcctrl(int tnClearbalance, int tnClearstocks, string tcFirmFilter, System.DateTime tdPoadate, int tnAngleselection, System.DateTime tdFinancedate, System.DateTime tdMarketdate, Ldcommon.ldclasslibrary loLdcommon, int tnTransfermodeclearance, string tcClientcode)
        {
            // Declared outside the try so the catch block can hand the SQL text built so far to
            // WriteToErrorLog. It stays null if the failure happens before any statement is
            // assembled.
            string lcSqlstatement = null;
            // Every return below, including the early validation exits, passes through the finally
            // block at the end, which disposes the connection held by loLdcommon.
            try
            {



                // The method never opens the connection itself, so the caller must pass one that
                // is already open. Any other state sets the message and returns null, and the
                // connection is still disposed in finally.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "No Valid Oracle Connection Provided";
                    return null;
                }

                // The bitness check only runs on a 64-bit OS, where it rejects a 32-bit process.
                // On a 32-bit OS this block is skipped and execution continues.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!(Environment.Is64BitProcess))
                    {
                        loLdcommon.gcErrormessage = "Require 64Bit OS/64Bit dll for calculation!";
                        // Closing here comes before the return. The finally block then disposes
                        // the same connection and sets the field to null.
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }

                // Only a null or empty code is rejected here; a whitespace-only code passes and
                // reaches the query as the :Clientcode bind value.
                if (String.IsNullOrEmpty(tcClientcode))
                {
                    loLdcommon.gcErrormessage = "Please Select Client!";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }




                // Stays empty unless tnClearstocks is 1. In that case it limits the latest
                // transfer date TR.TRANSFER_DATE to on or before tdPoadate, and it is appended
                // after WHERE 1=1 in both layouts. The "yyy" pattern prints a four-digit year in
                // full, so the text matches Oracle's dd/mm/yyyy mask.
                string lcTransferbfwhere = string.Empty;
                if (tnClearstocks == 1)
                {
                    lcTransferbfwhere = "and (TR.TRANSFER_DATE <=to_date('" + tdPoadate.ToString("dd/MM/yyy") + "','dd/mm/yyyy')) \n";
                }
                string lcFirmfilter = string.Empty;
                string lcHoFirmfilter = string.Empty;
                // tcFirmFilter is placed straight after IN, so it must already be a bracketed list
                // such as ('01','02'). Every "INN" in the text is turned into "IN" first.
                // lcFirmfilter and lcHoFirmfilter differ only in the column named, FIRMNAME or
                // FIRM_NAME.
                if (!(string.IsNullOrEmpty(tcFirmFilter)))
                {
                    lcFirmfilter += "AND FIRMNAME in " + tcFirmFilter.Replace("INN", "IN") + " \n";
                    lcHoFirmfilter += "AND FIRM_NAME in " + tcFirmFilter.Replace("INN", "IN") + " \n";
                }
                else
                {
                    // Without a firm list, both filters fall back to the single firm in
                    // gcFirmnumber, compared as a quoted string against FIRMID or FIRM_ID.
                    lcFirmfilter += "AND FIRMID ='" + loLdcommon.gcFirmnumber + "' \n";
                    lcHoFirmfilter += "AND FIRM_ID ='" + loLdcommon.gcFirmnumber + "' \n";
                }
                // The four branch filter strings stay empty unless the user's branch id starts
                // with H and is not HOHO. Empty strings add nothing when they are concatenated
                // into the SQL later.
                string lcsubbranchfilter = string.Empty;
                string lcsubbranchwhere = string.Empty;
                string lcsubbranchfilterho = string.Empty;
                string lcsubbranchwherehq = string.Empty;

                // Substring(0, 1) throws on an empty gcBranchid. That exception is caught below,
                // logged, and the method returns null.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "H")
                {
                    if (loLdcommon.gcBranchid != "HOHO")
                    {



                        // When gnSubho is 1, the filters use the list of sub-branches in
                        // gaSubbranchho or a subquery. Any other value restricts them to the
                        // single code in gcBranchcode.
                        if (loLdcommon.gnSubho == 1)
                        {
                            int lni;
                            // The length counts every array slot, blank ones included. Up to 75
                            // slots, or any individual login, gives an inline IN list; above that
                            // the branch list is read from the branches table by firm and user
                            // instead.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                // All three filters take the same quoted codes. lcsubbranchfilter
                                // matches them against CM.SUBBROKER, lcsubbranchfilterho against
                                // BR.BRANCH_CD, and lcsubbranchwhere against BR.FIRM_ID.
                                lcsubbranchfilter = "  AND CM.SUBBROKER IN (\n";
                                lcsubbranchfilterho = "  AND BR.BRANCH_CD IN (\n";
                                lcsubbranchwhere = "  AND BR.FIRM_ID IN (\n";
                                // Each code is appended quoted with a trailing comma. A newline is
                                // added only when the next slot is non-blank, and a blank next
                                // slot ends the loop, so blank entries after the first are
                                // dropped. For example, B1, B2, blank, blank yields
                                // '(\n'B1',\n'B2','.
                                for (lni = 0; lni <= loLdcommon.gaSubbranchho.Length - 1; lni++)
                                {
                                    lcsubbranchfilter += "'" + loLdcommon.gaSubbranchho[lni] + "',";
                                    lcsubbranchfilterho += "'" + loLdcommon.gaSubbranchho[lni] + "',";
                                    lcsubbranchwhere += "'" + loLdcommon.gaSubbranchho[lni] + "',";


                                    if ((lni + 1) <= (loLdcommon.gaSubbranchho.Length - 1))
                                    {
                                        if (loLdcommon.gaSubbranchho[lni + 1].Trim() != string.Empty)
                                        {
                                            lcsubbranchfilter += "\n";
                                            lcsubbranchfilterho += "\n";
                                            lcsubbranchwhere += "\n";
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }
                                // TrimEnd strips the trailing comma and any newline, then the
                                // bracket is closed. For example, '(\n'B1',\n'B2',' becomes
                                // '(\n'B1',\n'B2'\n)\n'.
                                lcsubbranchfilter = lcsubbranchfilter.TrimEnd('\n', ',') + "\n)\n";
                                lcsubbranchfilterho = lcsubbranchfilterho.TrimEnd('\n', ',') + "\n)\n";
                                lcsubbranchwhere = lcsubbranchwhere.TrimEnd('\n', ',') + "\n)\n";

                                // Any one of the seven family, dealer, team, introducer,
                                // relationship or current-dealer flags triggers an extra
                                // RM.SUB_BROKER list. This list is built only on the inline path;
                                // on the subquery path lcsubbranchwherehq stays empty.
                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                                {
                                    lcsubbranchwherehq += "  AND RM.SUB_BROKER IN (\n";
                                    // Every branch of the flag chain appends the same quoted code
                                    // from gaSubbranchcode, so the output depends only on the
                                    // array contents and not on which flag is set. The same
                                    // blank-slot stop and trimming as the loop above apply.
                                    for (lni = 0; lni <= loLdcommon.gaSubbranchcode.Length - 1; lni++)
                                    {
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcsubbranchwherehq += "'" + loLdcommon.gaSubbranchcode[lni] + "',";
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcsubbranchwherehq += "'" + loLdcommon.gaSubbranchcode[lni] + "',";
                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcsubbranchwherehq += "'" + loLdcommon.gaSubbranchcode[lni] + "',";
                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            lcsubbranchwherehq += "'" + loLdcommon.gaSubbranchcode[lni] + "',";
                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcsubbranchwherehq += "'" + loLdcommon.gaSubbranchcode[lni] + "',";
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcsubbranchwherehq += "'" + loLdcommon.gaSubbranchcode[lni] + "',";
                                        }
                                        else
                                        {
                                            lcsubbranchwherehq += "'" + loLdcommon.gaSubbranchcode[lni] + "',";
                                        }

                                        if ((lni + 1) <= (loLdcommon.gaSubbranchcode.Length - 1))
                                        {
                                            if (loLdcommon.gaSubbranchcode[lni + 1].Trim() != string.Empty)
                                            {
                                                lcsubbranchwherehq += "\n";
                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    lcsubbranchwherehq = lcsubbranchwherehq.TrimEnd('\n', ',') + "\n)\n";
                                }
                            }
                            else
                            {
                                // This path is used for large lists. Each of the three filters
                                // selects BRANCH_CD from branches for the current firm number and
                                // user id, and the three differ only in the outer column compared.
                                lcsubbranchfilter = "\n AND CM.SUBBROKER IN \n(";
                                lcsubbranchfilter += " 	SELECT \n";
                                lcsubbranchfilter += "	BRANCH_CD \n";
                                lcsubbranchfilter += " 	FROM \n";
                                lcsubbranchfilter += " 	branches \n";
                                lcsubbranchfilter += " 	WHERE \n";
                                lcsubbranchfilter += "  	FIRM_ID='" + loLdcommon.gcFirmnumber + "' \n";
                                lcsubbranchfilter += "  	AND USER_ID = '" + loLdcommon.gcUserid + "' \n";
                                lcsubbranchfilter += " ) \n";

                                lcsubbranchfilterho = "\n AND BR.BRANCH_CD IN \n(";
                                lcsubbranchfilterho += " 	SELECT \n";
                                lcsubbranchfilterho += "	BRANCH_CD \n";
                                lcsubbranchfilterho += " 	FROM \n";
                                lcsubbranchfilterho += " 	branches \n";
                                lcsubbranchfilterho += " 	WHERE \n";
                                lcsubbranchfilterho += "  	FIRM_ID='" + loLdcommon.gcFirmnumber + "' \n";
                                lcsubbranchfilterho += "  	AND USER_ID = '" + loLdcommon.gcUserid + "' \n";
                                lcsubbranchfilterho += " ) \n";

                                lcsubbranchwhere = "\n AND BR.FIRM_ID IN \n(";
                                lcsubbranchwhere += " 	SELECT \n";
                                lcsubbranchwhere += "	BRANCH_CD \n";
                                lcsubbranchwhere += " 	FROM \n";
                                lcsubbranchwhere += " 	branches \n";
                                lcsubbranchwhere += " 	WHERE \n";
                                lcsubbranchwhere += "  	FIRM_ID='" + loLdcommon.gcFirmnumber + "' \n";
                                lcsubbranchwhere += "  	AND USER_ID = '" + loLdcommon.gcUserid + "' \n";
                                lcsubbranchwhere += " ) \n";

                            }


                        }
                        else
                        {
                            // A non-sub-HO head-office user is limited to the single gcBranchcode,
                            // placed in a one-item IN list for each of the three filters.
                            lcsubbranchfilter = "  AND CM.SUBBROKER IN ('" + loLdcommon.gcBranchcode + "')\n";
                            lcsubbranchfilterho = "  AND BR.BRANCH_CD IN ('" + loLdcommon.gcBranchcode + "')\n";
                            lcsubbranchwhere = "  AND BR.FIRM_ID IN ('" + loLdcommon.gcBranchcode + "')\n";
                        }
                    }
                }


                // Holds only the firm parameter lookup. It is disposed after the main query
                // succeeds.
                System.Data.DataTable loDatatable = new System.Data.DataTable();
                // Reads the firm_parameters value stored under param_name FINANCIAL_PARAMETERS.
                // The single value it returns drives every flag comparison in the main query.
                lcSqlstatement = "  select firm_parameters ";
                lcSqlstatement += " from NBFCADMIN.FIRMPARAM WHERE 1=1\n";
                lcSqlstatement += " and param_name ='FINANCIAL_PARAMETERS'";

                // The adapter is kept in the shared loLdcommon field so the finally block can
                // dispose it. It is replaced by a new adapter for the main query further down.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstatement, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loDatatable);

                // No parameter row means the main query cannot be built. The method sets a setup
                // message, closes the connection and returns null.
                if (loDatatable.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = " Firm Parameters not setup!";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                // Only the first row is used when there are several. A database null converts to
                // an empty string, which then gets compared against the flag columns.
                string lcqtybalvalflag = Convert.ToString(loDatatable.Rows[0]["firm_parameters"]);

                string lcFirmparamfilter1 = string.Empty;
                string lcFirmparamfilter2 = string.Empty;
                string lcFirmparamfilter3 = string.Empty;
                string lcFirmparamfilter4 = string.Empty;
                // Each of the four filters pairs a firm restriction with PARAM_FLAG equal to the
                // parameter value, one filter per table alias: CM, BR, LM and PH. With a firm
                // list, all four use the caller's bracketed list.
                if (!(string.IsNullOrEmpty(tcFirmFilter)))
                {
                    lcFirmparamfilter1 += "AND CM.FIRM_ID IN " + tcFirmFilter.Replace("INN", "IN") + " \n";
                    lcFirmparamfilter1 += "AND CM.PARAM_FLAG ='" + lcqtybalvalflag + "' \n";
                    lcFirmparamfilter2 += "AND BR.FIRM_ID IN " + tcFirmFilter.Replace("INN", "IN") + " \n";
                    lcFirmparamfilter2 += "AND BR.PARAM_FLAG ='" + lcqtybalvalflag + "' \n";
                    lcFirmparamfilter3 += "AND LM.FIRM_ID IN " + tcFirmFilter.Replace("INN", "IN") + " \n";
                    lcFirmparamfilter3 += "AND LM.PARAM_FLAG ='" + lcqtybalvalflag + "' \n";
                    lcFirmparamfilter4 += "AND PH.FIRM_ID IN " + tcFirmFilter.Replace("INN", "IN") + " \n";
                    lcFirmparamfilter4 += "AND PH.PARAM_FLAG ='" + lcqtybalvalflag + "' \n";
                }
                else
                {
                    // Without a firm list, CM, LM and PH put gcFirmnumber after IN as it stands,
                    // with no quotes or brackets. BR instead compares it with = inside quotes.
                    lcFirmparamfilter1 += "AND CM.FIRM_ID IN " + loLdcommon.gcFirmnumber + " AND CM.PARAM_FLAG ='" + lcqtybalvalflag + "' \n";
                    lcFirmparamfilter2 += "AND BR.FIRM_ID ='" + loLdcommon.gcFirmnumber + "' AND BR.PARAM_FLAG ='" + lcqtybalvalflag + "' \n";
                    lcFirmparamfilter3 += "AND LM.FIRM_ID IN " + loLdcommon.gcFirmnumber + " AND LM.PARAM_FLAG ='" + lcqtybalvalflag + "' \n";
                    lcFirmparamfilter4 += "AND PH.FIRM_ID IN " + loLdcommon.gcFirmnumber + " AND PH.PARAM_FLAG ='" + lcqtybalvalflag + "' \n";
                }

                // A value of 1 builds the detailed layout with caption rows, stock, pledge and
                // file parameter joins. Any other value builds the shorter summary layout in the
                // else branch.
                if (tnAngleselection == 1)
                {
                    // The outer select prefixes each row of the inner caption set T with a fixed
                    // table caption and an empty HEADING1 column.
                    lcSqlstatement = "SELECT \n";
                    lcSqlstatement += "'CLEAR BALANCE TABLE' TABLE_CAPTION, \n";
                    lcSqlstatement += "'' HEADING1,T.* FROM ( \n";
                    // With tnClearbalance at 0, the caption set is a balance row plus a FIRM row
                    // whose WHERE 1=2 yields no data. The FIRM row only carries the firm filter
                    // text as a column value.
                    if (tnClearbalance == 0)
                    {
                        lcSqlstatement += "SELECT \n";
                        lcSqlstatement = lcSqlstatement + "'BALANCE BROUGHT FORWARD' RPT_CAPTION,'" + lcqtybalvalflag + "' CLEAR_BAL_EDIT_FLAG, \n";
                        lcSqlstatement += "'' HEADING2,'' HEADING3,'' TABLE_CAPTION1, \n";
                        lcSqlstatement += "'0' TAX_BAL,'0' NONTAX_BAL,'0' BAL_BF,'0' BAL_CD \n";
                        lcSqlstatement += "FROM \n";
                        lcSqlstatement += "LEDGER_MASTER \n";
                        // ROWNUM = 1 turns LEDGER_MASTER into a one-row source for constant
                        // values. If that table is empty, the caption row does not appear.
                        lcSqlstatement += "WHERE ROWNUM = 1 \n";
                        lcSqlstatement += "UNION ALL \n";
                        lcSqlstatement += "SELECT * FROM DUAL WHERE 1=2 \nUNION ALL \n";
                        lcSqlstatement += "SELECT \n";
                        lcSqlstatement = lcSqlstatement + "'FIRM' RPT_CAPTION,'" + lcFirmfilter + "' FIRM_FILTER, \n";
                        lcSqlstatement += "'' HEADING2,'' HEADING3,'' TABLE_CAPTION1,'0' TAX_BAL,'0' NONTAX_BAL,'0' BAL_BF,'0' BAL_CD \n";
                        lcSqlstatement += "FROM \n";
                        lcSqlstatement += "LEDGER_MASTER \n";
                        lcSqlstatement += "WHERE 1=2 \nUNION ALL \n";
                    }
                    else
                    {
                        lcSqlstatement += "SELECT \n";
                        lcSqlstatement = lcSqlstatement + "'BALANCE BROUGHT FORWARD' RPT_CAPTION,'" + lcqtybalvalflag + "' CLEAR_BAL_EDIT_FLAG, \n";
                        lcSqlstatement += "'' HEADING2,'' HEADING3,'' TABLE_CAPTION1, \n";
                        lcSqlstatement += "'0' TAX_BAL,'0' NONTAX_BAL, \n";
                        lcSqlstatement += "'0' BAL_BF,'0' BAL_CD, \n";
                        lcSqlstatement += "'0', \n";
                        // tnTransfermodeclearance 0 marks the row with TRANSFER_MODE N; any other
                        // value gives Y. The same switch appears again in the TRANSFER and FIRM
                        // caption rows.
                        if (tnTransfermodeclearance == 0)
                        {
                            lcSqlstatement += "'N' TRANSFER_MODE, \n";
                        }
                        else
                        {
                            lcSqlstatement += "'Y' TRANSFER_MODE, \n";
                        }
                        lcSqlstatement += "'0', \n";
                        lcSqlstatement += "'1' RECORD_EXISTS,'2' TAB_ORDER, \n";
                        lcSqlstatement += "'' ANAL_CODE,'1' PPRG_FLAG, \n";
                        lcSqlstatement += "'' SELECTED_DOC_NO \n";
                        lcSqlstatement += "FROM \n";
                        lcSqlstatement += "LEDGER_MASTER \n";
                        lcSqlstatement += "WHERE ROWNUM = 1 \n";
                        lcSqlstatement += "UNION ALL \n";
                        // The TRANSFER caption row carries PARTY1_DBADJ as '0' or '1' according to
                        // tnTransfermodeclearance. It also reads one LEDGER_MASTER row through
                        // ROWNUM = 1.
                        lcSqlstatement += "SELECT \n";
                        lcSqlstatement += "'TRANSFER' RPT_CAPTION,'' CLEAR_BAL_EDIT_FLAG, \n";
                        lcSqlstatement += "'', \n";
                        if (tnTransfermodeclearance == 0)
                        {
                            lcSqlstatement += "'0' PARTY1_DBADJ, \n";
                        }
                        else
                        {
                            lcSqlstatement += "'1' PARTY1_DBADJ, \n";
                        }
                        lcSqlstatement += "'', \n";
                        lcSqlstatement += "'0' PARTY1_CRADJ FROM \n";
                        lcSqlstatement += "LEDGER_MASTER \n";
                        lcSqlstatement += "WHERE ROWNUM = 1 \nUNION ALL \n";
                        lcSqlstatement += "SELECT \n";
                        lcSqlstatement = lcSqlstatement + "'FIRM' RPT_CAPTION,'" + lcFirmfilter + "' FIRM_FILTER, \n";
                        lcSqlstatement += "'0' TAX_BAL,'0' NONTAX_BAL, \n";
                        lcSqlstatement += "'0' BAL_BF,'0' BAL_CD, \n";
                        lcSqlstatement += "'0', \n";
                        if (tnTransfermodeclearance == 0)
                        {
                            lcSqlstatement += "'N' TRANSFER_MODE, \n";
                        }
                        else
                        {
                            lcSqlstatement += "'Y' TRANSFER_MODE, \n";
                        }
                        lcSqlstatement += "'0', \n";
                        lcSqlstatement += "'1' RECORD_EXISTS,'2' TAB_ORDER, \n";
                        lcSqlstatement += "'' ANAL_CODE,'1' PPRG_FLAG, \n";
                        lcSqlstatement += "'' SELECTED_DOC_NO \n";
                        lcSqlstatement += "FROM \n";
                        lcSqlstatement += "LEDGER_MASTER \n";
                        lcSqlstatement += "WHERE 1=2 \nUNION ALL \n";
                    }
                    // The LEDGER caption row is added whatever tnClearbalance is, and it closes
                    // the caption set T.
                    lcSqlstatement += "SELECT \n";
                    lcSqlstatement = lcSqlstatement + "'LEDGER' RPT_CAPTION,'" + lcqtybalvalflag + "' CLEAR_BAL_EDIT_FLAG, \n";
                    lcSqlstatement += "'' HEADING2,'' HEADING3,'' TABLE_CAPTION1, \n";
                    lcSqlstatement += "'0' TAX_BAL,'0' NONTAX_BAL,'0' BAL_BF,'0' BAL_CD \n";
                    lcSqlstatement += "FROM \n";
                    lcSqlstatement += "LEDGER_MASTER \n";
                    lcSqlstatement += "WHERE ROWNUM = 1 \n";
                    lcSqlstatement += ") T \n";
                    // Q selects the client's primary, trading-active master row, where ACTIVE_TYPE
                    // is TR and CM.ACTIVE equals the parameter value, joined to its POA record
                    // when one is unblocked with a POA flag of Y or N.
                    lcSqlstatement += "LEFT JOIN \n";
                    lcSqlstatement += "(SELECT CM.PARTY_CODE,CM.PARTY_NAME,CM.ACTIVE,CM.ALLOW_TRADE \n";
                    lcSqlstatement += "FROM CLIENT_MASTER CM \n";
                    lcSqlstatement += "JOIN TRADING_MASTER TM \n";
                    lcSqlstatement += "ON CM.PARTY_CODE = TM.PARTY_CODE \n";
                    lcSqlstatement += "AND TM.ACTIVE_TYPE = 'TR' \n";
                    lcSqlstatement += "AND CM.PRIMARY_YN = 1 \n";
                    lcSqlstatement = lcSqlstatement + "AND CM.ACTIVE = '" + lcqtybalvalflag + "' \n";
                    lcSqlstatement += "LEFT JOIN NBFCADMIN.POA_CLIENTS PC \n";
                    lcSqlstatement += "ON PC.PARTY_CODE = CM.PARTY_CODE \n";
                    lcSqlstatement += "AND PC.GLOBAL_BLOCK_FLAG = 'N' \n";
                    lcSqlstatement += "AND PC.POA_FLAG IN ('Y','N') \n";
                    lcSqlstatement += "WHERE 1=1 \n";
                    // In transfer clearance mode, only parties listed in CLIENT_TRANSFER with
                    // TRANSFER_FLAG Y are kept.
                    if (tnTransfermodeclearance == 1)
                    {
                        lcSqlstatement += "AND CM.PARTY_CODE IN \n";
                        lcSqlstatement += "(SELECT PARTY_CODE FROM CLIENT_TRANSFER \n";
                        lcSqlstatement += "WHERE TRANSFER_FLAG = 'Y' \n";
                        lcSqlstatement += ") \n";
                    }
                    // The trading record must start on or before tdFinancedate, and the POA row
                    // must belong to the calendar year in gnFinancialyear.
                    lcSqlstatement = lcSqlstatement + "AND TRUNC(TM.EFFECT_FROM) <= TO_DATE('" + tdFinancedate.ToString("dd/MM/yyy") + "','dd/mm/yyyy') \n";
                    lcSqlstatement = lcSqlstatement + "AND PC.CALENDAR_YEAR = " + loLdcommon.gnFinancialyear.ToString();
                    // The branch filters built above are appended here in a fixed order. For users
                    // outside the sub-HO case they are empty strings and add nothing.
                    lcSqlstatement = lcSqlstatement + lcsubbranchfilter + lcsubbranchwhere + lcsubbranchwherehq;
                    // A missing EFFECT_TO is replaced by a far-future date, so open-ended trading
                    // records count as still effective. Records ending today or earlier are
                    // dropped.
                    lcSqlstatement += " \nAND TRUNC(NVL(TM.EFFECT_TO,TO_DATE('01/01/2300','DD/MM/YYYY'))) > SYSDATE \n";
                    // :Clientcode is a bind variable, not spliced text. It appears several times
                    // in the statement, and binding by name lets the one parameter added below
                    // fill every occurrence.
                    lcSqlstatement = lcSqlstatement + "AND CM.PARTY_CODE = :Clientcode \n" + lcFirmparamfilter1;
                    lcSqlstatement += ") Q \n";
                    lcSqlstatement += "ON Q.PARTY_CODE = T.ANGLE_PARTY \n";
                    lcSqlstatement += "LEFT JOIN \n";
                    // The closing balance is total debit minus total credit. Opening balance
                    // vouchers are grouped by PARTY_CODE and all other vouchers by LEDGER_PARTY.
                    // For example, OB debit 1000 plus other debit 200 and credit 500 gives 700.
                    lcSqlstatement += "(SELECT PARTY_CODE,SUM(DEBIT)-SUM(CREDIT) CLOSING_BAL \n";
                    lcSqlstatement += "FROM ( \n";
                    lcSqlstatement += "SELECT PARTY_CODE,DEBIT,CREDIT FROM ( \n";
                    lcSqlstatement += "SELECT \n";
                    lcSqlstatement += "PARTY_CODE, \n";
                    lcSqlstatement += "SUM(DR_AMOUNT) DEBIT,SUM(CR_AMOUNT) CREDIT \n";
                    lcSqlstatement += "FROM \n";
                    lcSqlstatement += "LEDGER_MASTER \n";
                    lcSqlstatement += "WHERE VOUCHER_TYPE = 'OB' GROUP BY PARTY_CODE \nUNION ALL \n";
                    lcSqlstatement += "SELECT \n";
                    lcSqlstatement += "LEDGER_PARTY PARTY_CODE, \n";
                    lcSqlstatement += "SUM(DR_AMOUNT) DEBIT,SUM(CR_AMOUNT) CREDIT \n";
                    lcSqlstatement += "FROM \n";
                    lcSqlstatement += "LEDGER_MASTER \n";
                    lcSqlstatement += "WHERE VOUCHER_TYPE <> 'OB' GROUP BY LEDGER_PARTY \n";
                    lcSqlstatement += ") LG \n";
                    lcSqlstatement += ") X GROUP BY PARTY_CODE \n";
                    // HAVING compares two constants, so when the parameter value is exactly Y
                    // every grouped party passes. Any other value makes this subquery return no
                    // rows.
                    lcSqlstatement = lcSqlstatement + "HAVING 'Y' = '" + lcqtybalvalflag + "' \n";
                    lcSqlstatement += ") BAL \n";
                    lcSqlstatement += "LEFT JOIN \n";
                    // Closing stock is summed per party from holdings dated on or before
                    // tdMarketdate. Value is quantity times market rate, so 10 units at 25.5 give
                    // 255.
                    lcSqlstatement += "(SELECT PARTY_CODE,SUM(CLOSING_QTY) CLOSQTY,SUM(CLOSING_QTY*MARKET_RATE) CLOSVALUE \n";
                    lcSqlstatement += "FROM STOCK_HOLDING \n";
                    lcSqlstatement = lcSqlstatement + "WHERE TRUNC(HOLDING_DATE) <= TO_DATE('" + tdMarketdate.ToString("dd/MM/yyy") + "','dd/mm/yyyy') GROUP BY PARTY_CODE \n";
                    lcSqlstatement += ") STK \n";
                    lcSqlstatement += "ON STK.PARTY_CODE = BAL.PARTY_CODE \n";
                    lcSqlstatement += "LEFT JOIN CLIENT_MASTER CM ON CM.PARTY_CODE = BAL.PARTY_CODE \n";
                    lcSqlstatement += "AND CM.PRIMARY_YN = 1 \n";
                    lcSqlstatement = lcSqlstatement + "AND CM.ACTIVE = '" + lcqtybalvalflag + "' \n";
                    lcSqlstatement += "LEFT JOIN NBFCADMIN.POA_CLIENTS PC \n";
                    lcSqlstatement += "ON PC.PARTY_CODE = CM.PARTY_CODE \n";
                    // The POA record counts only if it took effect on or before tdPoadate. The LM
                    // branch and firm filters follow it.
                    lcSqlstatement = lcSqlstatement + "AND TRUNC(PC.EFFECT_DATE) <= TO_DATE('" + tdPoadate.ToString("dd/MM/yyy") + "','dd/mm/yyyy') \n";
                    lcSqlstatement = lcSqlstatement + lcsubbranchwhere + lcsubbranchwherehq + "AND LM.PARTY_CODE = :Clientcode \n" + lcFirmparamfilter3;
                    lcSqlstatement += "WHERE 1=1 \n";
                    lcSqlstatement += ") LB ON LB.PARTY_CODE = Q.PARTY_CODE \n";
                    lcSqlstatement += "LEFT JOIN \n";
                    lcSqlstatement += "( \n";
                    // Current balance repeats the closing balance calculation on the DR_VALUE and
                    // CR_VALUE columns instead of DR_AMOUNT and CR_AMOUNT.
                    lcSqlstatement += "SELECT PARTY_CODE,SUM(DEBIT)-SUM(CREDIT) CURRENT_BAL FROM ( \n";
                    lcSqlstatement += "SELECT \n";
                    lcSqlstatement += "PARTY_CODE, \n";
                    lcSqlstatement += "SUM(DR_VALUE) DEBIT,SUM(CR_VALUE) CREDIT \n";
                    lcSqlstatement += "FROM \n";
                    lcSqlstatement += "LEDGER_MASTER \n";
                    lcSqlstatement += "WHERE VOUCHER_TYPE = 'OB' GROUP BY PARTY_CODE \nUNION ALL \n";
                    lcSqlstatement += "SELECT \n";
                    lcSqlstatement += "LEDGER_PARTY PARTY_CODE, \n";
                    lcSqlstatement += "SUM(DR_VALUE) DEBIT,SUM(CR_VALUE) CREDIT \n";
                    lcSqlstatement += "FROM \n";
                    lcSqlstatement += "LEDGER_MASTER \n";
                    lcSqlstatement += "WHERE VOUCHER_TYPE <> 'OB' GROUP BY LEDGER_PARTY \n";
                    lcSqlstatement += ") LV \n";
                    lcSqlstatement += ") X GROUP BY PARTY_CODE \n";
                    lcSqlstatement = lcSqlstatement + "HAVING 'Y' = '" + lcqtybalvalflag + "' \n";
                    lcSqlstatement += ") CUR \n";
                    lcSqlstatement += "LEFT JOIN \n";
                    // Pledged quantity and value are summed per party from pledge holdings dated
                    // on or before tdMarketdate, using the same quantity times rate formula as
                    // stock.
                    lcSqlstatement += "(SELECT PARTY_CODE,SUM(PLEDGE_QTY) PLEDGEQTY,SUM(PLEDGE_QTY*MARKET_RATE) PLEDGEVALUE \n";
                    lcSqlstatement += "FROM PLEDGE_HOLDING \n";
                    lcSqlstatement = lcSqlstatement + "WHERE TRUNC(HOLDING_DATE) <= TO_DATE('" + tdMarketdate.ToString("dd/MM/yyy") + "','dd/mm/yyyy') GROUP BY PARTY_CODE \n";
                    lcSqlstatement += ") STK \n";
                    lcSqlstatement += "ON STK.PARTY_CODE = CUR.PARTY_CODE \n";
                    lcSqlstatement += "LEFT JOIN CLIENT_MASTER CM ON CM.PARTY_CODE = CUR.PARTY_CODE \n";
                    lcSqlstatement += "AND CM.PRIMARY_YN = 1 \n";
                    lcSqlstatement = lcSqlstatement + "AND CM.ACTIVE = '" + lcqtybalvalflag + "' \n";
                    lcSqlstatement += "LEFT JOIN NBFCADMIN.POA_CLIENTS PC \n";
                    lcSqlstatement += "ON PC.PARTY_CODE = CM.PARTY_CODE \n";
                    // For pledges, the POA side checks PLEDGE_DATE against tdPoadate instead of
                    // EFFECT_DATE, followed by the PH filters.
                    lcSqlstatement = lcSqlstatement + "AND TRUNC(PC.PLEDGE_DATE) <= TO_DATE('" + tdPoadate.ToString("dd/MM/yyy") + "','dd/mm/yyyy') \n";
                    lcSqlstatement = lcSqlstatement + lcsubbranchwhere + lcsubbranchwherehq + "AND PH.PARTY_CODE = :Clientcode \n" + lcFirmparamfilter4;
                    lcSqlstatement += "WHERE 1=1 \n";
                    lcSqlstatement += ") PL \n";
                    lcSqlstatement += "ON PL.PARTY_CODE = Q.PARTY_CODE \n";
                    lcSqlstatement += "LEFT JOIN \n";
                    // FP pivots FIRMPARAM name-value rows into one row per firm. Each DECODE keeps
                    // a value only for its own PARAM_NAME, and MAX picks that value, so rows F1
                    // FILE_NAME a.txt and F1 LINK1 x become a single F1 row.
                    lcSqlstatement += "(SELECT FIRM_ID, \n";
                    lcSqlstatement += "MAX(DECODE(PARAM_NAME,'FILE_NAME',PARAM_VALUE)) FILE_NAME, \n";
                    lcSqlstatement += "MAX(DECODE(PARAM_NAME,'FILE_PATH',PARAM_VALUE)) FILE_PATH, \n";
                    lcSqlstatement += "MAX(DECODE(PARAM_NAME,'FOLDER1',PARAM_VALUE)) FOLDER1, \n";
                    lcSqlstatement += "MAX(DECODE(PARAM_NAME,'FOLDER2',PARAM_VALUE)) FOLDER2, \n";
                    lcSqlstatement += "MAX(DECODE(PARAM_NAME,'LINK1',PARAM_VALUE)) LINK1, \n";
                    lcSqlstatement += "MAX(DECODE(PARAM_NAME,'LINK2',PARAM_VALUE)) LINK2 \n";
                    lcSqlstatement += "FROM NBFCADMIN.FIRMPARAM \n";
                    lcSqlstatement += "GROUP BY FIRM_ID) FP \n";
                    lcSqlstatement += "'CLEAR BALANCE TABLE' TABLE_CAPTION, \n";
                    lcSqlstatement += "ON 1=1 \n";
                    lcSqlstatement += "UNION ALL \n";
                    // The eight summary selects pair an L or R side flag with a ledger entry or
                    // stock type. FIRM rows carry the head-office firm filter text as a column,
                    // and PARAM rows carry the parameter value.
                    lcSqlstatement = lcSqlstatement + "SELECT 'FIRM' SOURCE_FLAG,'" + lcHoFirmfilter + "' FIRM_FILTER, \n";
                    lcSqlstatement += "'L' SIDE_FLAG, \n";
                    lcSqlstatement += "SUM(DEBIT) DEBIT, \n";
                    lcSqlstatement += "SUM(CREDIT) CREDIT \n";
                    lcSqlstatement += "FROM LEDGER_SUMMARY \n";
                    lcSqlstatement += "WHERE ENTRY_TYPE = ";
                    lcSqlstatement += "'OB' \n";
                    lcSqlstatement += "UNION ALL \n";
                    lcSqlstatement = lcSqlstatement + "SELECT 'FIRM' SOURCE_FLAG,'" + lcHoFirmfilter + "' FIRM_FILTER, \n";
                    lcSqlstatement += "'R' SIDE_FLAG, \n";
                    lcSqlstatement += "SUM(DEBIT) DEBIT, \n";
                    lcSqlstatement += "SUM(CREDIT) CREDIT \n";
                    lcSqlstatement += "FROM LEDGER_SUMMARY \n";
                    lcSqlstatement += "WHERE ENTRY_TYPE = ";
                    lcSqlstatement += "'ADJ' \n";
                    lcSqlstatement += "UNION ALL \n";
                    lcSqlstatement = lcSqlstatement + "SELECT 'FIRM' SOURCE_FLAG,'" + lcHoFirmfilter + "' FIRM_FILTER, \n";
                    lcSqlstatement += "'L' SIDE_FLAG, \n";
                    // Stock type rows put summed quantity in the DEBIT column and summed value in
                    // the CREDIT column, so those two columns mean different things in stock rows.
                    lcSqlstatement += "SUM(QTY) DEBIT, \n";
                    lcSqlstatement += "SUM(VALUE) CREDIT \n";
                    lcSqlstatement += "FROM LEDGER_SUMMARY \n";
                    lcSqlstatement += "WHERE STOCK_TYPE = ";
                    lcSqlstatement += "'DEP' \n";
                    lcSqlstatement += "UNION ALL \n";
                    lcSqlstatement = lcSqlstatement + "SELECT 'FIRM' SOURCE_FLAG,'" + lcHoFirmfilter + "' FIRM_FILTER, \n";
                    lcSqlstatement += "'R' SIDE_FLAG, \n";
                    // NVL inside the sum only matters when every DEBIT in the group is null. Then
                    // the result is 0 instead of null.
                    lcSqlstatement += "SUM(NVL(DEBIT,0)) DEBIT, \n";
                    lcSqlstatement += "SUM(CREDIT) CREDIT \n";
                    lcSqlstatement += "FROM LEDGER_SUMMARY \n";
                    lcSqlstatement += "WHERE ENTRY_TYPE = ";
                    lcSqlstatement += "'WFD' \n";
                    lcSqlstatement += "UNION ALL \n";
                    // The PARAM half repeats the four FIRM selects for the value-based entry types
                    // OBV, ADJV, DEPV and WFDV.
                    lcSqlstatement = lcSqlstatement + "SELECT 'PARAM' SOURCE_FLAG,'" + lcqtybalvalflag + "' CLEAR_BAL_EDIT_FLAG, \n";
                    lcSqlstatement += "'L' SIDE_FLAG, \n";
                    lcSqlstatement += "SUM(DEBIT) DEBIT, \n";
                    lcSqlstatement += "SUM(CREDIT) CREDIT \n";
                    lcSqlstatement += "FROM LEDGER_SUMMARY \n";
                    lcSqlstatement += "WHERE ENTRY_TYPE = ";
                    lcSqlstatement += "'OBV' \n";
                    lcSqlstatement += "UNION ALL \n";
                    lcSqlstatement = lcSqlstatement + "SELECT 'PARAM' SOURCE_FLAG,'" + lcqtybalvalflag + "' CLEAR_BAL_EDIT_FLAG, \n";
                    lcSqlstatement += "'R' SIDE_FLAG, \n";
                    lcSqlstatement += "SUM(DEBIT) DEBIT, \n";
                    lcSqlstatement += "SUM(CREDIT) CREDIT \n";
                    lcSqlstatement += "FROM LEDGER_SUMMARY \n";
                    lcSqlstatement += "WHERE ENTRY_TYPE = ";
                    lcSqlstatement += "'ADJV' \n";
                    lcSqlstatement += "UNION ALL \n";
                    lcSqlstatement = lcSqlstatement + "SELECT 'PARAM' SOURCE_FLAG,'" + lcqtybalvalflag + "' CLEAR_BAL_EDIT_FLAG, \n";
                    lcSqlstatement += "'L' SIDE_FLAG, \n";
                    lcSqlstatement += "SUM(QTY) DEBIT, \n";
                    lcSqlstatement += "SUM(VALUE) CREDIT \n";
                    lcSqlstatement += "FROM LEDGER_SUMMARY \n";
                    lcSqlstatement += "WHERE STOCK_TYPE = ";
                    lcSqlstatement += "'DEPV' \n";
                    lcSqlstatement += "UNION ALL \n";
                    lcSqlstatement = lcSqlstatement + "SELECT 'PARAM' SOURCE_FLAG,'" + lcqtybalvalflag + "' CLEAR_BAL_EDIT_FLAG, \n";
                    lcSqlstatement += "'R' SIDE_FLAG, \n";
                    lcSqlstatement += "SUM(NVL(DEBIT,0)) DEBIT, \n";
                    lcSqlstatement += "SUM(CREDIT) CREDIT \n";
                    lcSqlstatement += "FROM LEDGER_SUMMARY \n";
                    lcSqlstatement += "WHERE ENTRY_TYPE = ";
                    lcSqlstatement += "'WFDV' \n";
                    lcSqlstatement += ") SUMM \n";
                    lcSqlstatement += ") X GROUP BY PARTY_CODE \n";
                    lcSqlstatement = lcSqlstatement + "HAVING 'Y' = '" + lcqtybalvalflag + "' \n";
                    lcSqlstatement += ") LS \n";
                    lcSqlstatement += "LEFT JOIN \n";
                    // TR keeps only the latest transfer date per party. It feeds both the optional
                    // transfer date cut-off and the PARTY1_COL flag.
                    lcSqlstatement += "(SELECT PARTY_CODE,MAX(TRANSFER_DATE) TRANSFER_DATE \n";
                    lcSqlstatement += "FROM CLIENT_TRANSFER \n";
                    lcSqlstatement += "GROUP BY PARTY_CODE \n";
                    lcSqlstatement += ") TR \n";
                    lcSqlstatement += "ON TR.PARTY_CODE = LS.PARTY_CODE \n";
                    // The clear-stocks transfer filter, which may be empty, goes after WHERE 1=1.
                    // Summary entries dated after tdMarketdate are then excluded.
                    lcSqlstatement = lcSqlstatement + "WHERE 1=1 " + lcTransferbfwhere;
                    lcSqlstatement = lcSqlstatement + "AND TRUNC(LS.ENTRY_DATE) <= TO_DATE('" + tdMarketdate.ToString("dd/MM/yyy") + "','dd/mm/yyyy') \n";
                    lcSqlstatement += ") STK \n";
                    lcSqlstatement += "ON STK.PARTY_CODE = LS.PARTY_CODE \n";
                    lcSqlstatement += "LEFT JOIN CLIENT_MASTER CM ON CM.PARTY_CODE = LS.PARTY_CODE \n";
                    lcSqlstatement += "AND CM.PRIMARY_YN = 1 \n";
                    lcSqlstatement = lcSqlstatement + "AND CM.ACTIVE = '" + lcqtybalvalflag + "' \n";
                    lcSqlstatement += "LEFT JOIN NBFCADMIN.POA_CLIENTS PC \n";
                    lcSqlstatement += "ON PC.PARTY_CODE = CM.PARTY_CODE \n";
                    // The client code is bound again here, and the head-office branch filter on
                    // BR.BRANCH_CD is used along with the BR firm and parameter filter.
                    lcSqlstatement = lcSqlstatement + "AND CM.PARTY_CODE = :Clientcode \n";
                    lcSqlstatement = lcSqlstatement + lcsubbranchfilterho + lcsubbranchwhere + lcsubbranchwherehq + lcFirmparamfilter2;
                    lcSqlstatement += ") Z \n";
                    // The final projection replaces missing counters with 0 through NVL, so the
                    // caller gets numbers even when a party has no matching ledger or stock rows.
                    lcSqlstatement += "SELECT Z.*, \n";
                    lcSqlstatement += "NVL(PARTY1_DBOB,0) PARTY1_DBOB, \n";
                    lcSqlstatement += "NVL(PARTY1_CROB,0) PARTY1_CROB, \n";
                    lcSqlstatement += "NVL(PARTY1_DBADJ,0) PARTY1_DBADJ, \n";
                    lcSqlstatement += "NVL(PARTY1_CRADJ,0) PARTY1_CRADJ, \n";
                    lcSqlstatement += "NVL(PARTY1_DBDEP,0) PARTY1_DBDEP, \n";
                    lcSqlstatement += "NVL(PARTY1_CRDEP,0) PARTY1_CRDEP, \n";
                    lcSqlstatement += "NVL(PARTY1_DBWFD,0) PARTY1_DBWFD, \n";
                    lcSqlstatement += "NVL(PARTY1_CRWFD,0) PARTY1_CRWFD, \n";
                    lcSqlstatement += "NVL(PARTY1_DBOB_VALUE,0) PARTY1_DBOB_VALUE, \n";
                    lcSqlstatement += "NVL(PARTY1_CROB_VALUE,0) PARTY1_CROB_VALUE, \n";
                    lcSqlstatement += "NVL(PARTY1_DBADJ_VALUE,0) PARTY1_DBADJ_VALUE, \n";
                    lcSqlstatement += "NVL(PARTY1_CRADJ_VALUE,0) PARTY1_CRADJ_VALUE, \n";
                    lcSqlstatement += "NVL(PARTY1_DBDEP_VALUE,0) PARTY1_DBDEP_VALUE, \n";
                    lcSqlstatement += "NVL(PARTY1_CRDEP_VALUE,0) PARTY1_CRDEP_VALUE, \n";
                    lcSqlstatement += "NVL(PARTY1_DBWFD_VALUE,0) PARTY1_DBWFD_VALUE, \n";
                    lcSqlstatement += "NVL(PARTY1_CRWFD_VALUE,0) PARTY1_CRWFD_VALUE, \n";
                    lcSqlstatement += "NVL(PARTY1_CLOSING_VALUE,0) PARTY1_CLOSING_VALUE, \n";
                    lcSqlstatement += "NVL(PARTY1_CLOSING_BAL,0) PARTY1_CLOSING_BAL, \n";
                    lcSqlstatement += "NVL(TAX_BAL,0) TAX_BAL, \n";
                    // SIGN returns 1 only for positive amounts, so 700 shows DR while 0 and -50
                    // both show CR. PARTY1_DBCR uses the same test to give '1' or '0'.
                    lcSqlstatement += "DECODE(SIGN(NVL(BAL_BF,0)),1,'DR','CR') BAL_BF, \n";
                    lcSqlstatement += "DECODE(SIGN(NVL(BAL_CD,0)),1,'DR','CR') BAL_CD, \n";
                    lcSqlstatement += "DECODE(SIGN(NVL(PARTY1_CLOSING_BAL,0)),1,'1','0') PARTY1_DBCR, \n";
                    // L_SIDE is Y when closing stock quantity is above zero, and R_SIDE is Y when
                    // pledged quantity is above zero. A missing subquery row counts as zero.
                    lcSqlstatement += "CASE WHEN NVL(STK.CLOSQTY,0) > 0 THEN 'Y' ELSE 'N' END L_SIDE, \n";
                    lcSqlstatement += "CASE WHEN ";
                    lcSqlstatement += "NVL(PL.PLEDGEQTY,0) > 0 THEN 'Y' ELSE 'N' END R_SIDE, \n";
                    // Stock and pledge values are rounded to two decimals, so 255.456 becomes
                    // 255.46. The pledge value is returned under the column name NONTAX_BAL.
                    lcSqlstatement += "ROUND(NVL(STK.CLOSVALUE,0),2) PARTY1_GRNAVALUE, \n";
                    lcSqlstatement += "ROUND(NVL(PL.PLEDGEVALUE,0),2) NONTAX_BAL, \n";
                    lcSqlstatement += "NULL, \n";
                    lcSqlstatement += "'2' TAB_ORDER, \n";
                    lcSqlstatement += "Z.PARTY_CODE PARTY1_PARTY, \n";
                    lcSqlstatement += "CASE WHEN ";
                    // PARTY1_COL is Y whenever the party has any recorded transfer date, and N
                    // otherwise.
                    lcSqlstatement += "TR.TRANSFER_DATE IS NULL THEN 'N' ELSE 'Y' END PARTY1_COL, \n";
                    lcSqlstatement += "'' HO,'' HO2, \n";
                    lcSqlstatement += "'BALANCE BROUGHT FORWARD' RPT_CAPTION, \n";
                    lcSqlstatement += "'' ANAL_CODE,'1' PPRG_FLAG,'' SELECTED_DOC_NO, \n";
                    lcSqlstatement += "'1' TAB_RECORD, \n";
                    lcSqlstatement += "NULL, \n";
                    // ANGLE_PARTY repeats the party code. The earlier join Q.PARTY_CODE =
                    // T.ANGLE_PARTY compares against this name.
                    lcSqlstatement += "Z.PARTY_CODE ANGLE_PARTY, \n";
                    lcSqlstatement += "'0' MESSAGEDISPLAYMODE \n";
                    lcSqlstatement += "FROM ( \n";
                    lcSqlstatement += "SELECT * FROM DUAL \n";
                    lcSqlstatement += ") ZZ ON 1=1 \n";
                    lcSqlstatement += "WHERE ROWNUM >= 1 \n";
                    // TAB_ORDER is the constant '2' in these rows, so ordering by it keeps them
                    // together after any caption rows with another order.
                    lcSqlstatement += "ORDER BY TAB_ORDER \n";
                }
                else
                {
                    // The summary layout returns only caption, heading, flag, party and closing
                    // balance columns. It reuses the ledger, stock, pledge and summary blocks of
                    // the detailed layout in a shorter form.
                    lcSqlstatement = "SELECT TABLE_CAPTION,HEADING1,CLEAR_BAL_EDIT_FLAG,PARTY1_PARTY,PARTY1_CLOSING_BAL \n";
                    lcSqlstatement += "FROM ( \n";
                    lcSqlstatement += "SELECT PARTY_CODE,DEBIT,CREDIT FROM ( \n";
                    lcSqlstatement += "'BALANCE BROUGHT FORWARD' TABLE_CAPTION, \n";
                    lcSqlstatement += "'' HEADING1, \n";
                    lcSqlstatement += "PARTY_CODE PARTY1_PARTY, \n";
                    lcSqlstatement += "SUM(DEBIT)-SUM(CREDIT) PARTY1_CLOSING_BAL \n";
                    lcSqlstatement += "FROM ( \n";
                    lcSqlstatement += "SELECT PARTY_CODE,DEBIT,CREDIT FROM ( \n";
                    lcSqlstatement += "SELECT \n";
                    lcSqlstatement += "PARTY_CODE, \n";
                    // Here NVL wraps each amount before summing, so a party whose amounts are all
                    // null gets 0 instead of null.
                    lcSqlstatement += "SUM(NVL(DR_AMOUNT,0)) DEBIT,SUM(NVL(CR_AMOUNT,0)) CREDIT \n";
                    lcSqlstatement += "FROM \n";
                    lcSqlstatement += "LEDGER_MASTER \n";
                    lcSqlstatement += "WHERE VOUCHER_TYPE = 'OB' GROUP BY PARTY_CODE \nUNION ALL \n";
                    lcSqlstatement += "SELECT \n";
                    lcSqlstatement += "LEDGER_PARTY PARTY_CODE, \n";
                    lcSqlstatement += "SUM(NVL(DR_AMOUNT,0)) DEBIT,SUM(NVL(CR_AMOUNT,0)) CREDIT \n";
                    lcSqlstatement += "FROM \n";
                    lcSqlstatement += "LEDGER_MASTER \n";
                    lcSqlstatement += "WHERE VOUCHER_TYPE <> 'OB' GROUP BY LEDGER_PARTY \n";
                    lcSqlstatement += ") LG \n";
                    lcSqlstatement += ") X GROUP BY PARTY_CODE \n";
                    lcSqlstatement = lcSqlstatement + "HAVING 'Y' = '" + lcqtybalvalflag + "' \n";
                    lcSqlstatement += ") BAL \n";
                    lcSqlstatement += "LEFT JOIN \n";
                    lcSqlstatement += "(SELECT PARTY_CODE,SUM(CLOSING_QTY) CLOSQTY,SUM(CLOSING_QTY*MARKET_RATE) CLOSVALUE \n";
                    lcSqlstatement += "FROM STOCK_HOLDING \n";
                    lcSqlstatement = lcSqlstatement + "WHERE TRUNC(HOLDING_DATE) <= TO_DATE('" + tdMarketdate.ToString("dd/MM/yyy") + "','dd/mm/yyyy') GROUP BY PARTY_CODE \n";
                    lcSqlstatement += ") STK \n";
                    lcSqlstatement += "ON STK.PARTY_CODE = BAL.PARTY_CODE \n";
                    lcSqlstatement += "LEFT JOIN CLIENT_MASTER CM ON CM.PARTY_CODE = BAL.PARTY_CODE \n";
                    lcSqlstatement += "AND CM.PRIMARY_YN = 1 \n";
                    lcSqlstatement = lcSqlstatement + "AND CM.ACTIVE = '" + lcqtybalvalflag + "' \n";
                    lcSqlstatement += "LEFT JOIN NBFCADMIN.POA_CLIENTS PC \n";
                    lcSqlstatement += "ON PC.PARTY_CODE = CM.PARTY_CODE \n";
                    lcSqlstatement = lcSqlstatement + "AND TRUNC(PC.EFFECT_DATE) <= TO_DATE('" + tdPoadate.ToString("dd/MM/yyy") + "','dd/mm/yyyy') \n";
                    lcSqlstatement = lcSqlstatement + lcsubbranchwhere + lcsubbranchwherehq + "AND LM.PARTY_CODE = :Clientcode \n" + lcFirmparamfilter3;
                    lcSqlstatement += "WHERE 1=1 \n";
                    lcSqlstatement += ") LB \n";
                    lcSqlstatement += "ON LB.PARTY_CODE = BAL.PARTY_CODE \n";
                    lcSqlstatement += "LEFT JOIN \n";
                    lcSqlstatement += "( \n";
                    lcSqlstatement += "SELECT PARTY_CODE,SUM(DEBIT)-SUM(CREDIT) CURRENT_BAL FROM ( \n";
                    // This block repeats the current balance on DR_VALUE and CR_VALUE and labels
                    // it CURRENT BALANCE for the summary layout.
                    lcSqlstatement += "SELECT 'CURRENT BALANCE' TABLE_CAPTION, \n";
                    lcSqlstatement += "'' HEADING1, \n";
                    lcSqlstatement += "LM.PARTY_CODE PARTY1_PARTY, \n";
                    lcSqlstatement += "SUM(DEBIT)-SUM(CREDIT) PARTY1_CLOSING_BAL \n";
                    lcSqlstatement += "FROM ( \n";
                    lcSqlstatement += "SELECT PARTY_CODE,DEBIT,CREDIT FROM ( \n";
                    lcSqlstatement += "SELECT \n";
                    lcSqlstatement += "PARTY_CODE, \n";
                    lcSqlstatement += "SUM(NVL(DR_VALUE,0)) DEBIT,SUM(NVL(CR_VALUE,0)) CREDIT \n";
                    lcSqlstatement += "FROM \n";
                    lcSqlstatement += "LEDGER_MASTER \n";
                    lcSqlstatement += "WHERE VOUCHER_TYPE = 'OB' GROUP BY PARTY_CODE \nUNION ALL \n";
                    lcSqlstatement += "SELECT \n";
                    lcSqlstatement += "LEDGER_PARTY PARTY_CODE, \n";
                    lcSqlstatement += "SUM(NVL(DR_VALUE,0)) DEBIT,SUM(NVL(CR_VALUE,0)) CREDIT \n";
                    lcSqlstatement += "FROM \n";
                    lcSqlstatement += "LEDGER_MASTER \n";
                    lcSqlstatement += "WHERE VOUCHER_TYPE <> 'OB' GROUP BY LEDGER_PARTY \n";
                    lcSqlstatement += ") LV \n";
                    lcSqlstatement += ") X GROUP BY PARTY_CODE \n";
                    lcSqlstatement = lcSqlstatement + "HAVING 'Y' = '" + lcqtybalvalflag + "' \n";
                    lcSqlstatement += ") CUR \n";
                    lcSqlstatement += "LEFT JOIN \n";
                    // Only pledged quantity is summed here; the summary layout does not compute a
                    // pledge value.
                    lcSqlstatement += "(SELECT PARTY_CODE,SUM(PLEDGE_QTY) PLEDGEQTY \n";
                    lcSqlstatement += "FROM PLEDGE_HOLDING \n";
                    lcSqlstatement = lcSqlstatement + "WHERE TRUNC(HOLDING_DATE) <= TO_DATE('" + tdMarketdate.ToString("dd/MM/yyy") + "','dd/mm/yyyy') GROUP BY PARTY_CODE \n";
                    lcSqlstatement += ") STK \n";
                    lcSqlstatement += "ON STK.PARTY_CODE = CUR.PARTY_CODE \n";
                    lcSqlstatement += "LEFT JOIN CLIENT_MASTER CM ON CM.PARTY_CODE = CUR.PARTY_CODE \n";
                    lcSqlstatement += "AND CM.PRIMARY_YN = 1 \n";
                    lcSqlstatement = lcSqlstatement + "AND CM.ACTIVE = '" + lcqtybalvalflag + "' \n";
                    lcSqlstatement += "LEFT JOIN NBFCADMIN.POA_CLIENTS PC \n";
                    lcSqlstatement += "ON PC.PARTY_CODE = CM.PARTY_CODE \n";
                    lcSqlstatement = lcSqlstatement + "AND TRUNC(PC.PLEDGE_DATE) <= TO_DATE('" + tdPoadate.ToString("dd/MM/yyy") + "','dd/mm/yyyy') \n";
                    lcSqlstatement = lcSqlstatement + lcsubbranchwhere + lcsubbranchwherehq + "AND PH.PARTY_CODE = :Clientcode \n" + lcFirmparamfilter4;
                    lcSqlstatement += "WHERE 1=1 \n";
                    lcSqlstatement += ") PL \n";
                    lcSqlstatement += "ON PL.PARTY_CODE = CUR.PARTY_CODE \n";
                    lcSqlstatement += "ON PL.PARTY_CODE = Q.PARTY_CODE \n";
                    lcSqlstatement += "GROUP BY FIRM_ID) FP \n";
                    lcSqlstatement += "'CLEAR BALANCE TABLE' TABLE_CAPTION, \n";
                    lcSqlstatement += "ON 1=1 \n";
                    lcSqlstatement += "SELECT PARTY_CODE, \n";
                    lcSqlstatement += "SUM(DEBIT) DEBIT, \n";
                    lcSqlstatement += "SUM(CREDIT) CREDIT, \n";
                    lcSqlstatement += "SUM(QTY) QTY \n";
                    lcSqlstatement += "FROM ( \n";
                    lcSqlstatement += "SELECT 'BASE' SOURCE_FLAG FROM DUAL \n";
                    lcSqlstatement += "UNION ALL \n";
                    // Same FIRM and PARAM union as the detailed layout. Credits are wrapped in
                    // NVL, and stock type rows sum CLOSING_QTY in place of VALUE.
                    lcSqlstatement = lcSqlstatement + "SELECT 'FIRM' SOURCE_FLAG,'" + lcHoFirmfilter + "' FIRM_FILTER, \n";
                    lcSqlstatement += "'L' SIDE_FLAG, \n";
                    lcSqlstatement += "SUM(DEBIT) DEBIT, \n";
                    lcSqlstatement += "SUM(NVL(CREDIT,0)) CREDIT \n";
                    lcSqlstatement += "FROM LEDGER_SUMMARY \n";
                    lcSqlstatement += "WHERE ENTRY_TYPE = ";
                    lcSqlstatement += "'OB' \n";
                    lcSqlstatement += "UNION ALL \n";
                    lcSqlstatement = lcSqlstatement + "SELECT 'FIRM' SOURCE_FLAG,'" + lcHoFirmfilter + "' FIRM_FILTER, \n";
                    lcSqlstatement += "'R' SIDE_FLAG, \n";
                    lcSqlstatement += "SUM(DEBIT) DEBIT, \n";
                    lcSqlstatement += "SUM(NVL(CREDIT,0)) CREDIT \n";
                    lcSqlstatement += "FROM LEDGER_SUMMARY \n";
                    lcSqlstatement += "WHERE ENTRY_TYPE = ";
                    lcSqlstatement += "'ADJ' \n";
                    lcSqlstatement += "UNION ALL \n";
                    lcSqlstatement = lcSqlstatement + "SELECT 'FIRM' SOURCE_FLAG,'" + lcHoFirmfilter + "' FIRM_FILTER, \n";
                    lcSqlstatement += "'L' SIDE_FLAG, \n";
                    lcSqlstatement += "SUM(QTY) DEBIT, \n";
                    lcSqlstatement += "SUM(NVL(CLOSING_QTY,0)) CLOSING_QTY \n";
                    lcSqlstatement += "FROM LEDGER_SUMMARY \n";
                    lcSqlstatement += "WHERE STOCK_TYPE = ";
                    lcSqlstatement += "'DEP' \n";
                    lcSqlstatement += "UNION ALL \n";
                    lcSqlstatement = lcSqlstatement + "SELECT 'FIRM' SOURCE_FLAG,'" + lcHoFirmfilter + "' FIRM_FILTER, \n";
                    lcSqlstatement += "'R' SIDE_FLAG, \n";
                    lcSqlstatement += "SUM(NVL(DEBIT,0)) DEBIT, \n";
                    lcSqlstatement += "SUM(NVL(CREDIT,0)) CREDIT \n";
                    lcSqlstatement += "FROM LEDGER_SUMMARY \n";
                    lcSqlstatement += "WHERE ENTRY_TYPE = ";
                    lcSqlstatement += "'WFD' \n";
                    lcSqlstatement += "UNION ALL \n";
                    lcSqlstatement = lcSqlstatement + "SELECT 'PARAM' SOURCE_FLAG,'" + lcqtybalvalflag + "' CLEAR_BAL_EDIT_FLAG, \n";
                    lcSqlstatement += "'L' SIDE_FLAG, \n";
                    lcSqlstatement += "SUM(DEBIT) DEBIT, \n";
                    lcSqlstatement += "SUM(NVL(CREDIT,0)) CREDIT \n";
                    lcSqlstatement += "FROM LEDGER_SUMMARY \n";
                    lcSqlstatement += "WHERE ENTRY_TYPE = ";
                    lcSqlstatement += "'OBV' \n";
                    lcSqlstatement += "UNION ALL \n";
                    lcSqlstatement = lcSqlstatement + "SELECT 'PARAM' SOURCE_FLAG,'" + lcqtybalvalflag + "' CLEAR_BAL_EDIT_FLAG, \n";
                    lcSqlstatement += "'R' SIDE_FLAG, \n";
                    lcSqlstatement += "SUM(DEBIT) DEBIT, \n";
                    lcSqlstatement += "SUM(NVL(CREDIT,0)) CREDIT \n";
                    lcSqlstatement += "FROM LEDGER_SUMMARY \n";
                    lcSqlstatement += "WHERE ENTRY_TYPE = ";
                    lcSqlstatement += "'ADJV' \n";
                    lcSqlstatement += "UNION ALL \n";
                    lcSqlstatement = lcSqlstatement + "SELECT 'PARAM' SOURCE_FLAG,'" + lcqtybalvalflag + "' CLEAR_BAL_EDIT_FLAG, \n";
                    lcSqlstatement += "'L' SIDE_FLAG, \n";
                    lcSqlstatement += "SUM(QTY) DEBIT, \n";
                    lcSqlstatement += "SUM(NVL(CLOSING_QTY,0)) CLOSING_QTY \n";
                    lcSqlstatement += "FROM LEDGER_SUMMARY \n";
                    lcSqlstatement += "WHERE STOCK_TYPE = ";
                    lcSqlstatement += "'DEPV' \n";
                    lcSqlstatement += "UNION ALL \n";
                    lcSqlstatement = lcSqlstatement + "SELECT 'PARAM' SOURCE_FLAG,'" + lcqtybalvalflag + "' CLEAR_BAL_EDIT_FLAG, \n";
                    lcSqlstatement += "'R' SIDE_FLAG, \n";
                    lcSqlstatement += "SUM(NVL(DEBIT,0)) DEBIT, \n";
                    lcSqlstatement += "SUM(NVL(CREDIT,0)) CREDIT \n";
                    lcSqlstatement += "FROM LEDGER_SUMMARY \n";
                    lcSqlstatement += "WHERE ENTRY_TYPE = ";
                    lcSqlstatement += "'WFDV' \n";
                    lcSqlstatement += ") SUMM \n";
                    lcSqlstatement += ") X GROUP BY PARTY_CODE \n";
                    lcSqlstatement = lcSqlstatement + "HAVING 'Y' = '" + lcqtybalvalflag + "' \n";
                    lcSqlstatement += ") LS \n";
                    lcSqlstatement += "LEFT JOIN \n";
                    lcSqlstatement += "(SELECT PARTY_CODE,MAX(TRANSFER_DATE) TRANSFER_DATE \n";
                    lcSqlstatement += "FROM CLIENT_TRANSFER \n";
                    lcSqlstatement += "GROUP BY PARTY_CODE \n";
                    lcSqlstatement += "LEFT JOIN \n";
                    lcSqlstatement += "ON TR.PARTY_CODE = LS.PARTY_CODE \n";
                    // The same transfer date and market date cut-offs as the detailed layout apply
                    // here.
                    lcSqlstatement = lcSqlstatement + "WHERE 1=1 " + lcTransferbfwhere;
                    lcSqlstatement = lcSqlstatement + "AND TRUNC(LS.ENTRY_DATE) <= TO_DATE('" + tdMarketdate.ToString("dd/MM/yyy") + "','dd/mm/yyyy') \n";
                    lcSqlstatement += ") STK \n";
                    lcSqlstatement += "ON STK.PARTY_CODE = LS.PARTY_CODE \n";
                    lcSqlstatement += "LEFT JOIN CLIENT_MASTER CM ON CM.PARTY_CODE = LS.PARTY_CODE \n";
                    lcSqlstatement += "AND CM.PRIMARY_YN = 1 \n";
                    lcSqlstatement = lcSqlstatement + "AND CM.ACTIVE = '" + lcqtybalvalflag + "' \n";
                    lcSqlstatement += "LEFT JOIN NBFCADMIN.POA_CLIENTS PC \n";
                    lcSqlstatement += "ON PC.PARTY_CODE = CM.PARTY_CODE \n";
                    lcSqlstatement = lcSqlstatement + "AND CM.PARTY_CODE = :Clientcode \n";
                    lcSqlstatement = lcSqlstatement + lcsubbranchfilterho + lcsubbranchwhere + lcsubbranchwherehq + lcFirmparamfilter2;
                    lcSqlstatement += ") Z \n";
                    lcSqlstatement += "SELECT Z.*, \n";
                    // The summary layout renames the party counters to short names such as
                    // OB_DEBIT and WFD_CREDIT, and it also keeps PARTY1_DBADJ.
                    lcSqlstatement += "NVL(PARTY1_DBOB,0) OB_DEBIT, \n";
                    lcSqlstatement += "NVL(PARTY1_CROB,0) OB_CREDIT, \n";
                    lcSqlstatement += "NVL(PARTY1_DBADJ,0) ADJ_DEBIT, \n";
                    lcSqlstatement += "NVL(PARTY1_CRADJ,0) ADJ_CREDIT, \n";
                    lcSqlstatement += "NVL(PARTY1_DBDEP,0) DEP_DEBIT, \n";
                    lcSqlstatement += "NVL(PARTY1_DBADJ,0) PARTY1_DBADJ, \n";
                    lcSqlstatement += "NVL(PARTY1_CRDEP,0) DEP_CREDIT, \n";
                    lcSqlstatement += "NVL(PARTY1_DBWFD,0) WFD_DEBIT, \n";
                    lcSqlstatement += "NVL(PARTY1_CRWFD,0) WFD_CREDIT, \n";
                    lcSqlstatement += "NVL(TAX_BAL,0) TAX_BAL, \n";
                    lcSqlstatement += "NVL(NONTAX_BAL,0) NONTAX_BAL, \n";
                    lcSqlstatement += "NVL(BAL_BF,0) BAL_BF, \n";
                    lcSqlstatement += "NVL(BAL_CD,0) BAL_CD, \n";
                    lcSqlstatement += "NVL(VALUE_BAL_EDIT_FLAG,'0') VALUE_BAL_EDIT_FLAG, \n";
                    lcSqlstatement += "NVL(PARTY1_DBOB_VALUE,0) PARTY1_DBOB_VALUE, \n";
                    lcSqlstatement += "NVL(PARTY1_CROB_VALUE,0) PARTY1_CROB_VALUE, \n";
                    lcSqlstatement += "NVL(PARTY1_DBADJ_VALUE,0) PARTY1_DBADJ_VALUE, \n";
                    lcSqlstatement += "NVL(PARTY1_CRADJ_VALUE,0) PARTY1_CRADJ_VALUE, \n";
                    lcSqlstatement += "NVL(PARTY1_DBDEP_VALUE,0) PARTY1_DBDEP_VALUE, \n";
                    lcSqlstatement += "NVL(PARTY1_CRDEP_VALUE,0) PARTY1_CRDEP_VALUE, \n";
                    lcSqlstatement += "NVL(PARTY1_DBWFD_VALUE,0) PARTY1_DBWFD_VALUE, \n";
                    lcSqlstatement += "NVL(PARTY1_CRWFD_VALUE,0) PARTY1_CRWFD_VALUE, \n";
                    lcSqlstatement += "NVL(PARTY1_CLOSING_VALUE,0) PARTY1_CLOSING_VALUE, \n";
                    lcSqlstatement += "NVL(PARTY1_CLOSING_BAL,0) PARTY1_CLOSING_BAL, \n";
                    lcSqlstatement += "DECODE(SIGN(NVL(BAL_BF,0)),1,'DR','CR') BAL_BF, \n";
                    lcSqlstatement += "DECODE(SIGN(NVL(BAL_CD,0)),1,'DR','CR') BAL_CD, \n";
                    lcSqlstatement += "DECODE(SIGN(NVL(PARTY1_CLOSING_BAL,0)),1,'1','0') PARTY1_DBCR, \n";
                    // File and link columns come back empty in this layout, whereas the detailed
                    // layout reads them from the FP pivot.
                    lcSqlstatement += "'' FILE_NAME,'' FILE_PATH,'' FOLDER1,'' FOLDER2,'' LINK1,'' LINK2, \n";
                    lcSqlstatement += "'1' RECORD_EXISTS \n";
                    lcSqlstatement += "WHERE ROWNUM >= 1 \n";
                    lcSqlstatement += "FROM DUAL \n";
                    // Rows are grouped and ordered by party code, one per PARTY1_PARTY value.
                    lcSqlstatement += "GROUP BY PARTY1_PARTY \n";
                    lcSqlstatement += "HAVING 1=1 \n";
                    lcSqlstatement += "ORDER BY PARTY1_PARTY \n";
                    lcSqlstatement += " \n";
                }
                // A fresh adapter on the same connection runs the assembled statement. It replaces
                // the parameter lookup adapter in the shared field.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstatement, loLdcommon.gcConn);
                // The ODP.NET command binds by position unless BindByName is set. Setting it lets
                // the single :Clientcode parameter fill every place that name appears.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                // The client code travels as a bind value, so its text is never spliced into the
                // SQL.
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add("Clientcode", tcClientcode);

                System.Data.DataTable loResulttable = new System.Data.DataTable();
                loLdcommon.moDataadapter.Fill(loResulttable);
                // The result table gets the fixed name "." before it is returned to the caller.
                loResulttable.TableName = ".";
                // The success message carries the row count; three rows give "Return Rows - 3".
                loLdcommon.gcErrormessage = "Execution completed Succesfully, Return Rows - " + loResulttable.Rows.Count.ToString();
                // Closing first, then the finally block disposes the connection and clears the
                // field.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // Releases the parameter lookup table, which is no longer needed once the result
                // table is filled.
                loDatatable?.Dispose();
                loDatatable = null;
                lcSqlstatement = null;

                return loResulttable;



            }
            catch (Exception lo_Err)
            {
                // Pulls a line number out of the stack trace when it contains ":line" past
                // position 0. The text from just after ":line " to the end of the trace is kept,
                // so later frames come along too.
                string lcLineno = string.Empty;
                if (System.Text.RegularExpressions.Regex.IsMatch(lo_Err.StackTrace, ":line"))
                {

                    if (System.Text.RegularExpressions.Regex.Match(lo_Err.StackTrace, ":line").Index > 0)
                    {
                        lcLineno = lo_Err.StackTrace.Substring(lo_Err.StackTrace.IndexOf(":line", 0) + 6);

                    }


                }
                // The error text combines the exception message with the current method's name,
                // read through reflection, and the extracted line text.
                loLdcommon.gcErrormessage = "Error in Execution: " + lo_Err.Message + Environment.NewLine + "Stack Trace: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " Method Error Line No" + lcLineno;
                // The log receives the method name, the raw stack trace, the composed message and
                // the SQL built so far, which may be partial or null depending on where the
                // failure happened.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, lo_Err.StackTrace, loLdcommon.gcErrormessage, string.Empty, string.Empty, lcSqlstatement);
                // The catch path also closes before returning null, and finally then disposes the
                // connection.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
                // Runs after every return and every exception. It disposes the adapter and the
                // caller's connection and sets both shared fields to null, so loLdcommon needs a
                // new open connection before the next call.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }

        }


    }

}
