namespace Ldcommon
{
	/// <summary>
	/// Messages that the jobs put into ldclasslibrary.gcErrormessage.
	/// </summary>
	public static class ldmessages
	{
		public const string exdatabaseconnectionmissing = "Database connection is missing! Please open the connection and try again.";
		public const string ermessageconnectclient = "Please select a client to proceed.";
		public const string msgnorecordfound = "No record found.";
	}
}
