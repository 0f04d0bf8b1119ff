/*
 * Gathers SharePoint data for sync jobs and writes it to delimited files, either through document
 * helpers that use change tokens or by running generated PowerShell scripts in a runspace.
 * Document sync picks a full or change-based helper by version, fills lists of documents and
 * permissions, and writes both lists out afterwards. The PowerShell entry points obtain a
 * runspace, open it, run one generated script, and either hand the output to printCollection or
 * parse it in place. Audit reading returns the start time for the next call, while the audit mask
 * update builds its script inline. Most methods log and swallow errors, so callers see null, empty
 * strings, false or an unchanged start time rather than exceptions.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

using Microsoft.SharePoint.Client;
using System.Security;
using System.Management.Automation.Runspaces;
using System.Management.Automation;
using System.Web.Script.Serialization;
using Microsoft.Online.SharePoint.TenantAdministration;
using System.Linq;
using Microsoft.SharePoint.Client.UserProfiles;
namespace SPMP
{
    public partial class SPManagerPlus : SPMP
    {
        /**
         * Function is called when a particular site's SharePoint documents are to be synced
         * 
         * @param userName User Name for the SharePoint credential
         * @param password Password for the SharePoint credential
         * @param baseTableToFill Table to which the read results are to be written
         * @param columnSeparator Separator to be used for column separation
         */
        public static String syncingSPMPDocuments(String siteUrl
            , String userName, String password,
            String baseTableToFill, String farmId, String version, Boolean isServerSide,
            String lastChangeToken, String currentChangeToken, string columnSeparator)
        {
            // Builds a credential from the plain strings and picks a helper by version. A null or
            // empty lastChangeToken means a full read, and anything else means a change read
            // between the two tokens. The boolean passed to the helpers is true for "sp2013",
            // "sp2016" and "sp2010" and false for "online". Returns "" after a full read, the
            // helper's token after a change read, and null if anything throws, including the file
            // writes.
            log("Document Sync begins for " + siteUrl + " Last Token " + lastChangeToken +
                " Current token " + currentChangeToken);
            // Both lists are filled by whichever helper runs and are written only after the
            // switch, so nothing reaches disk when a helper throws.
            List<SPMPDocuments> sPMPDocuments = new List<SPMPDocuments>();
            List<SPMPDocumentPermissions> spmpPermissions = new List<SPMPDocumentPermissions>();
            // Stays "" for a full read, so only null signals a failure to the caller.
            String token = "";
            try
            {
                CredentialSharePoint cred = new CredentialSharePoint();
                cred.setUserName(userName);
                cred.setPassword(password);
                // Version strings match exactly and case-sensitively. A null or unknown version
                // matches no case, which leaves both lists empty, yet both files are still written
                // below.
                switch (version)
                {
                    case "sp2013":
                    case "sp2016":
                        // Null and empty are treated alike, and the full read ignores
                        // currentChangeToken entirely.
                        if (lastChangeToken == null || lastChangeToken.Equals(""))
                        {
                            log("Sync proceeds with documentInformationHelper");
                            documentInformationHelper(siteUrl, farmId, cred, sPMPDocuments, spmpPermissions, true, isServerSide);
                        }
                        else
                        {
                            log("Sync proceeds with documentInformationUpdateHelper start-" + lastChangeToken + " end-" + currentChangeToken);
                            // Both tokens are passed on, and the helper's return value is what
                            // this method returns.
                            token = documentInformationUpdateHelper(siteUrl, farmId, cred, sPMPDocuments, spmpPermissions, true, isServerSide,
                        lastChangeToken, currentChangeToken);
                        }
                        break;
                    case "online":
                        if (lastChangeToken == null || lastChangeToken.Equals(""))
                        {
                            log("Sync proceeds with documentInformationHelper for online");
                            documentInformationHelper(siteUrl, farmId, cred, sPMPDocuments, spmpPermissions, false, isServerSide);
                        }
                        else
                        {
                            log("Sync proceeds with documentInformationUpdateHelper for online start-" + lastChangeToken + " end-" + currentChangeToken);
                            token = documentInformationUpdateHelper(siteUrl, farmId, cred, sPMPDocuments, spmpPermissions, false, isServerSide,
                        lastChangeToken, currentChangeToken);
                        }
                        break;
                    case "sp2010":
                        if (lastChangeToken == null || lastChangeToken.Equals(""))
                        {
                            log("Sync proceeds with documentInformationHelper2010");
                            // The 2010 helpers take the same arguments as the 2013/2016 ones,
                            // including true for the boolean flag.
                            documentInformationHelper2010(siteUrl, farmId, cred, sPMPDocuments, spmpPermissions, true, isServerSide);
                        }
                        else
                        {
                            log("Sync proceeds with documentInformationUpdateHelper2010 start-" + lastChangeToken + " end-" + currentChangeToken);
                            token = documentInformationUpdateHelper2010(siteUrl, farmId, cred, sPMPDocuments, spmpPermissions, true, isServerSide,
                        lastChangeToken, currentChangeToken);
                        }
                        break;

                }
                // Documents go to the file named by baseTableToFill, while permissions always go
                // to "DocumentPermissions" with the same separator. If the second write throws,
                // the method returns null even though the first file may already be written.
                fileWrite(sPMPDocuments, baseTableToFill, columnSeparator);
                fileWrite(spmpPermissions, "DocumentPermissions", columnSeparator);
            }
            catch (Exception e)
            {
                SPMP.log("SPMP.SPManagerPlus.syncingSPMPDocuments " + e);

                return null;
            }
            return token;
        }

        /// <summary>
        /// Parses dateString with the supplied culture first and, on failure, tries each culture
        /// the system reports, returning the first success. cultureObject must be a CultureInfo or
        /// null, since any other type fails the cast. If nothing parses, the result is
        /// DateTime.MinValue, because TryParse leaves that value in myDateTime on failure.
        /// </summary>
        public static DateTime converttoDateTimeBasedOnCultureInfo(string dateString, object cultureObject)
        {
            DateTime myDateTime = new DateTime();
            Boolean isConversionSuccess = false;

            // Parse the string with the given culture first.
            Console.WriteLine("in convertToDateTime string: " + dateString);
            // A null culture skips straight to the fallback loop.
            if (cultureObject != null)
            {

                if (DateTime.TryParse(dateString, (CultureInfo)cultureObject, DateTimeStyles.None, out myDateTime))
                {
                    Console.WriteLine(" **SUCCESSS----Converted '{0}' to {1} LCID:{2}",
                          dateString, myDateTime, ((CultureInfo)cultureObject).LCID);
                    isConversionSuccess = true;
                }
            }
            // The fallback walks the array in the order GetCultures returns it and stops at the
            // first culture that accepts the string. An ambiguous day/month string therefore takes
            // whichever culture comes first, which may read the first number as the month rather
            // than the day.
            if (!isConversionSuccess)
            {
                Console.WriteLine("Failed Conversion! trying All Cultures...!!");
                // Get all cultures, include those that are neutral and specific, and
                // those installed in the system.
                CultureInfo[] cinfo = CultureInfo.GetCultures(CultureTypes.AllCultures);


                // Parse the string with each culture.
                foreach (CultureInfo culture in cinfo)
                {
                    if (DateTime.TryParse(dateString, culture, DateTimeStyles.None, out myDateTime))
                    {
                        return myDateTime;
                    }
                }
            }
            // Reached after a success with the given culture, or after every culture failed, in
            // which case the value is DateTime.MinValue.
            return myDateTime;
        }

        /**
         * Function for syncing SharePoint data for a server over powershell WSMan
         * 
         * @param userName - Windows UserName for powershell remote session
         * @param password - Windows Password for user in powershell remote session
         * @param computerName - Server name of the remote powershell host
         * @param baseTableToFill - Table name to which the sharepoint data is to be filled in
         */
        public static void syncingSharePointDataPowershellWsMan(string userName, string password, string computerName, string baseTableToFill, string version,
            Boolean isServerSide, string columnSeparator, String timeStamp, Boolean useCredSSP, String limit)
        {
            // When isServerSide is true, connInfo stays null, which makes the helper build a local
            // runspace. In that case userName, password, computerName and useCredSSP go unused.
            WSManConnectionInfo connInfo = null;
            if (!isServerSide)
            {
                connInfo = openWsManConnection(userName, password, computerName, useCredSSP);
            }
            // Nothing is returned and the helper logs its own errors, so a failed sync cannot be
            // seen from here. An exception from opening the connection, however, reaches the
            // caller, since this method has no try.
            syncingSharePointDataPowershellWsManHelper(baseTableToFill, version, connInfo, columnSeparator, timeStamp, limit);
        }

        /**
         * Function which actually performs sync by connecting to remote powershell  host and and executes
         * the script for getting SharePoint data. The results of this script are written to the the file.
         * The file contains sharepoint objects information which includes document libraries,document library permissions,
         * folders,folder permissions.
         * 
         * @param baseTableToFill File name to which the retrieved sharepoint data will be written
         * @param version SharePoint version of the remote machine
         * @param connInfo WSMan connection info over which the script runs; null for a local runspace
         */
        public static void syncingSharePointDataPowershellWsManHelper(String baseTableToFill, String version, WSManConnectionInfo connInfo,
            string columnSeparator, String timeStamp, String limit
            )
        {
            // A connection gives a remote runspace. Without one, "sp2016", "sp2013" and "online"
            // get the default local runspace, and any other version asks
            // getRunspaceForPowerShellVersion for version 2. A null version with a null connInfo
            // throws at Equals and ends in the outer catch.
            try
            {
                Runspace runspace;
                if (connInfo != null)
                {
                    runspace = RunspaceFactory.CreateRunspace(connInfo);
                }
                else
                {
                    if (version.Equals("sp2016") || version.Equals("sp2013")
                        || version.Equals("online"))
                    {
                        runspace = RunspaceFactory.CreateRunspace();
                    }
                    else
                    {
                        runspace = getRunspaceForPowerShellVersion(2);
                    }
                }

                // The using block disposes the runspace on every path, so the explicit Close below
                // only runs on success.
                using (runspace)
                {
                    
                   
                    runspace.Open();
                    Pipeline pipeline = runspace.CreatePipeline();
                    // getScriptFor receives the table name, timestamp and limit, with null for its
                    // other two arguments.
                    pipeline.Commands.AddScript(getScriptFor(baseTableToFill,timeStamp,null,limit,null));
                    try
                    {
                        var output = pipeline.Invoke();
                        // Output is written before Close, so a write failure skips Close and is
                        // logged by the inner catch.
                        printCollection(output, baseTableToFill,columnSeparator);
                        runspace.Close();
                    }
                    catch (Exception e)
                    {
                        SPMP.log("syncingSharePointDataPowershellWsManHelper pipeline invoke Exception " + e);
                    }
                }
            }
            catch (Exception e)
            {
                SPMP.log("syncingSharePointDataPowershellWsManHelper Exception " + e);
            }
        }

        /// <summary>
        /// Connects remotely unless isServerSide is set, then delegates to the helper for the next
        /// start time. The helper catches its own errors and falls back to startTime. A null
        /// therefore comes from the catch here, when opening the connection or something else
        /// before the helper throws.
        /// </summary>
        public static string getAuditData(string userName, string password, string computerName, String siteUrl, string baseTableToFill, string version,
            Boolean isServerSide, string columnSeparator, String startTime, int initialAuditNeededFor, String auditEventsRestricted, Boolean useCredSSP)
        {
            SPMP.log("Audit sync site url " + siteUrl + " start time " + startTime);
            try
            {
                WSManConnectionInfo connInfo = null;
                if (!isServerSide)
                {
                    connInfo = openWsManConnection(userName, password, computerName, useCredSSP);
                }
                return getAuditDataHelper(siteUrl, baseTableToFill, version, connInfo, columnSeparator, startTime, initialAuditNeededFor, auditEventsRestricted);
            }
            catch (Exception e)
            {
                SPMP.log("SPMP.SPManagerPlus.getAuditData " + e);
            }
            return null;
        }

        /// <summary>
        /// Runs the audit script for siteUrl from startTime and writes one delimited line per audit
        /// record. It returns the last record's timestamp plus one second as the next start time.
        /// With no records, or on any error, startTime comes back unchanged, so the next call
        /// covers the same window again.
        /// </summary>
        public static string getAuditDataHelper(string siteUrl, string baseTableToFill, string version, WSManConnectionInfo connInfo, string columnSeparator,
            String startTime, int initialAuditNeededFor, String auditEventsRestricted)
        {
            try
            {
                Runspace runspace;
                if (connInfo != null)
                {
                    runspace = RunspaceFactory.CreateRunspace(connInfo);
                }
                else
                {
                    if (version.Equals("sp2016") || version.Equals("sp2013")
                        || version.Equals("online"))
                    {
                        runspace = RunspaceFactory.CreateRunspace();
                    }
                    else
                    {
                        runspace = getRunspaceForPowerShellVersion(2);
                    }
                }

                using (runspace)
                {
                    runspace.Open();
                    Pipeline pipeline = runspace.CreatePipeline();

                    StreamWriter sw = null;
                    string _maxStamp = "";
                    try
                    {
                        // The file is baseTableToFill plus ".txt" under ../temp, relative to the
                        // working directory. CreateText replaces any earlier file for that table.
                        // The file is created before the script runs, so an empty run still leaves
                        // an empty file.
                        string _writeFileName = @baseTableToFill + ".txt";
                        sw = System.IO.File.CreateText("../temp/" + _writeFileName);
                        pipeline.Commands.AddScript(getAuditScript(siteUrl, startTime, initialAuditNeededFor, auditEventsRestricted));
                        var auditResult = pipeline.Invoke();
                        
                        // Every property except "timestamp" and "exception" is written in the
                        // order the object lists it, so the column order follows the shape of the
                        // script's output.
                        if (auditResult.Count > 0)
                        {
                            foreach (PSObject obj in auditResult)
                            {
                                StringBuilder stringBuffer = new StringBuilder();
                                foreach (PSPropertyInfo psPropertyInfo in obj.Properties)
                                {
                                    if (!psPropertyInfo.Name.Equals("timestamp") && !psPropertyInfo.Name.Equals("exception"))
                                        stringBuffer.Append(obj.Members[psPropertyInfo.Name].Value + columnSeparator);
                                    else if (psPropertyInfo.Name.Equals("exception"))
                                    {
                                        // The exception property is logged only when it is
                                        // non-null and non-empty, and it never reaches the file.
                                        Object o = obj.Members[psPropertyInfo.Name].Value;
                                        if (o != null)
                                        {
                                            if (o.ToString() != String.Empty)
                                                SPMP.log("Audit Event Details Exception " + o);
                                        }
                                    }
                                }
                                // Newlines inside values become spaces, so each record stays on
                                // one line of the file.
                                stringBuffer.Replace("\n", " ");
                                // Drops the final character, which is the trailing separator when
                                // the separator is one character long: values a and b with "|"
                                // give "a|b|" and then "a|b".
                                String line = stringBuffer.ToString(0, (stringBuffer.Length - 1));
                                sw.WriteLine(line);
                                // Overwritten on each record, so after the loop it holds the
                                // timestamp of the last record in output order.
                                _maxStamp = (obj.Members["timestamp"].Value).ToString();
                            }
                            // The stored text is parsed with the current culture, and one second
                            // is added so the next call starts after the last record read. For
                            // example, a last record at 10:15:30 yields 10:15:31, formatted with
                            // the current culture's default pattern.
                            DateTime maxStamp = Convert.ToDateTime(_maxStamp);
                            maxStamp = maxStamp.AddSeconds(1);
                            return (maxStamp.ToString());
                        }
                        // Without records, the start time is returned unchanged.
                        return startTime;
                    }
                    catch (Exception e)
                    {
                        // After an error the file may hold only part of the lines, and the method
                        // falls through to return startTime.
                        SPMP.log("getAuditDataHelper pipeline invoke section Exception " + e);
                    }
                    finally
                    {
                        // Runs on every exit from the try, including the returns above, so the
                        // file is closed before the caller sees the result.
                        if (sw != null)
                            sw.Close();
                    }
                }
            }
            catch (Exception e)
            {
                SPMP.log("getAuditDataHelper Exception " + e);
            }
            return startTime;
        }

        /// <summary>
        /// Sets audit flags on site collections by running a generated PowerShell script. Both
        /// numeric inputs are parsed as long first, so only parsed integers are written into the
        /// script text. An unparsable mask always ends the call, but the retention period is
        /// checked only when auditLogTrim is true, and any text is accepted for it otherwise.
        /// Nothing is returned, and failures are only logged.
        /// </summary>
        public static void updateAuditMask(String serverName, String userName, String password, String version, String eventsMasked,
            String auditLogRetentionPeriod, Boolean isServerSide, Boolean useCredSSP, Boolean enableAuditForAll, Boolean auditLogTrim)
        {
            SPMP.log("Entered updateAuditMask " + serverName + " Events Mask " + eventsMasked);
            long maskValue;
            if (!long.TryParse(eventsMasked, out maskValue))
            {
                SPMP.log("SPMP.SPManagerPlus.updateAuditMask invalid events mask " + eventsMasked);
                return;
            }
            long retentionValue = 0;
            if (auditLogTrim && !long.TryParse(auditLogRetentionPeriod, out retentionValue))
            {
                SPMP.log("SPMP.SPManagerPlus.updateAuditMask invalid retention period " + auditLogRetentionPeriod);
                return;
            }
            try
            {
                Runspace runspace;
                // The remote case goes straight to a WSMan runspace, while the local case picks a
                // runspace by version, as the sync helpers do.
                if (!isServerSide)
                {
                    var connInfo = openWsManConnection(userName, password, serverName, useCredSSP);
                    runspace = RunspaceFactory.CreateRunspace(connInfo);
                }
                else
                {
                    if (version.Equals("sp2016") || version.Equals("sp2013")
                        || version.Equals("online"))
                    {
                        runspace = RunspaceFactory.CreateRunspace();
                    }
                    else
                    {
                        runspace = getRunspaceForPowerShellVersion(2);
                    }
                }
                using (runspace)
                {
                    SPMP.log("Enabling Audit for site collections of " + serverName + " Audit log trim " + auditLogTrim + " Enable all flag " + enableAuditForAll);
                    runspace.Open();
                    Pipeline pipeline = runspace.CreatePipeline();

                    StringBuilder sb = new StringBuilder();
                    // Adds the SharePoint snap-in only when Get-PSSnapin does not find it, so a
                    // session that already has it does not add it again.
                    sb.Append("if((Get-PSSnapin -Name Microsoft.SharePoint.PowerShell -ErrorAction SilentlyContinue) -eq $null)\n");
                    sb.Append("{\n");
                    sb.Append("\tAdd-PsSnapin Microsoft.SharePoint.PowerShell\n");
                    sb.Append("}\n");
                    // Every site collection is fetched. $mask holds the number formatted with the
                    // invariant culture, so no group separators or culture digits appear in the
                    // script.
                    sb.Append("$sites = Get-SPSite -Limit All\n");
                    sb.Append("$mask = " + maskValue.ToString(CultureInfo.InvariantCulture) + " \n");
                    sb.Append("$sites | foreach { \n");
                    sb.Append("try { \n");
                    // Without enableAuditForAll, only sites whose current audit flags equal 0 are
                    // changed, so sites that already have auditing keep their settings.
                    if (!enableAuditForAll)
                        sb.Append("if($_.Audit.AuditFlags.value__.ToString() -eq \"0\" ){ \n");
                    // TrimAuditLog is set explicitly either way, so a call with auditLogTrim false
                    // turns trimming off on every site it touches.
                    if (auditLogTrim)
                        sb.Append("$_.TrimAuditLog = $true\n");
                    else
                        sb.Append("$_.TrimAuditLog = $false\n");
                    sb.Append("$_.Audit.AuditFlags = $mask\n");
                    sb.Append("$_.Audit.Update()\n");
                    // The retention value is assigned after Audit.Update() and only when trimming
                    // is on.
                    if (auditLogTrim)
                        sb.Append("$_.AuditLogTrimmingRetention = " + retentionValue.ToString(CultureInfo.InvariantCulture) + " \n");
                    if (!enableAuditForAll)
                        sb.Append("} \n");
                    // The per-site try/catch keeps one failing site from stopping the loop, and
                    // such failures leave nothing in the log.
                    sb.Append("} catch {} \n");
                    sb.Append("}");
                    // The full script is logged before it runs, including the mask and retention
                    // values.
                    SPMP.log("Audit Mask Update Script " + sb.ToString());
                    pipeline.Commands.AddScript(sb.ToString());
                    // The script's output is never read. If Invoke throws, Dispose and Close are
                    // skipped, but the using block still disposes the runspace.
                    var auditResult = pipeline.Invoke();
                    pipeline.Dispose();
                    runspace.Close();
                }
            }
            catch (Exception e)
            {
                SPMP.log("SPMP.SPManagerPlus.updateAuditMask " + e);
            }
        }
        /**
     * Function is called when a particular server's SharePoint object's are to be synced
     * 
     * @param userName User Name for powershell session
     * @param password Password for powershell session
     * @param computerName Computer/Server name for which powershell sync has to happen
     * @param baseTableToFill Table to which the read results are to be written
     * @param columnSeparator Separator to be used for column separation
     */
        public static void getSiteCollections(string userName, string password, string computerName, string baseTableToFill, string version,
            string columnSeparator, String createdTimeTicks, String limit, Boolean isServerSide, Boolean useCredSSP)
        {
            // Runs the created-site-collection script with createdTimeTicks and limit and writes
            // its rows to baseTableToFill through printCollection. The runspace comes from
            // getRunspace, which receives the connection details and isServerSide. The inner catch
            // covers invoking and writing, and the outer one covers getting and opening the
            // runspace.
            SPMP.log("Created SiteCollections for server " + computerName + " Time ticks " + createdTimeTicks);
            try
            {
                Runspace runspace;
                runspace = getRunspace(userName, password, computerName, version, useCredSSP, isServerSide);

                using (runspace)
                {
                    runspace.Open();
                    Pipeline pipeline = runspace.CreatePipeline();
                    pipeline.Commands.AddScript(getCreatedSiteCollectionScript(createdTimeTicks, limit));
                    try
                    {
                        var output = pipeline.Invoke();
                        printCollection(output, baseTableToFill, columnSeparator);
                        runspace.Close();
                    }
                    catch (Exception e)
                    {
                        SPMP.log("getSiteCollections pipeline invoke Exception " + e);
                    }
                }
            }
            catch (Exception e)
            {
                SPMP.log("SPMP.SPManagerPlus.getSiteCollections " + e);
            }
        }

        /// <summary>
        /// Returns the deleted site collections as the text produced by jsonConverter, or "" when
        /// anything throws, so the caller should read an empty string as failure.
        /// </summary>
        public static string getDeletedSiteCollections(string userName, string password, string computerName, string version,
             Boolean isServerSide, Boolean useCredSSP)
        {
            try
            {
                Runspace runspace;
                runspace = getRunspace(userName, password, computerName, version, useCredSSP, isServerSide);

                using (runspace)
                {
                    runspace.Open();
                    Pipeline pipeline = runspace.CreatePipeline();
                    try
                    {
                        pipeline.Commands.AddScript(getDeletedSiteCollectionsScript());
                        var output = pipeline.Invoke();
                        List<DeletedSiteCollection> deletedSites = new List<DeletedSiteCollection>();
                        // Each output object must expose siteId and webApplicationId, and both
                        // values must parse as GUIDs. One missing or malformed value throws,
                        // discards the whole list and leads to "".
                        foreach (PSObject psObject in output)
                        {
                            DeletedSiteCollection site = new DeletedSiteCollection
                            {
                                siteId = new Guid(psObject.Members["siteId"].Value.ToString()),
                                webApplicationId = new Guid(psObject.Members["webApplicationId"].Value.ToString())
                            };
                            deletedSites.Add(site);
                        }
                        // Returning from inside the using block still disposes the runspace,
                        // although Close is never called on this path.
                        return jsonConverter(deletedSites);
                    }
                    catch (Exception e)
                    {
                        SPMP.log("getDeletedSiteCollections pipeline invoke section Exception " + e);
                    }
                }
            }
            catch (Exception e)
            {
                SPMP.log("getDeletedSiteCollections Exception " + e);
            }
            return "";
        }

        /// <summary>
        /// Returns true only when the script ran and printCollection finished writing. Any
        /// exception while getting, opening, invoking or writing leaves the result false. Close
        /// comes after the flag is set, so a failure in Close is logged but the method still
        /// returns true.
        /// </summary>
        public static bool getSingleSiteCollectionDataFor(string userName, string password, string computerName, string siteUrl, string baseTableToFill,
            string version, string columnSeparator, Boolean isServerSide, Boolean useCredSSP)
        {
            SPMP.log("getSingleSiteCollectionDataFor " + siteUrl + " base table " + baseTableToFill);

            Boolean isPipelineResultsWell = false;
            try
            {
                Runspace runspace;

                runspace = getRunspace(userName, password, computerName, version, useCredSSP, isServerSide);

                using (runspace)
                {
                    runspace.Open();
                    Pipeline pipeline = runspace.CreatePipeline();
                    pipeline.Commands.AddScript(getSingleSiteCollectionScriptFor(siteUrl, baseTableToFill));
                    try
                    {
                        var output = pipeline.Invoke();
                        printCollection(output, baseTableToFill, columnSeparator);
                        isPipelineResultsWell = true;
                        runspace.Close();
                    }
                    catch (Exception e)
                    {
                        SPMP.log("getSingleSiteCollectionDataFor pipeline invoke Exception " + e);
                    }
                }
            }
            catch (Exception e)
            {
                SPMP.log("SPMP.SPManagerPlus.getSingleSiteCollectionDataFor SiteUrl " + siteUrl + " Exception " + e);
            }
            return isPipelineResultsWell;
        }
        /// <summary>
        /// Runs the analytics script for siteUrl with the day, month, year and millisecond filter
        /// values passed through unchanged, and writes the output to baseTableToFill. Nothing is
        /// returned, so a caller cannot tell a logged failure from a run that produced no rows.
        /// </summary>
        public static void getAnalyticsDataFor(string userName, string password, string computerName, string siteUrl, string baseTableToFill,
            string version, Boolean isServerSide, string columnSeparator, int dayForFilter, int monthForFilter, int yearForFilter,
            long dateAsMillis, Boolean useCredSSP)
        {
            SPMP.log("getAnalyticsDataFor " + siteUrl);

            try
            {
                Runspace runspace;
                runspace = getRunspace(userName, password, computerName, version, useCredSSP, isServerSide);

                using (runspace)
                {
                    runspace.Open();
                    Pipeline pipeline = runspace.CreatePipeline();
                    pipeline.Commands.AddScript(getAnalyticsScript(baseTableToFill, siteUrl, dayForFilter, monthForFilter, yearForFilter, dateAsMillis));
                    try
                    {
                        var output = pipeline.Invoke();
                        printCollection(output, baseTableToFill, columnSeparator);
                        runspace.Close();
                    }
                    catch (Exception e)
                    {
                        SPMP.log("getAnalyticsDataFor pipeline invoke Exception " + e);
                    }
                }
            }
            catch (Exception e)
            {
                SPMP.log("SPMP.SPManagerPlus.getAnalyticsDataFor " + e);
            }
        }

        /// <summary>
        /// Follows the same flow as the analytics method but with the search script, which also
        /// receives limit as an int. Errors are logged and swallowed in the same two places, and
        /// there is no return value to show success.
        /// </summary>
        public static void getSharePointSearchDataFor(string userName, string password, string computerName, string siteUrl, string baseTableToFill,
            string version, Boolean isServerSide, string columnSeparator, int dayForFilter, int monthForFilter,
            int yearForFilter, long dateAsMillis, Boolean useCredSSP, int limit)
        {
            SPMP.log("getSharePointSearchDataFor " + siteUrl);

            try
            {
                Runspace runspace;
                runspace = getRunspace(userName, password, computerName, version, useCredSSP, isServerSide);

                using (runspace)
                {
                    runspace.Open();
                    Pipeline pipeline = runspace.CreatePipeline();
                    pipeline.Commands.AddScript(getSharePointSearchScript(baseTableToFill, siteUrl, dayForFilter, monthForFilter,
                        yearForFilter, dateAsMillis, limit));
                    try
                    {
                        var output = pipeline.Invoke();
                        printCollection(output, baseTableToFill, columnSeparator);
                        runspace.Close();
                    }
                    catch (Exception e)
                    {
                        SPMP.log("getSharePointSearchDataFor pipeline invoke Exception " + e);
                    }
                }
            }
            catch (Exception e)
            {
                SPMP.log("SPMP.SPManagerPlus.getSharePointSearchDataFor " + e);
            }
        }
    }
}
