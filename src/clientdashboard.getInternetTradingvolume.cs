/*
 * Builds one long Oracle SQL statement for a single client and runs it, returning the rows as a
 * DataTable. The statement is assembled by appending fixed fragments from the resource classes in
 * three large parts. Each part splices in the firm number, a branch condition built from the
 * login's branch data, an optional start and end date, an optional exchange list and its own
 * variant of the client code filter. All connection, adapter and message state lives on the passed
 * loLdcommon object: gcConn must already be open, gcErrormessage carries the outcome, and
 * moDataadapter holds the adapter while it runs. Every exit, successful or not, disposes the
 * connection and sets gcConn to null, so a caller has to supply a new open connection before
 * calling again.
 */
using System;
using System.Data;
using Microsoft.VisualBasic;
using System.Text.RegularExpressions;

namespace clientdashboard
{
	public partial class clientdashboard : BLL.BllDisposable
	{
	  
        /// <summary>
        /// Returns the filled table, or null when the connection is closed, when a 64-bit OS runs
        /// this as a 32-bit process, when the client code is null or empty, or when any exception
        /// is thrown; gcErrormessage explains a null. tnEntiredates of 0 restricts the rows to
        /// tdStartdate..tdEnddate and any other value drops the date bounds. tnStrikepriceplusprem
        /// of 1 selects the longer of two middle blocks in the first part, and any other value
        /// selects the shorter one.
        /// </summary>
        public System.Data.DataTable getInternetTradingvolume(int tnEntiredates, System.DateTime tdStartdate
        , System.DateTime tdEnddate, string tcExchangefilter, Ldcommon.ldclasslibrary loLdcommon, int tnStrikepriceplusprem,string tcClientcode)
        {
            // Declared outside the try so the catch can hand it to the error log; if the failure
            // happens before assembly starts, the logged text is still empty.
            string lcSqlstr = string.Empty;
            // The finally below runs on every exit, including the early precondition returns, so
            // the adapter and the connection are released on all paths.
            try
            {
                //DATABASE CONNECTION..
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    // Nothing has been built yet, so the method only records the message and
                    // returns; the finally still disposes gcConn and sets it to null.
                    loLdcommon.gcErrormessage = ResourcesMsg.MessageResource.NO_SERVER_CONNECTION;
                    return null;
                }
                //Check For 32 Bit Stations
                if (Environment.Is64BitOperatingSystem)
                {
                    // Only the mix of a 64-bit OS and a 32-bit process is rejected; on a 32-bit OS
                    // the check passes. The connection is closed here and then disposed again in
                    // the finally.
                    if (!Environment.Is64BitProcess)
                    {
                        // The message comes from the resource class; a caller can show it directly
                        // because the method returns null right after.
                        loLdcommon.gcErrormessage = ResourcesMsg.MessageResource.ERROR_32BIT_NSM;
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        return null;
                    }
                }
                // Must run before the Replace call below, which would throw on a null client code;
                // an empty code is rejected the same way.
                if (string.IsNullOrEmpty(tcClientcode))
                {
                    loLdcommon.gcErrormessage = ResourcesMsg.MessageResource.NO_CLIENT;
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }
                // Stays empty unless the branch rules below build something, and an empty value
                // adds nothing where it is spliced into the SQL.
                string lcBranchcondition = "";
                string lcFamilyntlbranchcondition = "";
                // Substring(0, 1) throws on an empty gcBranchid; that exception is caught below
                // and turns into a null result. A branch condition is built only when the first
                // character equals the NTL resource and the whole id is not NTL003.
                if (loLdcommon.gcBranchid.Substring(0, 1) == ResourcesMsg.MessageResource.NTL) 
                {
                    if (loLdcommon.gcBranchid != ResourcesMsg.MessageResource.NTL003)
                    {
                        // gnSubho of 1 chooses the sub-branch forms below; any other value uses
                        // the single-branch condition built from gcBranchcode.
                        if (loLdcommon.gnSubho == 1)
                        {
                            int lnBranchcodeindex = 0;
                            // Lists of up to 75 codes, or any list when gnIndividuallogin is 1,
                            // are spelled out code by code; longer lists use the firm number and
                            // user id form further down instead.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1 )
                            {
                                lcBranchcondition = ResourcesMsg.MessageResource.HOBRMAST;
                                // Each code is wrapped as LP + code + CQ. If the next entry is
                                // non-blank, IBOI goes between them; a blank next entry appends UG
                                // and ends the loop, so trailing blanks are never listed. For
                                // ["A", "B", " "] this gives HOBRMAST, LP A CQ, IBOI, LP B CQ, UG.
                                // For ["A", "B"] the loop adds nothing after B's CQ, and an empty
                                // array leaves only HOBRMAST.
                                for (; lnBranchcodeindex <= (loLdcommon.gaSubbranchho.Length - 1); lnBranchcodeindex++)
                                {
                                    lcBranchcondition = lcBranchcondition + ResourcesMsg.MessageResource.LP + loLdcommon.gaSubbranchho[lnBranchcodeindex] + ResourcesMsg.MessageResource.CQ;
                                    if (lnBranchcodeindex + 1 <= (loLdcommon.gaSubbranchho.Length - 1))
                                    {
                                        // Trim() means an entry of spaces only counts as blank and
                                        // stops the list just like an empty one.
                                        if (loLdcommon.gaSubbranchho[lnBranchcodeindex + 1].Trim() != string.Empty)
                                        {
                                            lcBranchcondition = lcBranchcondition + ResourcesMsg.MessageResource.IBOI;
                                        }
                                        else
                                        {
                                            lcBranchcondition = lcBranchcondition + ResourcesMsg.MessageResource.UG;
                                            break;
                                        }
                                    }
                                }
                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                                {
                                    //added clients mapped to relationship manager
                                    lcFamilyntlbranchcondition = ResourcesMsg.MessageResource.FAMMAST1512;

                                    lnBranchcodeindex = 0;
                                    for (; lnBranchcodeindex <= (loLdcommon.gaSubbranchcode.Length - 1); lnBranchcodeindex++)
                                    {
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcFamilyntlbranchcondition = lcFamilyntlbranchcondition + ResourcesMsg.MessageResource.famcod + loLdcommon.gaSubbranchcode[lnBranchcodeindex] + ResourcesMsg.MessageResource.CQ;
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcFamilyntlbranchcondition = lcFamilyntlbranchcondition + ResourcesMsg.MessageResource.SUBCOD + loLdcommon.gaSubbranchcode[lnBranchcodeindex] + ResourcesMsg.MessageResource.CQ;
                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcFamilyntlbranchcondition = lcFamilyntlbranchcondition + ResourcesMsg.MessageResource.DEALER_CODE + loLdcommon.gaSubbranchcode[lnBranchcodeindex] + ResourcesMsg.MessageResource.CQ;
                                        }//Add CURDEALER TAG
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            lcFamilyntlbranchcondition = lcFamilyntlbranchcondition + ResourcesMsg.MessageResource.CURDEALER + loLdcommon.gaSubbranchcode[lnBranchcodeindex] + ResourcesMsg.MessageResource.CQ;
                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcFamilyntlbranchcondition = lcFamilyntlbranchcondition + ResourcesMsg.MessageResource.TEAMLEADER + loLdcommon.gaSubbranchcode[lnBranchcodeindex] + ResourcesMsg.MessageResource.CQ;
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcFamilyntlbranchcondition = lcFamilyntlbranchcondition + ResourcesMsg.MessageResource.INTRODUCER + loLdcommon.gaSubbranchcode[lnBranchcodeindex] + ResourcesMsg.MessageResource.CQ;
                                        }
                                        else
                                        {
                                            lcFamilyntlbranchcondition = lcFamilyntlbranchcondition + ResourcesMsg.MessageResource.rm_code + loLdcommon.gaSubbranchcode[lnBranchcodeindex] + ResourcesMsg.MessageResource.CQ;
                                        }

                                        if (lnBranchcodeindex + 1 <= (loLdcommon.gaSubbranchcode.Length - 1))
                                        {
                                            if (loLdcommon.gaSubbranchcode[lnBranchcodeindex + 1].Trim() != string.Empty)
                                            {
                                                lcFamilyntlbranchcondition = lcFamilyntlbranchcondition + ResourcesMsg.MessageResource.IBOI;
                                            }
                                            else
                                            {
                                                lcFamilyntlbranchcondition = lcFamilyntlbranchcondition + ResourcesMsg.MessageResource.UG;
                                                break;
                                            }
                                        }
                                    }

                                }
                            }
                            else
                            {
                                // Chosen when more than 75 sub-branch codes exist and
                                // gnIndividuallogin is not 1: firm number and user id are embedded
                                // between the resource pieces, and OR1 is appended last.
                                lcBranchcondition = ResourcesMsg.MessageResource.BRMAST_BM7500;
                                lcBranchcondition = lcBranchcondition + ResourcesMsg.MessageResource.BRTYPE7803 + loLdcommon.gcFirmnumber + ResourcesMsg.MessageResource.USERC + loLdcommon.gcUserid + ResourcesMsg.MessageResource.CQ;
                                lcBranchcondition = lcBranchcondition + ResourcesMsg.MessageResource.OR1;
                            }
                        }
                        else
                        {
                            // A single branch code placed between two fixed fragments; this path
                            // is used when gnSubho is not 1.
                            lcBranchcondition = ResourcesMsg.MessageResource.RBC45441 + loLdcommon.gcBranchcode + ResourcesMsg.MessageResource.ITV144967;
                        }
                    }

                }
                // Each single quote in the client code is doubled before any splitting, so all
                // three filter variants below carry the escaped text.
                tcClientcode = tcClientcode.Replace("'", "''");
                // Three variants of the same input, made with splitter modes 1, 2 and 22; they are
                // used in the first, second and third parts of the statement respectively, so
                // their order matters.
                string lcClientcodefilter = loLdcommon.Inputstringsplitter(tcClientcode, 1);
                string lcClientcodefilteronly = loLdcommon.Inputstringsplitter(tcClientcode, 2);
                string lcClientcodefilterclient1= loLdcommon.Inputstringsplitter(tcClientcode, 22);

                // Quotes are doubled only when a filter is present; a null or empty filter is left
                // as is, and all three exchange clauses are skipped.
                if (!string.IsNullOrEmpty(tcExchangefilter))
                    tcExchangefilter = tcExchangefilter.Replace("'", "''");

                // First part of the statement. Every fragment is appended in a fixed order to make
                // one SQL text, and some fragments, such as ITV250320 and ITV251006, appear more
                // than once on purpose. Moving, dropping or reordering any line changes the
                // resulting SQL.
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV249000;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV249033;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV249124;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV249161;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV249323;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV249388;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV249548;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV249712;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV25276;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV249773;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV249834;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV249901;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV250055;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV250164;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV250211;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV250320;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV250383;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV250549;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV250721;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV250836;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV251006;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV251172;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV251344;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV251459;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV251629;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV231908;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV250320;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV250383;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV251690;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV250721;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV251856;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV251006;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV252020;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV251344;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV252186;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV251629;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV252350;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV252473;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV252518;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV252615;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV252722;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV252773;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV252828;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV252473;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV252903;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV252615;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV252722;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV252773;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV253000;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV253075;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV253200;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV253319;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV253455;
                // The firm number is placed between ITV253599 and CQ here, and again in the second
                // and third parts.
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV253599 + loLdcommon.gcFirmnumber + ResourcesMsg.MessageResource.CQ;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV253678;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV253765;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV253903;
                // The branch condition is appended as built; in this first part it goes in without
                // the substitutions the later parts apply.
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV233967 + lcBranchcondition;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV253990;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV254069;

                // A date bound is added only when tnEntiredates is exactly 0. Both dates are
                // formatted with the D33 format resource and closed with CF705, and the same
                // pattern repeats in all three parts.
                if (tnEntiredates == 0)
                {
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ANDTR430 + tdStartdate.ToString(ResourcesMsg.MessageResource.D33) + ResourcesMsg.MessageResource.CF705;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ATRD374 + tdEnddate.ToString(ResourcesMsg.MessageResource.D33) + ResourcesMsg.MessageResource.CF705;
                }
                // Every COMMA255 in the exchange list is replaced with APOSTROPHE1 before the list
                // sits between FAMMAST5062 and ITV504. The later parts use different replacement
                // resources, APOSTROPHE3816 and ITV22930.
                if (!string.IsNullOrEmpty(tcExchangefilter))
                {
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.FAMMAST5062 + tcExchangefilter.Replace(ResourcesMsg.MessageResource.COMMA255, ResourcesMsg.MessageResource.APOSTROPHE1) + ResourcesMsg.MessageResource.ITV504;
                }
                // The first client filter variant (mode 1) is wrapped on both sides by the c12
                // resource.
                lcSqlstr = lcSqlstr + ResourcesMsg.MestBrowtrade_edit.c12 + lcClientcodefilter + ResourcesMsg.MestBrowtrade_edit.c12;
                // The rest of the first part follows. The fragment list repeats several entries,
                // such as ITV254538, ITV254741 and ITV255136, that must stay where they are.
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV254442;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV254477;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV254538;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV254577;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV254741;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV254808;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV254970;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV255136;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV255199;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV255244;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV255307;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV239491;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV255342;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV254538;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV255439;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV255595;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV254741;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV255757;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV255917;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV255136;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV255199;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV255244;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV256079;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV256148;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV256300;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV256415;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV256464;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV256579;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV256646;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV256872;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV257010;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV257202;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV257438;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV257628;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV256872;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV257010;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV257854;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV257438;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV258090;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV258163;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV258240;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV12449;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV258365;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV258434;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV258662;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV258802;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV259038;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV259276;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV259510;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV258662;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV259738;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV259974;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV260212;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV260446;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV106653;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV260521;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV260638;

                // Only the value 1 takes the longer block. Both blocks open with ITV260719 and
                // ITV260766 and share the ITV252722 to ITV252828 run, but the longer one uses a
                // longer run of fragments in place of the single ITV261900 that the shorter one
                // uses, and each closes differently (ITV261823 and ITV262021).
                if (tnStrikepriceplusprem == 1)
                {
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV260719;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV260766;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV250320;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV260869;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV261015;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV261124;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV261193;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV261337;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV252722;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV252773;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV252828;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV260719;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV261436;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV250320;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV260869;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV261015;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV261124;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV261193;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV261337;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV231908;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV114784;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV261539;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV261616;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV12083;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV261691;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV12243;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV12449;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV12504;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV261823;
                }
                else
                {
                    // The shorter block, taken for any tnStrikepriceplusprem other than 1,
                    // including 0 and negative values.
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV260719;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV260766;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV261900;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV252722;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV252773;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV252828;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV260719;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV261436;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV261900;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV231908;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV114784;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV261539;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV262021;
                }
                // Second part of the statement. It repeats the firm, branch, date, exchange and
                // client clauses with its own fragments.
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV262155;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV262274;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV262408;
                // The same firm number splice as in the first part, with this part's leading
                // fragment.
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV262550 + loLdcommon.gcFirmnumber + ResourcesMsg.MessageResource.CQ;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV262631;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV262720;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV262809;
                // The branch condition is reused with every ITV262956 replaced by ITV262969, which
                // adapts the same condition to this part. When no condition was built, the Replace
                // has nothing to change and an empty string is appended.
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV262949 + lcBranchcondition.Replace(ResourcesMsg.MessageResource.ITV262956, ResourcesMsg.MessageResource.ITV262969);
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV262986;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV263067;

                // Same date rule as the first part: bounds only when tnEntiredates is 0, using
                // this part's two leading fragments.
                if (tnEntiredates == 0)
                {
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV263207 + tdStartdate.ToString(ResourcesMsg.MessageResource.D33) + ResourcesMsg.MessageResource.CF705;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV263294 + tdEnddate.ToString(ResourcesMsg.MessageResource.D33) + ResourcesMsg.MessageResource.CF705;
                }
                // The exchange list again, with each COMMA255 replaced by APOSTROPHE3816 in this
                // part.
                if (!string.IsNullOrEmpty(tcExchangefilter))
                {
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV263381 + tcExchangefilter.Replace(ResourcesMsg.MessageResource.COMMA255, ResourcesMsg.MessageResource.APOSTROPHE3816) + ResourcesMsg.MessageResource.ITV504;
                }
                // Second client filter variant (splitter mode 2), wrapped in c12 like the first.
                lcSqlstr = lcSqlstr + ResourcesMsg.MestBrowtrade_edit.c12 + lcClientcodefilteronly + ResourcesMsg.MestBrowtrade_edit.c12;
                // Third part of the statement. It starts with fragments that also appear near the
                // start of the first part, such as ITV249124, ITV249323 and ITV249712.
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV263448;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV263481;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV249124;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV263544;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV263698;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV249323;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV263858;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV264016;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV249712;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV25276;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV249773;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV255307;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV264176;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV264191;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV238404;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV264224;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV264325;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV264360;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV264508;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV264662;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV264725;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV264877;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV249712;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV25276;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV249773;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV265033;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV265098;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV265215;
                // Firm number splice for the third part.
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV265292 + loLdcommon.gcFirmnumber + ResourcesMsg.MessageResource.CQ;
                // The third copy of the branch condition, this time with ITV265410 replaced by
                // ITV265435.
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV265383 + lcBranchcondition.Replace(ResourcesMsg.MessageResource.ITV265410, ResourcesMsg.MessageResource.ITV265435);

                // Third date restriction, added under the same tnEntiredates == 0 rule.
                if (tnEntiredates == 0)
                {
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV265482 + tdStartdate.ToString(ResourcesMsg.MessageResource.D33) + ResourcesMsg.MessageResource.CF705;
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV265579 + tdEnddate.ToString(ResourcesMsg.MessageResource.D33) + ResourcesMsg.MessageResource.CF705;
                }
                // Third exchange clause, with each COMMA255 replaced by ITV22930.
                if (!string.IsNullOrEmpty(tcExchangefilter))
                {
                    lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV265676 + tcExchangefilter.Replace(ResourcesMsg.MessageResource.COMMA255, ResourcesMsg.MessageResource.ITV22930) + ResourcesMsg.MessageResource.ITV504;
                }
                // Third client filter variant (splitter mode 22).
                lcSqlstr = lcSqlstr + ResourcesMsg.MestBrowtrade_edit.c12 + lcClientcodefilterclient1 + ResourcesMsg.MestBrowtrade_edit.c12;
                // The closing fragments finish the statement; nothing else is appended after
                // ITV269280.
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV8960;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV265753;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV265822;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV265855;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV266001;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV266153;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV266214;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV266364;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV266518;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV15074;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV266577;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV266636;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV9231;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV266669;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV266708;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV266809;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV266910;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV267042;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV267157;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV267264;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV267371;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV267478;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV267583;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV267644;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV267691;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV267774;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV267857;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV267962;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV268067;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV268192;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV268301;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV268402;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV268503;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV268604;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV268705;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV268826;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV268994;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV269071;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV269148;
                lcSqlstr = lcSqlstr + ResourcesMsg.MessageResource.ITV269280;
                                       
                // The adapter is stored on loLdcommon rather than in a local so the finally block
                // can dispose it whether Fill succeeds or throws.
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSqlstr, loLdcommon.gcConn);
                System.Data.DataTable loDatatable = new System.Data.DataTable();

                // gcConn is already open here, so Fill runs on it and leaves it open; it is closed
                // explicitly afterwards.
                loLdcommon.moDataadapter.Fill(loDatatable);
               
                // On success gcErrormessage holds c10 followed by the row count; for 12 rows that
                // is c10 + "12". Callers that read the message after success get this count, not
                // an empty string.
                loLdcommon.gcErrormessage = ResourcesMsg.MestBrowtrade_edit.c10 + loDatatable.Rows.Count.ToString();

                //DATABASE CONNECTION CLOSE
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                lcSqlstr = null;
                // A table with zero rows is still returned as a table, not null. Null is kept for
                // the failure paths.
                return loDatatable;
            }
            catch (Exception ex)
            {
                // Stays 0 unless a line number can be read from the stack trace.
                Int32 lnLineno = 0;
                if (Regex.IsMatch(ex.StackTrace, ResourcesMsg.MessageResource.lineno))
                {
                    // A match at position 0 is ignored and leaves the line number at 0.
                    if (Regex.Match(ex.StackTrace, ResourcesMsg.MessageResource.lineno).Index > 0)
                    {
                        // Starts reading six characters past the first LINE1 occurrence and takes
                        // any leading digits. Conversion.Val turns an empty digit run into 0, so a
                        // trace with no digits there still gives 0 instead of an exception.
                        lnLineno = System.Convert.ToInt32(Conversion.Val(Regex.Match(ex.StackTrace.Substring(ex.StackTrace.IndexOf(ResourcesMsg.MessageResource.LINE1, 0) + 6), @"^\d*").Value));
                    }
                }

                // The message is built as c11, the exception text, a newline, c13, this method's
                // name, LINENUMBER and the extracted number. It replaces any message set earlier
                // in the call.
                loLdcommon.gcErrormessage = ResourcesMsg.MestBrowtrade_edit.c11 + ex.Message + Environment.NewLine + ResourcesMsg.MestBrowtrade_edit.c13 + System.Reflection.MethodBase.GetCurrentMethod().Name + ResourcesMsg.MessageResource.LINENUMBER + lnLineno.ToString();
                // The connection is closed before the error log is written. The log call then
                // receives the method name, stack trace, composed message, firm number, user id
                // joined to the login IP, and whatever SQL text was built before the failure.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                //LASTUPDATE FIRST IN ERROR LOG WRITE...
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlstr);

                // Returning null together with gcErrormessage is how every failure path reports
                // back, so callers have to test for null.
                return null;
            }
            finally
            {
                // Runs after every return above. The adapter is disposed only if one was created,
                // since a precondition failure leaves it unset.
                if (loLdcommon.moDataadapter != null)
                    loLdcommon.moDataadapter.Dispose();
                loLdcommon.moDataadapter = null;
                // The connection is disposed and cleared on every path, including success, so
                // loLdcommon has no usable gcConn after this method; the next database call needs
                // a new connection assigned first.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }


    }
}
