/*
 * Runs the Exchange Online Search-UnifiedAuditLog cmdlet for one record type and time window in a
 * local PowerShell runspace and returns the rows as JSON. Connect-ExchangeOnline and the search
 * are queued as two statements of one Invoke, so the search runs in the session the connect
 * statement opened. sessionId and sessionCmd are passed straight through, so the caller can fetch
 * a large result in pages of resultSize rows over repeated calls with the same session. Any error
 * is logged and gives null.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace SPMP
{
    public partial class SPManagerPlus : SPMP
    {
        public static string syncSharePointOnlineAuditData(string userName, string password, string startTime, string endTime, string recordType,
            string sessionCmd, string sessionId, int resultSize)
        {
            SPMP.log("Online audit sync start time " + startTime + " end time " + endTime + " record type " + recordType + " session " + sessionId);
            try
            {
                using (Runspace runspace = RunspaceFactory.CreateRunspace())
                {
                    runspace.Open();
                    using (PowerShell powerShell = PowerShell.Create())
                    {
                        powerShell.Runspace = runspace;
                        powerShell.AddCommand("Connect-ExchangeOnline")
                            .AddParameter("Credential", new PSCredential(userName, stringToSecureString(password)));
                        // AddStatement keeps the connect command's output from being piped into
                        // the search as input, so the two commands run in sequence instead of as
                        // one pipeline.
                        powerShell.AddStatement().AddCommand("Search-UnifiedAuditLog")
                            .AddParameter("StartDate", startTime)
                            .AddParameter("EndDate", endTime)
                            .AddParameter("RecordType", recordType)
                            .AddParameter("SessionCommand", sessionCmd)
                            .AddParameter("SessionId", sessionId)
                            .AddParameter("ResultSize", resultSize);
                        Collection<PSObject> records = powerShell.Invoke();
                        // HadErrors is also true for non-terminating errors. The first error's
                        // exception is rethrown so it is logged, and null is returned instead of
                        // partial rows.
                        if (powerShell.HadErrors)
                            throw powerShell.Streams.Error[0].Exception;
                        // Each result object becomes a dictionary of all its property names and
                        // values, and jsonConverter serializes the whole list.
                        return jsonConverter(records.Select(r => r.Properties.ToDictionary(p => p.Name, p => p.Value)).ToList());
                    }
                }
            }
            catch (Exception e)
            {
                SPMP.log("SPMP.SPManagerPlus.syncSharePointOnlineAuditData " + e);
            }
            return null;
        }
    }
}
