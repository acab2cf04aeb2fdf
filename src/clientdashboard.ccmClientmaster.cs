/*
 * Loads one client's master record and six related charge and rate tables from Oracle into a
 * single DataSet for a client dashboard. It uses the open connection, firm number and shared data
 * adapter held on the passed ldclasslibrary object. It first checks that the connection is open,
 * that a 64-bit OS is running a 64-bit process, and that a client filter is given. It then runs
 * seven parameterised queries in turn. Each query limits rows to parties that the access table
 * lists for that firm and client. On any outcome the shared adapter and connection are disposed
 * and cleared, so every call needs a fresh open connection.
 */
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;

using Ldcommon;

namespace clientdashboard {

	/// <summary>
	/// Holds the dashboard loading logic; this part holds the method below, which keeps no
	/// instance state and takes all its shared state from the ldclasslibrary argument.
	/// </summary>
	public partial class clientdashboard : BLL.BllDisposable {

		/// <summary>
		/// Returns the filled DataSet on success, or null with loLdcommon.gcErrormessage set on any
		/// failure, so callers must check for null before reading tables. Validation failures write
		/// a message prefixed with "301|". The catch path writes a multi-line text without that
		/// prefix. Whatever the result, the finally block disposes loLdcommon.gcConn and sets it to
		/// null.
		/// </summary>
		public DataSet ccmClientmaster(int tnAngleselection, Ldcommon.ldclasslibrary loLdcommon, string tcClientfilter) {

			// Declared outside the try and reassigned before each query, so that when a query
			// throws it still holds the SQL that failed; the catch block passes it to the error
			// log.
			string lcSqlstatement = string.Empty;
           
			// Built up only after all queries succeed; early returns hand back null, never this
			// partly filled set.
			DataSet ldsCcmClientmaster = new DataSet();

			try {
				// The connection must already be opened by the caller; this method never opens it,
				// it only closes and disposes it.
				if(loLdcommon.gcConn.State != ConnectionState.Open) {
					loLdcommon.gcErrormessage = "301|" + ldmessages.exdatabaseconnectionmissing;
					return null;
				}

				// Rejects only a 32-bit process on a 64-bit OS; on a 32-bit OS any process passes
				// this check.
				if(Environment.Is64BitOperatingSystem) {
					if(!Environment.Is64BitProcess) {
						loLdcommon.gcErrormessage = "301|checkplatform";
						if(loLdcommon.gcConn.State == ConnectionState.Open) {
							loLdcommon.gcConn.Close();
						}
						return null;
					}
				}
				// Both null and "" are rejected, since an empty filter would bind an empty party
				// code and match nothing in the access table.
				if(string.IsNullOrEmpty(tcClientfilter)) {
					loLdcommon.gcErrormessage = "301|" + ldmessages.ermessageconnectclient;
					if(loLdcommon.gcConn.State == ConnectionState.Open) {
						loLdcommon.gcConn.Close();
					}
					return null;
				}

				// CCM CLIENT MASTER
				DataTable ldtClientmaster = new DataTable();
				// The master query returns a client only if lvalid is 'Y' and cClaimWithOutInvo is
				// not 'Y', where NVL treats a null flag as 'N'; a client failing either test
				// yields no rows and so hits the no-record path below.
				lcSqlstatement = string.Empty;
				lcSqlstatement += "Select CcmClientmaster.Vcpartycode AS Vcpartycode, ";
lcSqlstatement += "       CcmClientmaster.Vcclientcode AS Vcclientcode, ";
lcSqlstatement += "       CcmClientmaster.Vaclientcode as Vaclientcode, ";
lcSqlstatement += "       CcmClientmaster.Vapartycode as Vapartycode, ";
lcSqlstatement += "       CcmClientmaster.Ichgtype as Ichgtype, ";
lcSqlstatement += "       CcmClientmaster.Icpartytype as Icpartytype, ";
lcSqlstatement += "       CcmClientmaster.Cpartyname as Cpartyname, ";
lcSqlstatement += "       CcmClientmaster.Cmpartyname as Cmpartyname, ";
lcSqlstatement += "       CcmClientmaster.Caddress as Caddress, ";
lcSqlstatement += "       CcmClientmaster.Caddress1 as Caddress1, ";
lcSqlstatement += "       CcmClientmaster.Caddress3 as Caddress3, ";
lcSqlstatement += "       CcmClientmaster.Ccity_code as Ccity_code, ";
lcSqlstatement += "       CcmClientmaster.Cstate_cd as Cstate_cd, ";
lcSqlstatement += "       CcmClientmaster.Cpin_code as Cpin_code, ";
lcSqlstatement += "       CcmClientmaster.Ccntry_cd as Ccntry_cd, ";
lcSqlstatement += "       CcmClientmaster.Cphone_no as Cphone_no, ";
lcSqlstatement += "       CcmClientmaster.Cfax_no as Cfax_no, ";
lcSqlstatement += "       CcmClientmaster.Cemail_id as Cemail_id, ";
lcSqlstatement += "       CcmClientmaster.Cinternational as Cinternational, ";
lcSqlstatement += "       CcmClientmaster.Clcompany as Clcompany, ";
lcSqlstatement += "       CcmClientmaster.Cagentname as Cagentname, ";
lcSqlstatement += "       CcmClientmaster.Cservicetaxservice as Cservicetaxservice, ";
lcSqlstatement += "       CcmClientmaster.Cservicetaxaccessable as Cservicetaxaccessable, ";
lcSqlstatement += "       CcmClientmaster.Cservicetaxtech as Cservicetaxtech, ";
lcSqlstatement += "       CcmClientmaster.Cservicetaxmgmtconsu as Cservicetaxmgmtconsu, ";
lcSqlstatement += "       CcmClientmaster.Cservicetaxmandap as Cservicetaxmandap, ";
lcSqlstatement += "       CcmClientmaster.Cservicetaxmoveing as Cservicetaxmoveing, ";
lcSqlstatement += "       CcmClientmaster.Cservicetaxhealth as Cservicetaxhealth, ";
lcSqlstatement += "       CcmClientmaster.Cservicetaxgtarate as Cservicetaxgtarate, ";
lcSqlstatement += "       CcmClientmaster.Ntdscode as Ntdscode, ";
lcSqlstatement += "       CcmClientmaster.Ctanno as Ctanno, ";
lcSqlstatement += "       CcmClientmaster.Cbasiccurren as Cbasiccurren, ";
lcSqlstatement += "       CcmClientmaster.Lbldepend as Lbldepend, ";
lcSqlstatement += "       CcmClientmaster.Ldbmuncomp as Ldbmuncomp, ";
lcSqlstatement += "       CcmClientmaster.Ctransitda as Ctransitda, ";
lcSqlstatement += "       CcmClientmaster.Ltruckopok as Ltruckopok, ";
lcSqlstatement += "       CcmClientmaster.Ltruckoppack as Ltruckoppack, ";
lcSqlstatement += "       CcmClientmaster.Ltruckopdoorlock as Ltruckopdoorlock, ";
lcSqlstatement += "       CcmClientmaster.Ddelydate as Ddelydate, ";
lcSqlstatement += "       CcmClientmaster.Nminweight as Nminweight, ";
lcSqlstatement += "       CcmClientmaster.Cmailbillto as Cmailbillto, ";
lcSqlstatement += "       CcmClientmaster.Cbilladdress as Cbilladdress, ";
lcSqlstatement += "       CcmClientmaster.Cbilladdress1 as Cbilladdress1, ";
lcSqlstatement += "       CcmClientmaster.Cbillcity as Cbillcity, ";
lcSqlstatement += "       CcmClientmaster.Cbillstate as Cbillstate, ";
lcSqlstatement += "       CcmClientmaster.Cbillpin as Cbillpin, ";
lcSqlstatement += "       CcmClientmaster.Cbillphone as Cbillphone, ";
lcSqlstatement += "       CcmClientmaster.Cbillfax as Cbillfax, ";
lcSqlstatement += "       CcmClientmaster.Caddress4 as Caddress4, ";
lcSqlstatement += "       CcmClientmaster.Cbillcountry as Cbillcountry, ";
lcSqlstatement += "       CcmClientmaster.Caxcust_id as Caxcust_id, ";
lcSqlstatement += "       CcmClientmaster.Nodaexc as Nodaexc, ";
lcSqlstatement += "       CcmClientmaster.Lodaexc as Lodaexc, ";
lcSqlstatement += "       CcmClientmaster.Nodarate as Nodarate, ";
lcSqlstatement += "       CcmClientmaster.Lodarate as Lodarate, ";
lcSqlstatement += "       CcmClientmaster.Lapp_tax as Lapp_tax, ";
lcSqlstatement += "       CcmClientmaster.Lapp_otax as Lapp_otax, ";
lcSqlstatement += "       CcmClientmaster.CCurrency as CCurrency, ";
lcSqlstatement += "       CcmClientmaster.Nsbctaxer as Nsbctaxer, ";
lcSqlstatement += "       CcmClientmaster.Lapp_sbctaxer as Lapp_sbctaxer, ";
lcSqlstatement += "       CcmClientmaster.Lvalid as Lvalid, ";
lcSqlstatement += "       CcmClientmaster.MOsn as MOsn, ";
lcSqlstatement += "       CcmClientmaster.Cosntype as Cosntype, ";
lcSqlstatement += "       CcmClientmaster.Nmincharge as Nmincharge, ";
lcSqlstatement += "       CcmClientmaster.Doctrefflag as Doctrefflag, ";
lcSqlstatement += "       CcmClientmaster.Socialmediaflag as Socialmediaflag, ";
lcSqlstatement += "       CcmClientmaster.Nchqdate as Nchqdate, ";
lcSqlstatement += "       CcmClientmaster.Ddclvaliddate as Ddclvaliddate, ";
lcSqlstatement += "       CcmClientmaster.Mlogo as Mlogo, ";
lcSqlstatement += "       CcmClientmaster.Mlogo1 as Mlogo1, ";
lcSqlstatement += "       CcmClientmaster.Mlogo2 as Mlogo2, ";
lcSqlstatement += "       CcmClientmaster.Mlogo3 as Mlogo3, ";
lcSqlstatement += "       CcmClientmaster.Mlogo4 as Mlogo4, ";
lcSqlstatement += "       CcmClientmaster.Marecogst as Marecogst, ";
lcSqlstatement += "       CcmClientmaster.Mtag as Mtag, ";
lcSqlstatement += "       CcmClientmaster.Mtagaddr as Mtagaddr, ";
lcSqlstatement += "       CcmClientmaster.Mdecltxt as Mdecltxt, ";
lcSqlstatement += "       CcmClientmaster.Mremarks as Mremarks, ";
lcSqlstatement += "       CcmClientmaster.Mremarks1 as Mremarks1, ";
lcSqlstatement += "       CcmClientmaster.Mprintgatepass as Mprintgatepass, ";
lcSqlstatement += "       CcmClientmaster.Mnonautomotive as Mnonautomotive, ";
lcSqlstatement += "       CcmClientmaster.Mfooter as Mfooter, ";
lcSqlstatement += "       CcmClientmaster.Mspskstmt as Mspskstmt, ";
lcSqlstatement += "       CcmClientmaster.Md_lrprefix as Md_lrprefix, ";
lcSqlstatement += "       CcmClientmaster.Md_sermessage as Md_sermessage, ";
lcSqlstatement += "       CcmClientmaster.Md_serappli as Md_serappli, ";
lcSqlstatement += "       CcmClientmaster.Md_serbirfday as Md_serbirfday, ";
lcSqlstatement += "       CcmClientmaster.Md_serdstrdate as Md_serdstrdate, ";
lcSqlstatement += "       CcmClientmaster.Md_serholiday as Md_serholiday, ";
lcSqlstatement += "       CcmClientmaster.Md_serotherday as Md_serotherday, ";
lcSqlstatement += "       CcmClientmaster.Md_sersundays as Md_sersundays, ";
lcSqlstatement += "       CcmClientmaster.Ispreworked as Ispreworked, ";
lcSqlstatement += "       CcmClientmaster.Caacctcode as Caacctcode, ";
lcSqlstatement += "       CcmClientmaster.Cbillacct as Cbillacct, ";
lcSqlstatement += "       CcmClientmaster.Cchequeno as Cchequeno, ";
lcSqlstatement += "       CcmClientmaster.Mseremergency as Mseremergency, ";
lcSqlstatement += "       CcmClientmaster.Cchequeparty as Cchequeparty, ";
lcSqlstatement += "       CcmClientmaster.Nchqappamt as Nchqappamt, ";
lcSqlstatement += "       CcmClientmaster.Ccusgrp as Ccusgrp, ";
lcSqlstatement += "       CcmClientmaster.Ntolratedinv as Ntolratedinv, ";
lcSqlstatement += "       CcmClientmaster.Caccdetails as Caccdetails, ";
lcSqlstatement += "       CcmClientmaster.Cbillvienum as Cbillvienum, ";
lcSqlstatement += "       CcmClientmaster.Dbilldate as Dbilldate, ";
lcSqlstatement += "       CcmClientmaster.Cinvno as Cinvno, ";
lcSqlstatement += "       CcmClientmaster.Cinvcurr as Cinvcurr, ";
lcSqlstatement += "       CcmClientmaster.Ccheqstanpay as Ccheqstanpay, ";
lcSqlstatement += "       CcmClientmaster.Nchqamt as Nchqamt, ";
lcSqlstatement += "       CcmClientmaster.Cbillrefno as Cbillrefno, ";
lcSqlstatement += "       CcmClientmaster.Dbillrefdt as Dbillrefdt, ";
lcSqlstatement += "       CcmClientmaster.Ddecldt as Ddecldt, ";
lcSqlstatement += "       CcmClientmaster.Cdecltime as Cdecltime, ";
lcSqlstatement += "       CcmClientmaster.Cdccode as Cdccode, ";
lcSqlstatement += "       CcmClientmaster.Nsbcexrate as Nsbcexrate, ";
lcSqlstatement += "       CcmClientmaster.Cinvno_1 as Cinvno_1, ";
lcSqlstatement += "       CcmClientmaster.Cinvcurr_1 as Cinvcurr_1, ";
lcSqlstatement += "       CcmClientmaster.Nchqamt_1 as Nchqamt_1, ";
lcSqlstatement += "       CcmClientmaster.Cfile_nm as Cfile_nm, ";
lcSqlstatement += "       CcmClientmaster.Dbilldate_1 as Dbilldate_1, ";
lcSqlstatement += "       CcmClientmaster.Nsbcexrate_1 as Nsbcexrate_1, ";
lcSqlstatement += "       CcmClientmaster.Mbackupdbf as Mbackupdbf, ";
lcSqlstatement += "       CcmClientmaster.Crule18ccrul as Crule18ccrul, ";
lcSqlstatement += "       CcmClientmaster.Cgrprefno as Cgrprefno, ";
lcSqlstatement += "       CcmClientmaster.Ddeflactnrefno as Ddeflactnrefno, ";
lcSqlstatement += "       CcmClientmaster.Cpanno as Cpanno, ";
lcSqlstatement += "       CcmClientmaster.Cgstin as Cgstin, ";
lcSqlstatement += "       CcmClientmaster.Contactperson as Contactperson, ";
lcSqlstatement += "       CcmClientmaster.Cclaimwithoutinvo as Cclaimwithoutinvo, ";
lcSqlstatement += "       CcmClientmaster.Nevasno as Nevasno, ";
lcSqlstatement += "       CcmClientmaster.Mleadblob as Mleadblob, ";
lcSqlstatement += "       CcmClientmaster.Vapartyname as Vapartyname, ";
lcSqlstatement += "       CcmClientmaster.Datapassword as Datapassword, ";
lcSqlstatement += "       CcmClientmaster.CRmkprnNew as CRmkprnNew ";
lcSqlstatement += "  from ccmclientmaster ";
// Rows marked with any value other than 'Y', including null, are excluded by this equality test.
lcSqlstatement += " where CcmClientmaster.lvalid = 'Y' ";
lcSqlstatement += "   and NVL(CcmClientmaster.cClaimWithOutInvo,'N') <> 'Y' ";
// The access subquery ties the client to the logged-in firm: a party code that exists in the
// master table but is not listed for gcFirmnumber returns nothing, the same as an unknown code.
lcSqlstatement += "   and ccmclientmaster.vcpartycode in ";
lcSqlstatement += "       (select accmclientaccess.cpartycode ";
lcSqlstatement += "          from accmclientaccess ";
lcSqlstatement += "         where accmclientaccess.cfirmcode = :tcFirmnumber ";
lcSqlstatement += "           and accmclientaccess.cpartycode = :tcClientfilter) ";

				// The adapter is stored on the shared object and replaced for each query, so only
				// the last one created is still referenced when the finally block disposes it.
				loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstatement, loLdcommon.gcConn);
				// ODP.NET binds by position unless BindByName is set, so these parameters are
				// added in the same order as :tcFirmnumber and :tcClientfilter appear in the SQL;
				// reordering either side would swap the values.
				loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("tcFirmnumber", loLdcommon.gcFirmnumber));
				loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("tcClientfilter", tcClientfilter));
    			// Fill opens and closes the connection itself only when it starts closed; here the
    			// connection is already open, so it stays open for the following queries.
    			loLdcommon.moDataadapter.Fill(ldtClientmaster);

				// Only the master table is checked for rows; the related tables below may
				// legitimately come back empty and are still added to the result.
				if(ldtClientmaster.Rows.Count == 0) {
					loLdcommon.gcErrormessage = "301|" + ldmessages.msgnorecordfound;
					if(loLdcommon.gcConn.State == ConnectionState.Open) {
						loLdcommon.gcConn.Close();
					}
					return null;
				}

				// TMA APP DEPEND
				DataTable ldtbTmaApplDependency = new DataTable();
					
				// Dependency rules for the client's party code, restricted by the same firm and
				// client access subquery as the master query.
				lcSqlstatement = string.Empty;
				lcSqlstatement += " select TMATAPPLDEPENDENCY.cpartycode as cpartycode, ";
lcSqlstatement += "        TMATAPPLDEPENDENCY.ldepond as ldepond, ";
lcSqlstatement += "        TMATAPPLDEPENDENCY.mdependomod as mdependomod, ";
lcSqlstatement += "        TMATAPPLDEPENDENCY.craterule as craterule, ";
lcSqlstatement += "        TMATAPPLDEPENDENCY.cmincharrule as cmincharrule, ";
lcSqlstatement += "        TMATAPPLDEPENDENCY.ccharrule as ccharrule, ";
lcSqlstatement += "        TMATAPPLDEPENDENCY.cminchargedep as cminchargedep, ";
lcSqlstatement += "        TMATAPPLDEPENDENCY.ccharged as ccharged, ";
lcSqlstatement += "        TMATAPPLDEPENDENCY.ncharge as ncharge, ";
lcSqlstatement += "        TMATAPPLDEPENDENCY.ncminchar as ncminchar, ";
lcSqlstatement += "        TMATAPPLDEPENDENCY.ccminchargef as ccminchargef, ";
lcSqlstatement += "        TMATAPPLDEPENDENCY.ccchargef as ccchargef, ";
lcSqlstatement += "        TMATAPPLDEPENDENCY.cmincharweighrule as cmincharweighrule, ";
lcSqlstatement += "        TMATAPPLDEPENDENCY.ccharweighrule as ccharweighrule, ";
lcSqlstatement += "        TMATAPPLDEPENDENCY.cminweighcharg as cminweighcharg, ";
lcSqlstatement += "        TMATAPPLDEPENDENCY.ccharweighch as ccharweighch, ";
lcSqlstatement += "        TMATAPPLDEPENDENCY.nminwgcharge as nminwgcharge, ";
lcSqlstatement += "        TMATAPPLDEPENDENCY.ncharweighch as ncharweighch, ";
lcSqlstatement += "        TMATAPPLDEPENDENCY.cmincharweighfrom as cmincharweighfrom, ";
lcSqlstatement += "        TMATAPPLDEPENDENCY.ccharweighfrom as ccharweighfrom, ";
lcSqlstatement += "        TMATAPPLDEPENDENCY.nlabourper as nlabourper ";
lcSqlstatement += "   from TMATAPPLDEPENDENCY ";
lcSqlstatement += "  where TMATAPPLDEPENDENCY.cpartycode in (select cpartycode ";
lcSqlstatement += "                                            from ACCMCLIENTACCESS ";
lcSqlstatement += "                                           where accmclientaccess.cfirmcode = :tcFirmnumber ";
lcSqlstatement += "                                             and accmclientaccess.cpartycode = :tcClientfilter) ";

                // A new adapter and a fresh pair of parameters are needed for each statement
                // because the parameters belong to that adapter's SelectCommand.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstatement, loLdcommon.gcConn);
				loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("tcFirmnumber", loLdcommon.gcFirmnumber));
				loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("tcClientfilter", tcClientfilter));
                // The row count is not checked here; an empty table is returned to the dashboard
                // as is.
                loLdcommon.moDataadapter.Fill(ldtbTmaApplDependency);

				// CCM CLIENT RL ROUTE
				DataTable ldtbCcmClientrlroute = new DataTable();

				// Route rates keyed by client_code rather than cpartycode; the subquery still
				// matches them against the access table's cpartycode.
				lcSqlstatement = string.Empty;
				lcSqlstatement += " select CCMCLIENTRLROUTE.client_code as Client_Code, ";
lcSqlstatement += "        CCMCLIENTRLROUTE.location_code as Location_Code, ";
lcSqlstatement += "        CCMCLIENTRLROUTE.cfirmcode as Cfirmcode, ";
lcSqlstatement += "        CCMCLIENTRLROUTE.rl_route as Rl_Route, ";
lcSqlstatement += "        CCMCLIENTRLROUTE.rl_date as Rl_Date, ";
lcSqlstatement += "        CCMCLIENTRLROUTE.rate as Rate, ";
lcSqlstatement += "        CCMCLIENTRLROUTE.mkm as Mkm, ";
lcSqlstatement += "        CCMCLIENTRLROUTE.per_kg_charge as Per_Kg_Charge, ";
lcSqlstatement += "        CCMCLIENTRLROUTE.per_kg_charge_1 as Per_Kg_Charge_1 ";
lcSqlstatement += "   from CCMCLIENTRLROUTE ";
lcSqlstatement += "  where CCMCLIENTRLROUTE.client_code in ";
lcSqlstatement += "        (select cpartycode ";
lcSqlstatement += "           from ACCMCLIENTACCESS ";
lcSqlstatement += "          where accmclientaccess.cfirmcode = :tcFirmnumber ";
lcSqlstatement += "            and accmclientaccess.cpartycode = :tcClientfilter) ";
					
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstatement, loLdcommon.gcConn);
				loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("tcFirmnumber", loLdcommon.gcFirmnumber));
				loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("tcClientfilter", tcClientfilter));
                loLdcommon.moDataadapter.Fill(ldtbCcmClientrlroute);

				// XTCORECORATE
				DataTable ldtbXTCoreCoRate = new DataTable();

							// Selects the client's rate rows; a column with no alias keeps the
							// database column name, so the dashboard must read mixed-case and
							// upper-case names as written here.
							lcSqlstatement = string.Empty;
							lcSqlstatement += "Select XTCoreCoRate.LOCATION_CODE, XTCoreCoRate.CLIENT_CODE, ";
lcSqlstatement += "       XTCoreCoRate.SERVICE_TYPE, XTCoreCoRate.MINWGT, XTCoreCoRate.MAXWGT, ";
lcSqlstatement += "       XTCoreCoRate.BASIC_RATE, XTCoreCoRate.LINE_BLOCK_CHARGE, XTCoreCoRate.MINIMUM_RATE AS Minimum_Rate, ";
// Columns wrapped in NVL come back as 0 when the database value is null, while the unwrapped
// columns such as AFFECTIVE_DATE or ROADM_TYPE can still hold DBNull.
lcSqlstatement += "       XTCoreCoRate.AFFECTIVE_DATE, nvl(XTCoreCoRate.OCTROI_PER,0) AS Octroi_Per, ";
lcSqlstatement += "       nvl(XTCoreCoRate.OCTROI_MIN,0) AS Octroi_Min, nvl(XTCoreCoRate.OCTROI_MAX,0) AS Octroi_Max, ";
lcSqlstatement += "       nvl(XTCoreCoRate.OD_CHRGS,0) AS OD_CHRGS, nvl(XTCoreCoRate.SPL_TRANS_CHGS,0) AS Spl_Trans_Chgs, ";
lcSqlstatement += "       nvl(XTCoreCoRate.SPL_SERV_CHGS,0) AS Spl_Service_Chgs, nvl(XTCoreCoRate.FOV_CHGS,0) AS Fov_Chgs, ";
lcSqlstatement += "       nvl(XTCoreCoRate.FOV_RISK,0) AS Fov_Risk, nvl(XTCoreCoRate.ADD_TRANS_CHGS,0) AS Add_Trans_Chgs, ";
lcSqlstatement += "       XTCoreCoRate.FAF_CURRENCY_SAFEMOVE, nvl(XTCoreCoRate.FAF_PERCENT_SAFEMOVE,0) AS Faf_Percent_Safemove, ";
lcSqlstatement += "       nvl(XTCoreCoRate.DPX_RATE,0) AS Dpx_Rate, nvl(XTCoreCoRate.SAFEMOVE_CHARGES,0) AS Safemove_Charges, ";
lcSqlstatement += "       XTCoreCoRate.SAFEMOVE_FROM_DT, XTCoreCoRate.SAFEMOVE_TO_DT, XTCoreCoRate.CONSOLIDATION_CHARGE, ";
lcSqlstatement += "       nvl(XTCoreCoRate.DOORDLY_CHRGS,0) AS Doordly_Chrgs, nvl(XTCoreCoRate.MIN_DD_CHARGE,0) AS Min_Dd_Charge, ";
lcSqlstatement += "       NVL(XTCoreCoRate.MAX_DD_CHARGE,0) AS Max_Dd_Charge, NVL(XTCoreCoRate.DPHONE_CHARGE,0) AS Dphone_Charge, ";
lcSqlstatement += "       XTCoreCoRate.ROADM_TYPE, XTCoreCoRate.DARATE_TYPE, NVL(XTCoreCoRate.CHARGE_PER_KG,0) AS Charge_Per_Kg, ";
lcSqlstatement += "       NVL(XTCoreCoRate.AADHAT_FROM_KG,0) AS Aadhat_From_Kg, NVL(XTCoreCoRate.AADHAT_CHARGE,0) AS Aadhat_Charge, ";
lcSqlstatement += "       NVL(XTCoreCoRate.CHARGE_PER_KG_1,0) AS Charge_Per_Kg_1, NVL(XTCoreCoRate.AADHAT_FROM_KG_1,0) AS Aadhat_From_Kg_1, ";
lcSqlstatement += "       NVL(XTCoreCoRate.AADHAT_CHARGE_1,0) AS Aadhat_Charge_1, NVL(XTCoreCoRate.MINI_CHARGE,0) AS Mini_Charge, ";
lcSqlstatement += "       XTCoreCoRate.ODA_RATE, NVL(XTCoreCoRate.ODA_CHARGE,0) AS Oda_Charge, NVL(XTCoreCoRate.MINI_CHARGE_DP,0) AS Mini_Charge_Dp, ";
lcSqlstatement += "       NVL(XTCoreCoRate.DPX_INSURANCE,0) AS Dpx_Insurance, NVL(XTCoreCoRate.DELIVERY_RATE,0) AS Delivery_Rate, ";
lcSqlstatement += "       NVL(XTCoreCoRate.PICKUP_RATE,0) AS PickUp_Rate, NVL(XTCoreCoRate.TERRITORY_CHARGES,0) AS Territory_Charges, ";
lcSqlstatement += "       XTCoreCoRate.ID, XTCoreCoRate.EXPRESS_SERVICE, NVL(XTCoreCoRate.PLUS_SERVICE,0) AS Plus_Service, ";
lcSqlstatement += "       XTCoreCoRate.PLUS_SERVICE_CHARGE, NVL(XTCoreCoRate.SUPERMEGA_CHARGE,0) AS Supermega_Charge, ";
lcSqlstatement += "       NVL(XTCoreCoRate.MIN_SUPER_CHG,0) AS Min_Super_Chg, NVL(XTCoreCoRate.NPX_RATE_CHARGE,0) AS Npx_Rate_Charge, ";
lcSqlstatement += "       NVL(XTCoreCoRate.NPX_INSURANCE,0) AS Npx_Insurance, NVL(XTCoreCoRate.ALPHA_RATE_CHG,0) AS Alpha_Rate_Chg, ";
lcSqlstatement += "       NVL(XTCoreCoRate.ALPHA_AREA_PKUP,0) AS Alpha_Area_PKup, NVL(XTCoreCoRate.ALPHA_AREA_DLY,0) AS Alpha_Area_Dly, ";
lcSqlstatement += "       NVL(XTCoreCoRate.ALPHA_RESTRICT_PICK,0) AS Alpha_Restrict_Pick, NVL(XTCoreCoRate.ALPHA_RESTRICT_DLY,0) AS Alpha_Restrict_Dlhy, ";
lcSqlstatement += "       NVL(XTCoreCoRate.SPRINT_SERVICE,0) AS Sprint_Service, XTCoreCoRate.SPRINT_SERVICE_CHARGE, NVL(XTCoreCoRate.LX_SERVICE,0) AS Lx_Service, ";
lcSqlstatement += "       XTCoreCoRate.LX_SERVICE_CHARGE, XTCoreCoRate.MEGA_SERVICE, XTCoreCoRate.Mega_service_charge, XTCoreCoRate.Combo_service, XTCoreCoRate.Combo_service_charge, ";
lcSqlstatement += "       nvl(XTCoreCoRate.lite_service,0) as Lite_service,nvl(XTCoreCoRate.lite_service_charge,0) as Lite_service_charge,nvl(XTCoreCoRate.LITE_SRVCODT_ODISHA,0) LITE_SRVCODT_ODISHA, ";
lcSqlstatement += "       nvl(XTCoreCoRate.LITE_SRVCODT_JHARKHAND,0) LITE_SRVCODT_JHARKHAND,nvl(XTCoreCoRate.LITE_SRVCODT_HIMAC,0) LITE_SRVCODT_HIMAC, ";
lcSqlstatement += "       nvl(XTCoreCoRate.ALPHA_SERVICE,0) as alpha_service, nvl(XTCoreCoRate.HEAVY_SERVICE,0) as heavy_service, ";
lcSqlstatement += "       nvl(XTCoreCoRate.ALPHA_SERVICE_CHARGE,0) as alpha_service_charge, nvl(XTCoreCoRate.HEAVY_SERVICE_CHARGE,0) as heavy_service_charge, ";
lcSqlstatement += "       XTCoreCoRate.hvy_plus_service, XTCoreCoRate.hvy_mega_service, XTCoreCoRate.hvy_combo_service, ";
lcSqlstatement += "       XTCoreCoRate.hvy_plus_service_charge,XTCoreCoRate.hvy_mega_service_charge,XTCoreCoRate.hvy_combo_service_charge, ";
lcSqlstatement += "       XTCoreCoRate.hvy_chargeper_kg,XTCoreCoRate.hvy_chargeper_kg_1,Doordly_diesel_chrgs,Doordely_diesel_charge_type ";
lcSqlstatement += "  from XTCoreCoRate ";
lcSqlstatement += " where XTCoreCoRate.client_code in ";
lcSqlstatement += "       (select cpartycode ";
lcSqlstatement += "          from ACCMCLIENTACCESS ";
lcSqlstatement += "         where accmclientaccess.cfirmcode = :tcFirmnumber ";
lcSqlstatement += "           and accmclientaccess.cpartycode = :tcClientfilter) ";

                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstatement, loLdcommon.gcConn);
				loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("tcFirmnumber", loLdcommon.gcFirmnumber));
				loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("tcClientfilter", tcClientfilter));
                loLdcommon.moDataadapter.Fill(ldtbXTCoreCoRate);

				// CCM CLIENT PA ROUTE
				DataTable ldtbCcmClientparoute = new DataTable();

				// Per-client route rates, filtered the same way as the RL route table.
				lcSqlstatement = string.Empty;
				lcSqlstatement += " select CCMCLIENTPAROUTE.client_code as Client_Code, ";
lcSqlstatement += "        CCMCLIENTPAROUTE.location_code as Location_Code, ";
lcSqlstatement += "        CCMCLIENTPAROUTE.cfirmcode as Cfirmcode, ";
lcSqlstatement += "        CCMCLIENTPAROUTE.pa_route as Pa_Route, ";
lcSqlstatement += "        CCMCLIENTPAROUTE.pa_date as Pa_Date, ";
lcSqlstatement += "        CCMCLIENTPAROUTE.rate as Rate ";
lcSqlstatement += "   from CCMCLIENTPAROUTE ";
lcSqlstatement += "  where CCMCLIENTPAROUTE.client_code in ";
lcSqlstatement += "        (select cpartycode ";
lcSqlstatement += "           from ACCMCLIENTACCESS ";
lcSqlstatement += "          where accmclientaccess.cfirmcode = :tcFirmnumber ";
lcSqlstatement += "            and accmclientaccess.cpartycode = :tcClientfilter) ";
					
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstatement, loLdcommon.gcConn);
				loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("tcFirmnumber", loLdcommon.gcFirmnumber));
				loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("tcClientfilter", tcClientfilter));
                loLdcommon.moDataadapter.Fill(ldtbCcmClientparoute);

				// XTCOREBAPRATE
				DataTable ldtbXTCoreBAPRate = new DataTable();

				// Lines in this statement end with CRLF; Oracle treats them as whitespace, so the
				// line breaks do not change the query.
				lcSqlstatement = string.Empty;
				lcSqlstatement += "Select EasCircular.cCircCode, XtCorebaprate.ClIENT_CODE, XtCorebaprate.LOCATION_CODE, \r\n";
lcSqlstatement += "    XtCorebaprate.SERVICE_TYPE, XtCorebaprate.LOCATION_TYPE, \r\n";
lcSqlstatement += "    XtCorebaprate.MINWGT, XtCorebaprate.MAXWGT, XtCorebaprate.BA_RATE, \r\n";
lcSqlstatement += "    XtCorebaprate.MINIMUM_RATE, XtCorebaprate.AFFECTIVE_DATE, XtCorebaprate.FUEL_SURCHARGE, \r\n";
lcSqlstatement += "    XtCorebaprate.PER, XtCorebaprate.BOND_CHARGE, XtCorebaprate.BOND_MIN_CHARGE, XtCorebaprate.BOND_MAX_CHARGE, \r\n";
lcSqlstatement += "    XtCorebaprate.OTHER_CHARGES1, XtCorebaprate.OTHER_CHARGES2, XtCorebaprate.CURRENCYTYPE, XtCorebaprate.APP_DATE, \r\n";
lcSqlstatement += "    XtCorebaprate.COMMPER, XtCorebaprate.MIS_FAF_PER, XtCorebaprate.MIS_ADDITIONAL_RATE, \r\n";
lcSqlstatement += "    XtCorebaprate.INS_PERCENTAGE, XtCorebaprate.EXPORT_COPY, XtCorebaprate.IMPORT_COPY, XtCorebaprate.SHIPPER_COPY, \r\n";
lcSqlstatement += "    XtCorebaprate.invoice_amt, XtCorebaprate.NM_EASE_CHARGE, XtCorebaprate.ASSURABLE_VALUE_PER, \r\n";
lcSqlstatement += "    XtCorebaprate.BLC_PER, XtCorebaprate.detention_charge, XtCorebaprate.demurrage_charges, XtCorebaprate.DPR_PER \r\n";
lcSqlstatement += "From XtCoreBaprate \r\n";
lcSqlstatement += "JOIN EasCircular\r\n";
// Inner join: a rate row is kept only when its Circular_code equals company code, then location,
// then EffectDate formatted as day/month/year with slashes, all joined with no separators. Rates
// whose circular is missing or dated differently are dropped.
lcSqlstatement += "  ON eascircular.ccompany_code||eascircular.clocation||to_char(EffectDate,'dd/MM/yyyy') = XTCoreBAPRate.Circular_code \r\n";
lcSqlstatement += "Where XtCorebaprate.CLIENT_CODE in ( \r\n";
lcSqlstatement += "  Select cpartycode \r\n";
lcSqlstatement += "  From ACCMCLIENTACCESS \r\n";
lcSqlstatement += "  Where accmclientaccess.cFirmCode = :tcFirmnumber \r\n";
lcSqlstatement += "    And accmclientaccess.cpartycode = :tcClientfilter) ";
				
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstatement, loLdcommon.gcConn);
				loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("tcFirmnumber", loLdcommon.gcFirmnumber));
				loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("tcClientfilter", tcClientfilter));
                loLdcommon.moDataadapter.Fill(ldtbXTCoreBAPRate);

				// TRANSIT ODA CHARGES
				DataTable ldtODARates = new DataTable();

					// Inner join of the master table and the ODA rates on party code, so the
					// result holds only clients that have at least one ODA rate row. Unlike the
					// master query, it applies no lvalid or claim-without-invoice filter.
					lcSqlstatement = string.Empty;
					lcSqlstatement += " select CcmClientmaster.vcpartycode as Vcpartycode, ";
lcSqlstatement += "        TmatRansitODARates.cpartycode as cpartycode, ";
lcSqlstatement += "        TmatRansitODARates.ConfgGrpcharge as ConfgGrpcharge, ";
lcSqlstatement += "        TmatRansitODARates.Confgchargetype as Confgchargetype, ";
lcSqlstatement += "        nvl(TmatRansitODARates.nchargeper,0) as nchargeper, ";
lcSqlstatement += "        nvl(TmatRansitODARates.ncharge,0) as ncharge, ";
lcSqlstatement += "        TmatRansitODARates.cexcep as cexcep, ";
lcSqlstatement += "        TmatRansitODARates.cexception as cexception, ";
lcSqlstatement += "        nvl(TmatRansitODARates.nstdrate,0) as nstdrate, ";
lcSqlstatement += "        nvl(TmatRansitODARates.nexcamt,0) as nexcamt, ";
lcSqlstatement += "        nvl(TmatRansitODARates.nmincharge,0) as nmincharge, ";
lcSqlstatement += "        nvl(TmatRansitODARates.nmaxcharge,0) as nmaxcharge ";
lcSqlstatement += "   from CcmClientmaster, ";
lcSqlstatement += "        TmatRansitODARates ";
// Each ODA row carries the master vcpartycode next to its own cpartycode; because of this equality
// both columns always hold the same value.
lcSqlstatement += "  where TmatRansitODARates.cpartycode = CcmClientmaster.vcpartycode ";
lcSqlstatement += "    and CcmClientmaster.vcpartycode in ( ";
lcSqlstatement += "        select cpartycode ";
lcSqlstatement += "          from ACCMCLIENTACCESS ";
lcSqlstatement += "         where accmclientaccess.cfirmcode = :tcFirmnumber ";
lcSqlstatement += "           and accmclientaccess.cpartycode = :tcClientfilter) ";
                 
				loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstatement, loLdcommon.gcConn);
				loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("tcFirmnumber", loLdcommon.gcFirmnumber));
				loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("tcClientfilter", tcClientfilter));
                loLdcommon.moDataadapter.Fill(ldtODARates);

                // Tables are named before being added so that callers can look them up by name.
                // The add order also fixes the index: ldtODARates is 0, ldtClientmaster 1, then
                // dependency, RL route, core rate, PA route and BAP rate.
                ldtODARates.TableName = "ldtODARates";
				ldsCcmClientmaster.Tables.Add(ldtODARates);

                // Only tables created inside this method are added, so none of them already
                // belongs to another DataSet, which Tables.Add would reject.
                ldtClientmaster.TableName = "ldtClientmaster";
                ldsCcmClientmaster.Tables.Add(ldtClientmaster);

                ldtbTmaApplDependency.TableName = "ldtTmaApplDependency";
				ldsCcmClientmaster.Tables.Add(ldtbTmaApplDependency);

                ldtbCcmClientrlroute.TableName = "ldtClientrlroute";
				ldsCcmClientmaster.Tables.Add(ldtbCcmClientrlroute);

                ldtbXTCoreCoRate.TableName = "ldtXTCoreCoRate";
				ldsCcmClientmaster.Tables.Add(ldtbXTCoreCoRate);

                ldtbCcmClientparoute.TableName = "ldtClientparoute";
				ldsCcmClientmaster.Tables.Add(ldtbCcmClientparoute);

                ldtbXTCoreBAPRate.TableName = "ldtXTCoreBAPRate";
				ldsCcmClientmaster.Tables.Add(ldtbXTCoreBAPRate);

				// Closed here on the success path; the finally block then disposes it anyway.
				if(loLdcommon.gcConn.State == ConnectionState.Open) {
					loLdcommon.gcConn.Close();
				}

				// Cleared once nothing further can throw, so the variable no longer holds the last
				// query text when the method returns.
				lcSqlstatement = null;
				return ldsCcmClientmaster;

			} catch(Exception loEx) {
				// Stays 0 when the stack trace carries no line information, for example when the
				// assembly runs without its symbol file.
				int lnLineno = 0;
				if(System.Text.RegularExpressions.Regex.IsMatch(loEx.StackTrace, @"(?<=line[^\d]*)(\d+)")) { // If Yes Find First Digits After Text line
					//Get Line No From This Error
					System.Text.RegularExpressions.Match loLinematch = System.Text.RegularExpressions.Regex.Match(loEx.StackTrace, @"(?<=line[^\d]*)(\d+)");
					// TryParse leaves the value at 0 if the digits do not fit in an int, so a huge
					// number in the trace cannot throw inside the handler.
					if(loLinematch.Index > 0) {
						int.TryParse(loLinematch.Value, out lnLineno);
					}
				}
				// GetCurrentMethod here reports this method's own name, because the catch block is
				// part of it. The text is multi-line and has no "301|" prefix, unlike the
				// validation messages.
				loLdcommon.gcErrormessage = "Class : ClientDashboards" + Environment.NewLine + " Message : " + loEx.Message + Environment.NewLine + " Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + Environment.NewLine + "Line No : " + lnLineno.ToString();
				if(loLdcommon.gcConn.State == ConnectionState.Open) {
					loLdcommon.gcConn.Close();
				}
				// Logs the stack trace, the composed message, the firm, the user id run together
				// with the login IP address, and the SQL text of the step that failed.
				loLdcommon.WriteToErrorLog("clientdashboard", loEx.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlstatement);
				return null;

			} finally {
				// Runs after every return, including the early validation returns, so it cleans up
				// on every path.
				if(loLdcommon.moDataadapter != null) {
					loLdcommon.moDataadapter.Dispose();
				}
				loLdcommon.moDataadapter = null;
				// Disposes the shared connection and clears the reference on every path, success
				// included. The caller's ldclasslibrary object has no usable connection after this
				// method returns and must create and open a new one before the next call.
				loLdcommon.gcConn.Dispose();
				loLdcommon.gcConn = null;
			}
		}

    }
}
