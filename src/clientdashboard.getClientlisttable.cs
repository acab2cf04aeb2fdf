/*
 * Builds and runs one SQL query that lists client rows from BccClient for the firm in loLdcommon,
 * and returns them as a DataTable. The method first checks that the shared connection is open and
 * that the process is not a 32-bit process on a 64-bit OS. It then builds a branch filter and a
 * link filter from the login state held on loLdcommon. Next it adds those filters to a column list
 * chosen by the absolute value of tnAngleselection and fills the table through an Oracle data
 * adapter. The finally block disposes the adapter and the connection stored on loLdcommon and sets
 * both to null, so every call uses up the connection it was given.
 */
using BLL;
using System;
using System.Data;

namespace clientdashboard
{
    public partial class clientdashboard : BllDisposable
    {
        /// <summary>
        /// The body reads tnAngleselection, tcOrdercriteria, tcMainstring, tcSubstring and
        /// loLdcommon. Callers see the outcome in two places: a non-null table with gcErrormessage
        /// set to a row count on success, or null with gcErrormessage set to an E-coded message on
        /// any failure.
        /// </summary>
        public DataTable getClientlisttable(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcOrdercriteria, string tcMainstring, string tcSubstring, string tcBackend, Ldcommon.ldclasslibrary loLdcommon)
        {
            // Declared before the try so the catch block can pass whatever SQL text was built up
            // to the failure point to the error log.
            var selectstring = string.Empty;
            string lcBranchfilter, lcLinkfilter;
            Int32 lnI;
            try
            {
                // The caller must open gcConn before calling, because the method never opens it.
                // Even on this early return, the finally block still disposes gcConn and sets it
                // to null.
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "E6003 - Unable to open the connection to database ... please try again";
                    return null;
                }
                // Stops when the process runs as 32-bit on a 64-bit OS. It closes the connection
                // here, and the finally block disposes it as well.
                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = "E6114 - Error " + "Thick Mode - 32-Bit not supported. " + - 1 + "002223  " + "Please configure your IIS Server for 64-bit and not 32-bit (ensure that the IIS Application Pool can execute  as 64-bit apps) - this project is not able to execute as a 32-bit program! : " + string.Empty;
                    // Closing is guarded by the state check, so the connection is closed only when
                    // it is currently open.
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                // Both filters start empty. When gcBranchid does not start with "C", or equals
                // "CHO", they stay empty and the query is limited only by firm number and the
                // caller's strings.
                lcBranchfilter = "";
                lcLinkfilter = "";
                // Substring(0, 1) needs at least one character. An empty gcBranchid throws here,
                // and the catch block turns that into an E6109 message.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "C")
                {
                    if (loLdcommon.gcBranchid != "CHO")
                    {
                        // When gnSubho is 1, the filter covers a set of branches and may also get
                        // a link filter. Otherwise it is a single equality on gcBranchcode, shown
                        // in the else branch below.
                        if (loLdcommon.gnSubho == 1)
                        {
                            // Small branch lists, or any individual login, are written inline as
                            // an OR chain. Lists longer than 75 entries for other logins are
                            // matched through a subquery on vBranchLimit instead.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                lcBranchfilter = " And ( ";
                                // Builds the OR chain and stops at the first blank entry after the
                                // current one. For example, {"B1","B2",""} with |tnAngleselection|
                                // of 1 gives " And (  scBranch1 ='B1'   or  scBranch1 ='B2'   ) ",
                                // because the blank third entry closes the parenthesis and breaks
                                // the loop.
                                for (lnI = 0; lnI <= loLdcommon.gaSubbranchho.Length - 1; lnI++)
                                {
                                    // The branch column depends on the query shape: scBranch1 when
                                    // |tnAngleselection| is 1, and Branch1 for every other value.
                                    // Negative selections behave like their positive counterparts
                                    // because of Math.Abs.
                                    if (Math.Abs(tnAngleselection) == 1)
                                    {
                                        lcBranchfilter = lcBranchfilter + " scBranch1 =" + "'" + loLdcommon.gaSubbranchho[lnI] + "'" + "  ";
                                    }
                                    else
                                    {
                                        lcBranchfilter = lcBranchfilter + " Branch1 =" + "'" + loLdcommon.gaSubbranchho[lnI] + "'" + "  ";
                                    }
                                    // The entry after the current one decides the joiner. A
                                    // non-blank next entry adds " or ", a blank one closes the
                                    // group and ends the loop, and having no next entry at all
                                    // closes the group as the last element.
                                    if ((lnI + 1) <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[lnI + 1].Trim() != string.Empty)
                                        {
                                            lcBranchfilter = lcBranchfilter + " or ";
                                        }
                                        else
                                        {
                                            lcBranchfilter = lcBranchfilter + " ) ";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // Reached only on the last array element, so the group is
                                        // closed exactly once when no blank entry ends the loop
                                        // earlier.
                                        lcBranchfilter = lcBranchfilter + " ) ";
                                    }
                                }
                            }
                            else
                            {
                                // The subquery form keeps the SQL short for long lists. Like the
                                // inline form, it uses scBranch1 or Branch1 depending on
                                // |tnAngleselection|.
                                if (Math.Abs(tnAngleselection) == 1)
                                {
                                    lcBranchfilter = " And ( scBranch1 in ";
                                    // Firm number and user id are spliced in as bare text with no
                                    // quotes, so they must already be valid SQL literals for the
                                    // columns they are compared with.
                                    lcBranchfilter = lcBranchfilter + " (Select scbranch1 from vBranchLimit where firmnumber = " + loLdcommon.gcFirmnumber + " and userid = " + loLdcommon.gcUserid + ")  ";
                                    lcBranchfilter += " ) ";
                                }
                                else
                                {
                                    lcBranchfilter = " And ( Branch1 in ";
                                    lcBranchfilter = lcBranchfilter + " (Select Branch1 from vBranchLimit where firmnumber = " + loLdcommon.gcFirmnumber + " and userid = " + loLdcommon.gcUserid + ")  ";
                                    lcBranchfilter += " ) ";
                                }

                            }
                            // The link filter is built only inside the gnSubho branch and only
                            // when at least one of these eight flags is 1. It is appended after
                            // the branch filter as a separate " And ( ... ) " group.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
                            {
                                lcLinkfilter += " And ( ";
                                // Uses the same joining and early-stop rules as the branch loop,
                                // but over gaSubbranchcode. Each entry produces one condition on
                                // the column picked by the flags below.
                                for (lnI = 0; lnI <= loLdcommon.gaSubbranchcode.Length - 1; lnI++)
                                {
                                    // The flags are checked in a fixed order: family, sub-family,
                                    // dealer, current dealer, cross dealer, team leader,
                                    // introducer, and finally relationship. Only the first flag
                                    // set to 1 decides the column, even when several are set.
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcLinkfilter = lcLinkfilter + " scWrappedfamilykey =" + "'" + loLdcommon.gaSubbranchcode[lnI] + "'" + "  ";
                                    }
                                    else
                                    {
                                        if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcLinkfilter = lcLinkfilter + " scSubKey =" + "'" + loLdcommon.gaSubbranchcode[lnI] + "'" + "  ";
                                        }
                                        else
                                        {
                                            if (loLdcommon.gnDealerfilter == 1)
                                            {
                                                lcLinkfilter = lcLinkfilter + " scDealerKeyenningroup =" + "'" + loLdcommon.gaSubbranchcode[lnI] + "'" + "  ";
                                            }
                                            else
                                            {
                                                if (loLdcommon.gnCurDealerfilter == 1)
                                                {
                                                    lcLinkfilter = lcLinkfilter + " scVarIntroducerkey =" + "'" + loLdcommon.gaSubbranchcode[lnI] + "'" + "  ";
                                                }
                                                else
                                                {
                                                    if (loLdcommon.gnCrossdealerfilter == 1)
                                                    {
                                                        // The cross-dealer case matches a code against
                                                        // either the dealer key or the introducer key. Both
                                                        // comparisons for one entry are joined by OR inside
                                                        // the same group.
                                                        lcLinkfilter = lcLinkfilter + " scDealerKeyenningroup =" + "'" + loLdcommon.gaSubbranchcode[lnI] + "'" + "  OR  scIntroducerkey  =" + "'" + loLdcommon.gaSubbranchcode[lnI] + "'" + "  ";
                                                    }
                                                    else
                                                    {
                                                        if (loLdcommon.gnTeamleaderfilter == 1)
                                                        {
                                                            lcLinkfilter = lcLinkfilter + " scTeamleaderkey =" + "'" + loLdcommon.gaSubbranchcode[lnI] + "'" + "  ";
                                                        }
                                                        else
                                                        {
                                                            if (loLdcommon.gnIntroducerfilter == 1)
                                                            {
                                                                lcLinkfilter = lcLinkfilter + " scIntroducerkey =" + "'" + loLdcommon.gaSubbranchcode[lnI] + "'" + "  ";
                                                            }
                                                            else
                                                            {
                                                                // This is the fallback when none of the earlier
                                                                // seven flags is 1. Because of the outer condition,
                                                                // that can happen only when gnRelationshipfilter is
                                                                // 1.
                                                                lcLinkfilter = lcLinkfilter + " scRelationshipkey =" + "'" + loLdcommon.gaSubbranchcode[lnI] + "'" + "  ";
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // Same termination rule as the branch loop. For example, codes
                                    // {"K1",""} with only gnIntroducerfilter set give " And (
                                    // scIntroducerkey ='K1'   ) ".
                                    if ((lnI + 1) <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[lnI + 1].Trim() != string.Empty)
                                        {
                                            lcLinkfilter = lcLinkfilter + " or ";
                                        }
                                        else
                                        {
                                            lcLinkfilter = lcLinkfilter + " ) ";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcLinkfilter = lcLinkfilter + " ) ";
                                    }
                                }

                            }

                        }
                        else
                        {
                            // With gnSubho not 1, the whole branch filter is one quoted equality
                            // on gcBranchcode. No link filter is built in this case.
                            if (Math.Abs(tnAngleselection) == 1)
                            {
                                lcBranchfilter = lcBranchfilter + " And ( scBranch1 =" + "'" + loLdcommon.gcBranchcode + "'" + " )";
                            }
                            else
                            {
                                lcBranchfilter = lcBranchfilter + " And ( Branch1 =" + "'" + loLdcommon.gcBranchcode + "'" + " )";
                            }
                        }
                    }
                }
                // Only absolute values 1 and 2 build a query. Any other value leaves selectstring
                // empty, and that empty text is still passed to the data adapter below.
                switch (Math.Abs(tnAngleselection))
                {
                    // Shape 1 writes the same column list, source and filters twice and joins them
                    // with UNION. A UNION also drops duplicate rows, and the ORDER BY added at the
                    // end applies to the combined result.
                    case 1:
                        selectstring = " Select ";
                        selectstring += " scClientid,";
                        selectstring += " scChtName,";
                        selectstring += " scFamilyno,";
                        selectstring += " scClienttypecode,   ";
                        selectstring += " scChtoriginno,    ";
                        selectstring += " scCht," + Environment.NewLine;
                        selectstring += " scSort, " + Environment.NewLine;
                        selectstring += " scSecondsort, " + Environment.NewLine;
                        selectstring += " scName, " + Environment.NewLine;
                        selectstring += " nugSt," + Environment.NewLine;
                        selectstring += " dtePost, " + Environment.NewLine;
                        selectstring += " scEmail,  " + Environment.NewLine;
                        selectstring += " scBirthday,  " + Environment.NewLine;
                        selectstring += " scLastappdate, " + Environment.NewLine;
                        selectstring += " scDealerKeyenningroup, " + Environment.NewLine;
                        selectstring += " scIntroducerkey,  " + Environment.NewLine;
                        selectstring += " scSplintco,  " + Environment.NewLine;
                        selectstring += " scSubKey,  " + Environment.NewLine;
                        selectstring += " scCntNo,  " + Environment.NewLine;
                        selectstring += " scCmobile, " + Environment.NewLine;
                        selectstring += " scCHomePhone, " + Environment.NewLine;
                        selectstring += " scCBusPhne,  " + Environment.NewLine;
                        selectstring += " scResidentialaddress8, " + Environment.NewLine;
                        selectstring += " scBusinessaddress8, " + Environment.NewLine;
                        selectstring += " scCIntroducerName, " + Environment.NewLine;
                        selectstring += " scCDealerName, " + Environment.NewLine;
                        selectstring += " scSubName, " + Environment.NewLine;
                        selectstring += " scCRltnshp,  " + Environment.NewLine;
                        selectstring += " scCRltnshpDesc, " + Environment.NewLine;
                        //Relationship

                        selectstring += " scWrappedfamilykey, " + Environment.NewLine;
                        selectstring += " scSurname, " + Environment.NewLine;
                        selectstring += " scFirstname, " + Environment.NewLine;
                        selectstring += " scSecondname, " + Environment.NewLine;
                        selectstring += " scLastappstsowner,  " + Environment.NewLine;
                        selectstring += " scJointappstsowner,  " + Environment.NewLine;
                        selectstring += " scVarIntroducerkey, " + Environment.NewLine;
                        selectstring += " Branch1 " + Environment.NewLine;

                        // Adds a computed banaccess column. It is 0 when VVVNaughtyCust has a row
                        // for this firm and user with dldate equal to getdate(), and 1 otherwise.
                        // The second SELECT adds the same column under the same flag so both
                        // halves of the UNION keep equal column counts.
                        if (loLdcommon.gnAccessControl == 1)
                        {
                            selectstring += " , " + Environment.NewLine;
                            selectstring += " iif(exists(select 1 from VVVNaughtyCust where firmnumber = " + loLdcommon.gcFirmnumber + Environment.NewLine;
                            selectstring += " and dldate = getdate() " + Environment.NewLine;
                            selectstring += " and userid = " + loLdcommon.gcUserid + "),0,1) as banaccess" + Environment.NewLine;
                        }

                        // The WHERE clause starts with the firm-number equality. Everything
                        // appended after it must begin with its own And or Or to keep the clause
                        // valid.
                        selectstring = selectstring + " From " + "dbo." + "BccClient" + " (nolock) " + "  Where   scFirmno  = " + loLdcommon.gcFirmnumber + "  ";
                        selectstring += Environment.NewLine;
                        // The caller's main and sub strings are inserted verbatim, ahead of the
                        // generated branch and link filters, and both must be empty or start with
                        // a conjunction. Each generated filter starts with " And (" for the same
                        // reason.
                        selectstring = selectstring + tcMainstring + tcSubstring + lcBranchfilter + lcLinkfilter;
                        // The UNION keyword is followed by the second SELECT, which begins on the
                        // next line.
                        selectstring += " Union" + Environment.NewLine;

                        // The second half of the UNION begins here and must list the same columns
                        // in the same order as the first half.
                        selectstring = selectstring + " Select ";
                        selectstring += " scClientid,";
                        selectstring += " scChtName,";
                        selectstring += " scFamilyno,";
                        selectstring += " scClienttypecode,   ";
                        selectstring += " scChtoriginno,    ";
                        selectstring += " scCht," + Environment.NewLine;

                        selectstring += " scSort, " + Environment.NewLine;
                        selectstring += " scSecondsort, " + Environment.NewLine;
                        selectstring += " scName, " + Environment.NewLine;
                        selectstring += " nugSt," + Environment.NewLine;
                        selectstring += " dtePost, " + Environment.NewLine;
                        selectstring += " scEmail,  " + Environment.NewLine;
                        selectstring += " scBirthday,  " + Environment.NewLine;
                        selectstring += " scLastappdate, " + Environment.NewLine;
                        selectstring += " scDealerKeyenningroup, " + Environment.NewLine;
                        selectstring += " scIntroducerkey,  " + Environment.NewLine;
                        selectstring += " scSplintco,  " + Environment.NewLine;
                        selectstring += " scSubKey,  " + Environment.NewLine;
                        selectstring += " scCntNo,  " + Environment.NewLine;
                        selectstring += " scCmobile, " + Environment.NewLine;
                        selectstring += " scCHomePhone, " + Environment.NewLine;
                        selectstring += " scCBusPhne,  " + Environment.NewLine;
                        selectstring += " scResidentialaddress8, " + Environment.NewLine;
                        selectstring += " scBusinessaddress8, " + Environment.NewLine;
                        selectstring += " scCIntroducerName, " + Environment.NewLine;
                        selectstring += " scCDealerName, " + Environment.NewLine;
                        selectstring += " scSubName, " + Environment.NewLine;
                        selectstring += " scCRltnshp,  " + Environment.NewLine;
                        selectstring += " scCRltnshpDesc, " + Environment.NewLine;

                        //Relationship
                        selectstring += " scWrappedfamilykey, " + Environment.NewLine;
                        selectstring += " scSurname, " + Environment.NewLine;
                        selectstring += " scFirstname, " + Environment.NewLine;
                        selectstring += " scSecondname, " + Environment.NewLine;
                        selectstring += " scLastappstsowner,  " + Environment.NewLine;
                        selectstring += " scJointappstsowner,  " + Environment.NewLine;
                        selectstring += " scVarIntroducerkey, " + Environment.NewLine;
                        selectstring += " Branch1 " + Environment.NewLine;

                        // Kept in step with the first half, because a UNION of SELECTs with
                        // different column counts fails when executed.
                        if (loLdcommon.gnAccessControl == 1)
                        {
                            selectstring += " , " + Environment.NewLine;
                            selectstring += " iif(exists(select 1 from VVVNaughtyCust where firmnumber = " + loLdcommon.gcFirmnumber + Environment.NewLine;
                            selectstring += " and dldate = getdate() " + Environment.NewLine;
                            selectstring += " and userid = " + loLdcommon.gcUserid + "),0,1) as banaccess" + Environment.NewLine;
                        }

                        // Gets the same firm, caller and generated filters as the first half, so
                        // both halves select the same rows.
                        selectstring = selectstring + " From " + "dbo." + "BccClient" + " (nolock) " + "  Where   scFirmno  = " + loLdcommon.gcFirmnumber + "  ";
                        selectstring += Environment.NewLine;
                        selectstring = selectstring + tcMainstring + tcSubstring + lcBranchfilter + lcLinkfilter;
                        selectstring += Environment.NewLine;
                        // Order code "1" sorts by a text key built from scSort, scName,
                        // scSecondsort and scSecondname. Code "2" puts dtePost newest first, then
                        // uses that key. Any other value, null included, sorts by scChtName.
                        if (tcOrdercriteria == "1")
                        {
                            selectstring += " Order by Convert(VarChar(1), scSort,1)||' '||rtrim(scName)||' '||Convert(VarChar(1), scSecondsort,1)||' '||rtrim(scSecondname) ";
                        }
                        else
                        {
                            if (tcOrdercriteria == "2")
                            {
                                selectstring += " Order by dtePost desc,Convert(VarChar(1), scSort,1)||' '||rtrim(scName)||' '||Convert(VarChar(1), scSecondsort,1)||' '||rtrim(scSecondname) ";
                            }
                            else
                            {
                                // This is the fallback for every order code except "1" and "2".
                                selectstring += " Order by scChtName ";
                            }
                        }
                        break;
                    // Shape 2 is a single SELECT with no UNION. It omits scSecondsort from the
                    // column list but still refers to it in the order keys.
                    case 2:
                        selectstring = " Select ";
                        selectstring += " scClientid,";
                        selectstring += " scChtName,";
                        selectstring += " scFamilyno,";
                        selectstring += " scClienttypecode,   ";
                        selectstring += " scChtoriginno,    ";
                        selectstring += " scCht," + Environment.NewLine;
                        selectstring += " scSort, " + Environment.NewLine;
                        selectstring += " scName, " + Environment.NewLine;
                        selectstring += " nugSt," + Environment.NewLine;
                        selectstring += " dtePost, " + Environment.NewLine;
                        selectstring += " scEmail,  " + Environment.NewLine;
                        selectstring += " scBirthday,  " + Environment.NewLine;
                        selectstring += " scLastappdate, " + Environment.NewLine;
                        selectstring += " scDealerKeyenningroup, " + Environment.NewLine;
                        selectstring += " scIntroducerkey,  " + Environment.NewLine;
                        selectstring += " scSplintco,  " + Environment.NewLine;
                        selectstring += " scSubKey,  " + Environment.NewLine;
                        selectstring += " scCntNo,  " + Environment.NewLine;
                        selectstring += " scCmobile, " + Environment.NewLine;
                        selectstring += " scCHomePhone, " + Environment.NewLine;
                        selectstring += " scCBusPhne,  " + Environment.NewLine;
                        selectstring += " scResidentialaddress8, " + Environment.NewLine;
                        selectstring += " scBusinessaddress8, " + Environment.NewLine;
                        selectstring += " scCIntroducerName, " + Environment.NewLine;
                        selectstring += " scCDealerName, " + Environment.NewLine;
                        selectstring += " scSubName, " + Environment.NewLine;
                        selectstring += " scCRltnshp,  " + Environment.NewLine;
                        selectstring += " scCRltnshpDesc,  " + Environment.NewLine;

                        //Relationship
                        selectstring += " scWrappedfamilykey, " + Environment.NewLine;
                        selectstring += " scSurname, " + Environment.NewLine;
                        selectstring += " scFirstname, " + Environment.NewLine;
                        selectstring += " scSecondname, " + Environment.NewLine;
                        selectstring += " scLastappstsowner,  " + Environment.NewLine;
                        selectstring += " scJointappstsowner,  " + Environment.NewLine;
                        selectstring += " scVarIntroducerkey, " + Environment.NewLine;
                        selectstring += " Branch1 " + Environment.NewLine;

                        if (loLdcommon.gnAccessControl == 1)
                        {
                            selectstring += " , " + Environment.NewLine;
                            selectstring += " iif(exists(select 1 from VVVNaughtyCust where firmnumber = " + loLdcommon.gcFirmnumber + Environment.NewLine;
                            selectstring += " and dldate = getdate() " + Environment.NewLine;
                            selectstring += " and userid = " + loLdcommon.gcUserid + "),0,1) as banaccess" + Environment.NewLine;
                        }

                        // The WHERE clause is built exactly as in shape 1, including the firm
                        // number and the caller strings followed by the generated filters.
                        selectstring = selectstring + " From " + "dbo." + "BccClient" + " (nolock) " + "  Where   scFirmno  = " + loLdcommon.gcFirmnumber + "  ";
                        selectstring += Environment.NewLine;
                        selectstring = selectstring + tcMainstring + tcSubstring + lcBranchfilter + lcLinkfilter;
                        selectstring += Environment.NewLine;

                        // Uses the same three-way order choice as shape 1: "1", "2", or anything
                        // else.
                        if (tcOrdercriteria == "1")
                        {
                            selectstring += " Order by Convert(VarChar(1), scSort,1)||' '||rtrim(scName)||' '||Convert(VarChar(1), scSecondsort,1)||' '||rtrim(scSecondname) ";
                        }
                        else
                        {
                            if (tcOrdercriteria == "2")
                            {
                                selectstring += " Order by dtePost desc,Convert(VarChar(1), scSort,1)||' '||rtrim(scName)||' '||Convert(VarChar(1), scSecondsort,1)||' '||rtrim(scSecondname) ";
                            }
                            else
                            {
                                selectstring += " Order by scChtName ";
                            }
                        }
                        break;
                    // No SQL is built for other selections.
                    default:
                        break;
                }
                // The adapter is stored on loLdcommon rather than in a local variable. That is why
                // the finally block, not a using statement, disposes it and clears the field.
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(selectstring, loLdcommon.gcConn);

                var loclienttable = new System.Data.DataTable();
                // Fill runs on the connection already opened by the caller, so a failure in the
                // SQL built above surfaces here and goes to the catch block.
                loLdcommon.moDataadapter.Fill(loclienttable);

                // Closing here only matters until the finally block disposes the connection.
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                selectstring = null;
                // On success gcErrormessage carries a row count, not an error. Callers must tell
                // success from failure by the null return value, not by this field being set.
                loLdcommon.gcErrormessage = "Total rows @ Client Listing : " + loclienttable.Rows.Count;
                return loclienttable;
            }
            catch (Exception ex)
            {
                // Stays 0 unless the stack trace contains "Line: " somewhere after its first
                // character.
                int linenumber = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, "Line: (.*)"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, "Line: (.*)").Index > 0)
                    {
                        // Takes everything after the first "Line: " to the end of the trace. The
                        // conversion succeeds only when that remaining text is a plain integer, so
                        // the number must be the last thing in the trace.
                        linenumber = Convert.ToInt32(ex.StackTrace.Substring(ex.StackTrace.IndexOf("Line: ", 0) + 6));
                    }
                }
                // Produces text such as "E6109 - <exception message>", a new line, then " In
                // Method = getClientlisttable:0", where 0 is the parsed line number or its
                // default.
                loLdcommon.gcErrormessage = "E6109 - " + ex.Message + Environment.NewLine + " In Method = " + System.Reflection.MethodBase.GetCurrentMethod().Name + ":" + linenumber.ToString();
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The log entry receives the user id joined directly to the login IP address. It
                // also receives selectstring as it stood when the exception was thrown, which may
                // be a partly built query.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, selectstring);
                return null;
            }

            finally
            {
                // Runs on every return path, including the two early returns and the catch path.
                // The adapter is disposed and cleared so the next call starts with no leftover
                // adapter.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                // The connection is disposed and set to null even after a successful fill. Every
                // later call therefore needs a new, open gcConn assigned to loLdcommon first.
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
