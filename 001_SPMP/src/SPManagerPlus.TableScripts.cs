/*
 * Builds the text of PowerShell scripts that read inventory data from an on-premises SharePoint
 * farm through the SharePoint snap-in, and emit one object per farm, web application, content
 * database, site collection or web. getScriptFor chooses the script from a table name and returns
 * null for any name it does not know. The site limit is embedded in a script only after
 * quoteForPowerShell has turned it into a single-quoted literal. Every script loads the snap-in if
 * needed and builds each row with `"" | Select`, so all rows of a script share one fixed property
 * set. Each script ends by writing its collected array, so the rows arrive as separate pipeline
 * output objects. Most scripts catch errors per row and append the message to that row's exception
 * property instead of stopping.
 */
using System;
using System.Text;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Microsoft.SharePoint.Client;
using System.Security;
using System.Security.Cryptography;

namespace SPMP
{
    /*SPManagerPlus uses PowerShell object and SharePoint On premise Powershell cmdlets for 
     * fetching the required details from SharePoint Server(SharePoint Object Model).*/
    public partial class SPManagerPlus : SPMP
    {
        /// <summary>
        /// Turns any string into a PowerShell single-quoted literal. Inside single quotes
        /// PowerShell expands no variables, subexpressions or backtick escapes, so the value is
        /// read as plain text wherever the generated script places it. A null input is treated as
        /// empty and yields the two-character literal ''. Example: All becomes 'All', and O'Neil
        /// becomes 'O''Neil'.
        /// </summary>
        private static string quoteForPowerShell(string value)
        {
            // The opening quote is written before any input character, so the result is a complete
            // literal even when the loop below adds nothing.
            StringBuilder quoted = new StringBuilder("'");
            // The input is walked one char at a time. Surrogate halves and every other non-quote
            // char pass through unchanged.
            foreach (char ch in value ?? string.Empty)
            {
                // PowerShell treats the typographic single quotes U+2018, U+2019, U+201A and
                // U+201B as string delimiters, just like the ASCII apostrophe. So each of them
                // must be escaped; otherwise a value holding one would end the literal early, and
                // the remaining text would be parsed as script code.
                if (ch == '\'' || ch == '\u2018' || ch == '\u2019' || ch == '\u201A' || ch == '\u201B')
                {
                    // In a single-quoted PowerShell string a quote is escaped by writing it twice.
                    // The extra copy appended here, plus the copy appended below, turns ’ into ’’,
                    // which PowerShell reads back as one ’.
                    quoted.Append(ch);
                }
                // Every char, quote or not, is copied once here.
                quoted.Append(ch);
            }
            // The closing quote balances the opening one. The literal therefore always has at
            // least two characters.
            quoted.Append('\'');
            return quoted.ToString();
        }

        /// <summary>
        /// Returns the complete PowerShell script for one inventory table, or null when the name
        /// matches none of the seven cases. The match is an exact, case-sensitive string
        /// comparison, so "farms" gets null, not the Farms script, and callers must handle a null
        /// result before running anything. limit is spliced in only by the two site collection
        /// scripts, as the -Limit argument of Get-SPSite. Values such as All or 500 arrive there as
        /// quoted strings, for example -Limit 'All'.
        /// </summary>
        public static string getScriptFor(string baseTableToFill, string startTime, string siteUrl, string limit, string auditEventsRestricted)
        {
            // A null baseTableToFill matches no case label and ends in the default branch.
            switch (baseTableToFill)
            {
                // Emits one row per farm from Get-SPFarm. Content databases, web applications with
                // Central Administration, and all their site collections are each loaded once,
                // before the loop. Each count then tests those collections item by item against
                // the current farm's Name. sitesCount is first set to 0 and then summed from
                // AllWebs.Count in its own nested Try. If opening webs fails, the error is
                // appended to exception, sitesCount keeps its last assigned value, and the
                // remaining columns are still filled.
                case "Farms":
                    // The snap-in is added only when Get-PSSnapin finds it missing, because adding
                    // an already loaded snap-in raises an error; every script below starts the
                    // same way. convertToString returns $null for $null, since calling ToString on
                    // a null value would itself throw inside the Catch block. serverNames joins
                    // server names with a trailing semicolon each, e.g. APP1;WEB1;.
                    // diskSizeRequired converts bytes to megabytes rounded to two places, e.g.
                    // 3,670,016 / 1MB gives 3.5.
                    return " if((Get-PSSnapin -Name Microsoft.SharePoint.PowerShell -ErrorAction SilentlyContinue) -eq $null)            \n" +
                        " {            \n" +
                        "       Add-PsSnapin Microsoft.SharePoint.PowerShell            \n" +
                        " }\n" +
                        " \n" +
                        " function convertToString($value)\n" +
                        " {\n" +
                        "	if($value -ne $null)\n" +
                        "	{\n" +
                        "		return $value.ToString();\n" +
                        "	}\n" +
                        "	return $null;\n" +
                        " }\n" +
                        " \n" +
                        " $results = @()\n" +
                        " $allfarms = Get-SPFarm\n" +
                        " $contentdatabases = Get-SPContentDatabase;\n" +
                        " $webapplications = Get-SPWebApplication -IncludeCentralAdministration;\n" +
                        " $sitecollections = $webapplications | Get-SPSite -Limit All;\n" +
                        "		 \n" +
                        " foreach($temp in $allfarms)\n" +
                        " {\n" +
                        "     $farm = \"\" | Select id,displayName,buildVersion,status,serviceAccount,serverNames,serverCount,contentDatabasesCount,webApplicationsCount,siteCollectionsCount,sitesCount, diskSizeRequired, encodedFarmId, name, parent, persistedFileChunkSize,products, productsCount, version,exception;\n" +
                        "		 Try \n" +
                        "		 {\n" +
                        "				 $servers=\"\"; \n" +
                        "				 $farm.id = $temp.ID.Guid\n" +
                        "				 $farm.displayName = $temp.DisplayName\n" +
                        "				 $farm.buildVersion = $temp.BuildVersion\n" +
                        "				 $farm.status = $temp.Status\n" +
                        "				 $farm.serviceAccount = $temp.DefaultServiceAccount.Name\n" +
                        "				 $temp.Servers | ForEach-Object {$servers+=$_.Name+\";\"}\n" +
                        "				 $farm.serverNames = $servers\n" +
                        "				 $farm.serverCount = $temp.Servers.Count\n" +
                        "				 \n" +
                        "				 \n" +
                        "				 $cdCnt=0;\n" +
                        "				 $contentdatabases |ForEach-Object {if($_.Farm.Name -eq $temp.Name){$cdCnt+=1}}\n" +
                        "				 $farm.contentDatabasesCount = $cdCnt\n" +
                        "				 \n" +
                        "				 $cdCnt=0; \n" +
                        "				 $webapplications | ForEach-Object {if($_.Farm.Name -eq $temp.Name){$cdCnt+=1; }}\n" +
                        "				 $farm.webApplicationsCount=$cdCnt\n" +
                        "				 \n" +
                        "				 $cdCnt=0;\n" +
                        "				 $sitecollections | ForEach-Object {if($_.WebApplication.Farm.Name -eq $temp.Name) {$cdCnt+=1}}\n" +
                        "				 $farm.siteCollectionsCount = $cdCnt\n" +
                        "				 $farm.sitesCount = 0\n" +
                        "				 \n" +
                        "				 Try\n" +
                        "				 {\n" +
                        "					 $cdCnt=0;\n" +
                        "					($sitecollections | ForEach-Object {if($_.WebApplication.Farm.Name -eq $temp.Name){$cdCnt+=$_.AllWebs.Count}})\n" +
                        "					 $farm.sitesCount=$cdCnt\n" +
                        "				 }\n" +
                        "				 Catch\n" +
                        "				 {\n" +
                        "					$farm.exception += convertToString($_)+\";\"\n" +
                        "				 }\n" +
                        "				 \n" +
                        "				 $farm.diskSizeRequired = [Math]::round($temp.DiskSizeRequired/1MB,2)\n" +
                        "				 $farm.encodedFarmId = $temp.EncodedFarmId\n" +
                        "				 $farm.name = $temp.Name\n" +
                        "				 $farm.parent = $temp.Parent.Name\n" +
                        "				 $farm.persistedFileChunkSize = $temp.PersistedFileChunkSize\n" +
                        "				 \n" +
                        "				 $cdCnt=0;\n" +
                        "				 $temp.Products | ForEach-Object { $cdCnt+=1}\n" +
                        "				 $farm.productsCount = $cdCnt\n" +
                        "				 \n" +
                        "				 $farm.products = $temp.Products\n" +
                        "				 $farm.version = $temp.Version\n" +
                        "		}\n" +
                        "		Catch \n" +
                        "		{\n" +
                        "			$farm.exception += convertToString($_)+\";\"\n" +
                        "		}\n" +
                        "     $results+= ($farm)\n" +
                        " }\n" +
                        " $results";

                // Emits one row per web application, Central Administration included. The row
                // object is created before Try, so the Catch block always appends the error to the
                // current application's row. siteCollectionsCount adds up CurrentSiteCount over
                // the application's content databases. For example, databases holding 12 and 30
                // site collections give 42.
                case "WebApplications":
                    // sitesCount and listsCount are written as 0, and
                    // applicationPrincipalMaxRights and rightsMask as $null. Those columns are
                    // still present on each row but carry no value read from SharePoint.
                    // diskSizeRequired is in megabytes rounded to two decimals, the same
                    // conversion as in the Farms script. contentDbCount is the plain Count of the
                    // application's ContentDatabases collection.
                    return " if((Get-PSSnapin -Name Microsoft.SharePoint.PowerShell -ErrorAction SilentlyContinue) -eq $null)            \n" +
                        " {            \n" +
                        "       Add-PsSnapin Microsoft.SharePoint.PowerShell            \n" +
                        " }\n" +
                        " \n" +
                        " function convertToString($value)\n" +
                        " {\n" +
                        "	if($value -ne $null)\n" +
                        "	{\n" +
                        "		return $value.ToString();\n" +
                        "	}\n" +
                        "	return $null;\n" +
                        " }\n" +
                        " \n" +
                        " $results = @()\n" +
                        " \n" +
                        " $webapplications = Get-SPWebApplication -IncludeCentralAdministration \n" +
                        " foreach($temp in $webapplications)\n" +
                        " {\n" +
                        "     $webapplication = \"\" | Select id,farmID,farmName,displayName,applicationPool,version,uRL,isCentralAdministration,siteCollectionsCount,contentDbCount,sitesCount,listsCount,alertFlags,alertsEnabled,applicationPrincipalMaxRights,changeLogExpirationEnabled,changeLogRetentionPeriod,diskSizeRequired,documentConversionsEnabled,documentConversionsSchedule, maxFileSize, needsUpgrade, recycleBinCleanUpEnabled, recycleBinEnabled, recycleBinRetentionPeriod, rightsMask, status, unUsedSiteNotificationPeriod,unUsedSiteNotificationsBeforeDeleted,exception\n" +
                        "	 Try\n" +
                        "	 {\n" +
                        "		 $webapplication.id = $temp.ID.Guid\n" +
                        "		 $webapplication.farmID = $temp.Farm.ID.Guid\n" +
                        "		 $webapplication.farmName = $temp.Farm.Name\n" +
                        "		 $webapplication.displayName = $temp.DisplayName\n" +
                        "		 $webapplication.applicationPool = $temp.ApplicationPool.DisplayName\n" +
                        "		 $webapplication.version = $temp.Version\n" +
                        "		 $webapplication.uRL = $temp.Url\n" +
                        "		 $webapplication.isCentralAdministration = $temp.IsAdministrationWebApplication\n" +
                        "		 \n" +
                        "		 $webapplication.contentDbCount = $temp.ContentDatabases.Count\n" +
                        "		 \n" +
                        "		 $cnt=0;  \n" +
                        "		 $temp.ContentDatabases | ForEach-Object { $cnt+=$_.CurrentSiteCount  } \n" +
                        "		 $webapplication.siteCollectionsCount =  $cnt\n" +
                        "		 $webapplication.sitesCount = 0;\n" +
                        "		 $webapplication.listsCount = 0; \n" +
                        "		 $webapplication.alertFlags = $temp.AlertFlags\n" +
                        "		 $webapplication.alertsEnabled = $temp.AlertsEnabled\n" +
                        "		 $webapplication.applicationPrincipalMaxRights = $null\n" +
                        "		 $webapplication.changeLogExpirationEnabled = $temp.ChangeLogExpirationEnabled\n" +
                        "		 $webapplication.changeLogRetentionPeriod = $temp.ChangeLogRetentionPeriod\n" +
                        "		 $webapplication.diskSizeRequired = [Math]::round($temp.DiskSizeRequired/1MB,2)\n" +
                        "		 $webapplication.documentConversionsEnabled = $temp.DocumentConversionsEnabled\n" +
                        "		 $webapplication.documentConversionsSchedule = $temp.DocumentConversionsSchedule\n" +
                        "		 $webapplication.maxFileSize = $temp.MaximumFileSize\n" +
                        "		 $webapplication.needsUpgrade = $temp.NeedsUpgrade\n" +
                        "		 $webapplication.recycleBinCleanUpEnabled = $temp.RecycleBinCleanUpEnabled\n" +
                        "		 $webapplication.recycleBinEnabled = $temp.RecycleBinEnabled\n" +
                        "		 $webapplication.recycleBinRetentionPeriod = $temp.RecycleBinRetentionPeriod\n" +
                        "		 $webapplication.rightsMask = $null\n" +
                        "		 $webapplication.status = $temp.Status\n" +
                        "		 $webapplication.unUsedSiteNotificationPeriod = $temp.UnusedSiteNotificationPeriod\n" +
                        "		 $webapplication.unUsedSiteNotificationsBeforeDeleted = $temp.UnusedSiteNotificationsBeforeDeletion  \n" +
                        "	}\n" +
                        "	Catch\n" +
                        "	{\n" +
                        "		$webapplication.exception += convertToString($_)+\";\"\n" +
                        "	}\n" +
                        " 	$results+= ($webapplication )\n" +
                        " }\n" +
                        " $results";

                // Emits one row per content database from Get-SPContentDatabase.
                // siteCollectionsCount comes directly from the database's CurrentSiteCount, with
                // no enumeration of sites. failOverServer holds the literal text Nil when the
                // failover server has no name. A database without failover therefore shows Nil,
                // not an empty value.
                case "ContentDatabases":
                    // Unlike the previous two scripts, the row is created inside the outer Try.
                    // Assignments to Id and Parent still fill the id and parent properties,
                    // because PowerShell property access ignores case. sitesCount is set to 0
                    // before the nested Try that sums AllWebs.Count over the database's sites. The
                    // sum is assigned only after the loop ends, so a failure part way leaves 0
                    // rather than a partial count, and adds the error to exception.
                    return "if((Get-PSSnapin -Name Microsoft.SharePoint.PowerShell -ErrorAction SilentlyContinue) -eq $null)           \n" +
                        " {           \n" +
                        "       Add-PsSnapin Microsoft.SharePoint.PowerShell           \n" +
                        " }\n" +
                        " function convertToString($value)\n" +
                        " {\n" +
                        "	if($value -ne $null)\n" +
                        "	{\n" +
                        "		return $value.ToString();\n" +
                        "	}\n" +
                        "	return $null;\n" +
                        " }\n" +
                        " $results =@()\n" +
                        " $contentdatabases = Get-SPContentDatabase\n" +
                        " foreach($temp in $contentdatabases)\n" +
                        " {\n" +
                        "	Try{\n" +
                        "		 $contentdatabase = \"\" | Select id,farmId,farmName,webAppId,webAppName,displayName,version,status,server,failOverServer,diskSize,siteCollectionsCount,sitesCount,databaseConnectionString,legacyDatabaseConnectionString,maximumSiteCount,normalizedDataSource,Parent,warningSiteCount,exception;\n" +
                        "\n" +
                        "		 $contentdatabase.Id = $temp.ID.Guid\n" +
                        "		 $contentdatabase.farmId = $temp.Farm.ID.Guid\n" +
                        "		 $contentdatabase.farmName = $temp.Farm.Name\n" +
                        "		 $contentdatabase.webAppId = $temp.WebApplication.Id\n" +
                        "		 $contentdatabase.webAppName = $temp.WebApplication.Name\n" +
                        "		 $contentdatabase.displayName = $temp.DisplayName\n" +
                        "		 $contentdatabase.version = $temp.Version\n" +
                        "		 $contentdatabase.status = $temp.Status\n" +
                        "		 $contentdatabase.server = $temp.Server\n" +
                        "		 \n" +
                        "		 if( $temp.FailOverServer.Name -eq $null) \n" +
                        "		 {\n" +
                        "			 $contentdatabase.failOverServer = \"Nil\";\n" +
                        "		 }\n" +
                        "		 else\n" +
                        "		 {\n" +
                        "			 $contentdatabase.failOverServer = $temp.FailOverServer.Name;\n" +
                        "		 }\n" +
                        "\n" +
                        "		 $contentdatabase.diskSize = [Math]::round($temp.DiskSizeRequired/1MB,2)\n" +
                        "		 $contentdatabase.siteCollectionsCount = $temp.CurrentSiteCount\n" +
                        "		 $cnt=0;\n" +
                        "		 $contentdatabase.sitesCount = $cnt\n" +
                        "		 Try\n" +
                        "		 {\n" +
                        "			 $temp.Sites | ForEach-Object { $cnt+=$_.AllWebs.Count }\n" +
                        "			 $contentdatabase.sitesCount = $cnt ;\n" +
                        "		 }\n" +
                        "		 Catch\n" +
                        "		 {\n" +
                        "			$contentdatabase.exception += convertToString($_)+\";\"\n" +
                        "		 }\n" +
                        "		 $contentdatabase.databaseConnectionString = $temp.DatabaseConnectionString\n" +
                        "		 $contentdatabase.legacyDatabaseConnectionString = $temp.LegacyDatabaseConnectionString\n" +
                        "		 $contentdatabase.maximumSiteCount = $temp.MaximumSiteCount\n" +
                        "		 $contentdatabase.normalizedDataSource = $temp.NormalizedDataSource\n" +
                        "		 $contentdatabase.parent = $temp.Parent.DisplayName\n" +
                        "		 $contentdatabase.warningSiteCount = $temp.WarningSiteCount\n" +
                        "	}\n" +
                        "	Catch\n" +
                        "	{\n" +
                        "		$contentdatabase.exception += convertToString($_)+\";\"\n" +
                        "	}\n" +
                        "     $results += ($contentdatabase )\n" +
                        " }\n" +
                        " $results";


                // Emits one row per site collection with its farm, web application, content
                // database and site ids, URL and creation time. Convert-ToInt64 parses its
                // argument as a number and returns a DateTime with that many ticks. A timestamp
                // equal to $ignore, DateTime(0), means no date filter: every site up to the limit
                // is kept. Any other timestamp keeps only sites whose root web was created later.
                // The literal 0 written into the script yields DateTime(0), so the unfiltered
                // Get-SPSite call is the branch that runs.
                case "SiteCollectionsUrl":
                    // createdTime is RootWeb.Created as a tick count in text, so one second later
                    // in creation time adds 10,000,000 to the number. lastChangeToken is always
                    // $null. isAlive becomes $true only if every earlier assignment in the Try
                    // block succeeded. Otherwise it stays $null and the error text is in
                    // exception.
                    return " if((Get-PSSnapin -Name Microsoft.SharePoint.PowerShell -ErrorAction SilentlyContinue) -eq $null)            \n" +
                        "  {            \n" +
                        "        Add-PsSnapin Microsoft.SharePoint.PowerShell            \n" +
                        "  }\n" +
                        "  function Convert-ToInt64($ticksInString)\n" +
                        "  {\n" +
                        "      $ticks = [System.Convert]::ToDouble($ticksInString);\n" +
                        "      return new-object System.DateTime($ticks);\n" +
                        "  }\n" +
                        "  \n" +
                        "  function convertToString($value)\n" +
                        "  {\n" +
                        "	if($value -ne $null)\n" +
                        "	{\n" +
                        "		return $value.ToString();\n" +
                        "	}\n" +
                        "	return $null;\n" +
                        "  }\n" +
                        "  \n" +
                        "  $res = @()\n" +
                        "  $ignore = New-Object System.DateTime(0);\n" +
                        "  \n" +
                        "  $webapplications = Get-SPWebApplication -IncludeCentralAdministration;\n" +
                        "  $timeStamp = Convert-ToInt64(" + "0" + ");\n" +
                        "  if($ignore -eq $timeStamp)\n" +
                        "  {\n" +
                        "      $sites = $webapplications | Get-SPSite -Limit " + quoteForPowerShell(limit) + "\n" +
                        "  }\n" +
                        "  else\n" +
                        "  {\n" +
                        "      $sites = $webapplications | Get-SPSite -Limit " + quoteForPowerShell(limit) + " | Where-Object { $_.RootWeb.Created -gt $timeStamp }\n" +
                        "  }\n" +
                        "  foreach($temp in $sites)\n" +
                        "  {\n" +
                        "     $prop = \"\" | Select farmId, webAppId,contentDatabaseId,siteId,siteUrl,createdTime,lastChangeToken,isAlive,exception\n" +
                        "	  Try\n" +
                        "	  {\n" +
                        "		  $prop.farmId = $temp.WebApplication.Farm.Id\n" +
                        "		  $prop.webAppId = $temp.WebApplication.Id\n" +
                        "		  $prop.contentDatabaseId = $temp.ContentDatabase.Id\n" +
                        "		  $prop.siteId = $temp.Id\n" +
                        "		  $prop.siteUrl = $temp.Url\n" +
                        "		  $prop.createdTime = convertToString($temp.RootWeb.Created.Ticks)\n" +
                        "		  $prop.lastChangeToken = $null\n" +
                        "		  $prop.isAlive = $true\n" +
                        "	  }\n" +
                        "	  Catch\n" +
                        "	  {\n" +
                        "		$prop.exception += convertToString($_)+\";\"\n" +
                        "	  }\n" +
                        "      $res += ($prop)" +
                        "  }\n" +
                        "  $res";

                // Emits one row per site collection with its audit settings and change token. Site
                // selection works exactly as in the SiteCollectionsUrl script: the quoted limit
                // goes to Get-SPSite, and the timestamp built from 0 equals $ignore, so no
                // creation-date filter is applied. Errors are collected per row in exception,
                // separated by semicolons.
                case "SiteCollectionsAuditMask":
                    // auditEventMask reads value__, the integer underlying the AuditFlags enum
                    // value, so the column holds the combined flags as a number in text. For
                    // example, flags 1 and 4 together give 5. currentChangeToken is the token's
                    // ToString form, or $null when the site has no token.
                    return "if((Get-PSSnapin -Name Microsoft.SharePoint.PowerShell -ErrorAction SilentlyContinue) -eq $null)            \n" +
                        " {            \n" +
                        "       Add-PsSnapin Microsoft.SharePoint.PowerShell            \n" +
                        " }\n" +
                        " function Convert-ToInt64($ticksInString)\n" +
                        " {\n" +
                        "     $ticks = [System.Convert]::ToDouble($ticksInString);\n" +
                        "     return new-object System.DateTime($ticks);\n" +
                        " }\n" +
                        " \n" +
                        " function convertToString($value)\n" +
                        "  {\n" +
                        "	if($value -ne $null)\n" +
                        "	{\n" +
                        "		return $value.ToString();\n" +
                        "	}\n" +
                        "	return $null;\n" +
                        "  }\n" +
                        "  \n" +
                        " $res = @()\n" +
                        " $ignore = New-Object System.DateTime(0);\n" +
                        " \n" +
                        " $webapplications = Get-SPWebApplication -IncludeCentralAdministration;\n" +
                        " $timeStamp = Convert-ToInt64(" + "0" + ");\n" +
                        " if($ignore -eq $timeStamp)\n" +
                        " {\n" +
                        "     $sites = $webapplications | Get-SPSite -Limit " + quoteForPowerShell(limit) + "\n" +
                        " }\n" +
                        " else\n" +
                        " {\n" +
                        "     $sites = $webapplications | Get-SPSite -Limit " + quoteForPowerShell(limit) + " | Where-Object { $_.RootWeb.Created -gt $timeStamp }\n" +
                        " }\n" +
                        " foreach($temp in $sites)\n" +
                        " {\n" +
                        "     $prop = \"\" | Select farmId,siteId,siteUrl,auditEventMask,currentChangeToken,exception\n" +
                        "	 Try\n" +
                        "	 {\n" +
                        "		 $prop.farmId = $temp.WebApplication.Farm.Id\n" +
                        "		 $prop.siteId = $temp.Id \n" +
                        "		 $prop.siteUrl = $temp.Url\n" +
                        "		 $prop.auditEventMask = convertToString($temp.Audit.AuditFlags.value__)\n" +
                        "		 $prop.currentChangeToken = convertToString($temp.CurrentChangeToken) \n" +
                        "	 }\n" +
                        "	 Catch\n" +
                        "	 {\n" +
                        "		$prop.exception += convertToString($_)+\";\"\n" +
                        "	 }\n" +
                        "     $res += ($prop)\n" +
                        " }\n" +
                        " $res";
                // Emits one row per site collection in the farm. -Limit All lifts Get-SPSite's
                // default cap on the number of returned sites. This script has no Try/Catch and
                // its rows have no exception column, so errors are not collected per row.
                case "SiteCollections":
                    // convertToMilliseconds converts a date to UTC and returns whole milliseconds
                    // since 1970-01-01 UTC. For example, 1970-01-02 00:00 UTC gives 86,400,000.
                    // Lists from all webs of the collection are counted in two groups: listsCount
                    // counts non-hidden lists whose BaseType is not DocumentLibrary, and
                    // docLibsCount counts non-hidden document libraries. A hidden list is in
                    // neither count. reqDesignerVersion is the fixed text Nil and isOnPremise the
                    // fixed text True.
                    return "if((Get-PSSnapin -Name Microsoft.SharePoint.PowerShell -ErrorAction SilentlyContinue) -eq $null)            \n" +
                        "{            \n" +
                        "      Add-PsSnapin Microsoft.SharePoint.PowerShell            \n" +
                        "}\n" +
                        "function convertToMilliseconds($date) \n" +
                        "{ \n" +
                        "     $dateOrigin = New-Object System.DateTime(1970,1,1,0,0,0,0,[System.DateTimeKind]::Utc); \n" +
                        "     $diff = $date.ToUniversalTime() - $dateOrigin; \n" +
                        "     return [long]$diff.TotalMilliseconds; \n" +
                        "}\n\n" +
                        "$results =@()\n" +
                        "$sitecollections = Get-SPSite -Limit All\n" +
                        "foreach($temp in $sitecollections)\n" +
                        "{\n" +
                        "    $sitecollection = \"\" | Select siteCollectionId,contentDatabaseId,webApplicationId,farmId,owner,title,createdDateTime,url,sitesCount,listsCount,docLibsCount,storageSize,isReadOnly,reqDesignerVersion,isOnPremise;\n\n" +
                        "    $sitecollection.siteCollectionId = $temp.Id\n" +
                        "    $sitecollection.contentDatabaseId = $temp.ContentDatabase.Id\n" +
                        "    $sitecollection.webApplicationId = $temp.WebApplication.Id\n" +
                        "    $sitecollection.farmId = $temp.WebApplication.Farm.Id\n" +
                        "    $sitecollection.Owner = $temp.Owner.DisplayName\n" +
                        "    $sitecollection.title = $temp.RootWeb.Title\n" +
                        "    $sitecollection.createdDateTime = convertToMilliseconds($temp.RootWeb.Created)\n" +
                        "    $sitecollection.url = $temp.Url\n" +
                        "    $sitecollection.sitesCount = ($temp.AllWebs).Count\n" +
                        "    $lists = $temp.AllWebs | Select -ExpandProperty Lists \n" +
                        "    $cnt=0; $cnt+=($lists| Where { $_.BaseType -ne \"DocumentLibrary\" -and -not $_.hidden}).Count \n" +
                        "    $sitecollection.listsCount = $cnt \n" +
                        "    $cnt=0; $cnt+=($lists| Where { $_.BaseType -eq \"DocumentLibrary\" -and -not $_.hidden}).Count \n" +
                        "    $sitecollection.docLibsCount = $cnt \n" +
                        "    $sitecollection.storageSize = $temp.Usage.Storage\n" +
                        "    $sitecollection.isReadOnly = $temp.ReadOnly\n" +
                        "    $sitecollection.reqDesignerVersion = \"Nil\"\n" +
                        "    $sitecollection.isOnPremise = \"True\"\n" +
                        "\n" +
                        "    $results += ($sitecollection )\n" +
                        "}\n" +
                        "$results ";

                // Emits one row per web. Every site collection is piped to Get-SPWeb -Limit All,
                // so webs at all depths are included. Column names here use underscores, unlike
                // the camelCase names of the other scripts. No Try/Catch guards the loop and rows
                // have no exception column.
                case "Sites":
                    // Created and LastItemModifiedDate become Unix milliseconds through
                    // convertToMilliseconds. sites_count is Webs.Count, which holds only the web's
                    // direct child webs. List and library counts cover only this web's own Lists,
                    // using the same hidden and DocumentLibrary rules as the SiteCollections
                    // script. enable_minimal_download is the fixed text False, and is_onpremise is
                    // the fixed text True. The lower-case title and url reads still work because
                    // PowerShell property names ignore case.
                    return "if((Get-PSSnapin -Name Microsoft.SharePoint.PowerShell -ErrorAction SilentlyContinue) -eq $null)            \n" +
                        "{            \n" +
                        "      Add-PsSnapin Microsoft.SharePoint.PowerShell            \n" +
                        "}\n" +
                        "\n" +
                        "function convertToMilliseconds($date) \n" +
                        "{ \n" +
                        "     $dateOrigin = New-Object System.DateTime(1970,1,1,0,0,0,0,[System.DateTimeKind]::Utc); \n" +
                        "     $diff = $date.ToUniversalTime() - $dateOrigin; \n" +
                        "     return [long]$diff.TotalMilliseconds; \n" +
                        "}\n" +
                        "\n" +
                        "$results = @()\n" +
                        "\n" +
                        "$sites = Get-SPSite -Limit All\n" +
                        "$websites = $sites | Get-SPWeb -Limit All\n" +
                        "foreach($temp in $websites)\n" +
                        "{\n" +
                        "    $web = \"\" | Select site_id,site_collection_id,content_database_id,web_application_id,farm_id,parent_site_id,url,title,created_date_and_time,last_item_modified_date,description,sites_count,lists_count,document_libraries_count,fields_count,site_groups_count,site_users_count,recycle_bin_count,parent_web,parent_web_url,current_user_title,current_user_id,has_unique_role_assignments,is_quick_launch_enabled,is_recycle_bin_enabled,is_syndication_enabled,enable_minimal_download,is_ui_ver_config_enabled,ui_version,custom_master_url,master_url,server_relative_url,root_folder_url,language_lcid,configuration_id,is_onpremise" +
                        "\n" +
                        "    $web.site_id=$temp.Id\n" +
                        "$web.site_collection_id=$temp.Site.Id\n" +
                        "$web.content_database_id=$temp.Site.ContentDatabase.Id\n" +
                        "$web.web_application_id=$temp.Site.WebApplication.Id\n" +
                        "$web.farm_id=$temp.Site.WebApplication.Farm.Id\n" +
                        "$web.parent_site_id=$temp.ParentWebId\n" +
                        "$web.url=$temp.Url\n" +
                        "$web.title=$temp.title\n" +
                        "$web.created_date_and_time=convertToMilliseconds($temp.Created)\n" +
                        "$web.last_item_modified_date=convertToMilliseconds($temp.LastItemModifiedDate)\n" +
                        "$web.description=$temp.Description\n" +
                        "$web.sites_count=$temp.Webs.Count\n" +
                        "$lists = $temp | Select -ExpandProperty Lists \n" +
                        "$cnt=0; $cnt+=($lists| Where { $_.BaseType -ne \"DocumentLibrary\" -and -not $_.hidden}).Count \n" +
                        "$web.lists_count= $cnt \n" +
                        "$cnt=0; $cnt+=($lists| Where { $_.BaseType -eq \"DocumentLibrary\" -and -not $_.hidden}).Count \n" +
                        "$web.document_libraries_count= $cnt \n" +
                        "$web.fields_count= $temp.Fields.Count\n" +
                        "$web.site_groups_count= $temp.SiteGroups.Count\n" +
                        "$web.site_users_count= $temp.SiteUsers.Count\n" +
                        "$web.recycle_bin_count= $temp.RecycleBin.Count\n" +
                        "$web.parent_web=$temp.ParentWeb.Title\n" +
                        "$web.parent_web_url=$temp.ParentWeb.url\n" +
                        "$web.current_user_title=$temp.Currentuser.Title\n" +
                        "$web.current_user_id=$temp.CurrentUser.Id\n" +
                        "$web.has_unique_role_assignments=$temp.HasUniqueRoleAssignments\n" +
                        "$web.is_quick_launch_enabled=$temp.QuickLaunchEnabled\n" +
                        "$web.is_recycle_bin_enabled=$temp.RecycleBinEnabled\n" +
                        "$web.is_syndication_enabled=$temp.SyndicationEnabled\n" +
                        "$web.enable_minimal_download=\"False\"\n" +
                        "$web.is_ui_ver_config_enabled=$temp.UIVersionConfigurationEnabled\n" +
                        "$web.ui_version=$temp.UIVersion\n" +
                        "$web.custom_master_url=$temp.CustomMasterUrl\n" +
                        "$web.master_url=$temp.MasterUrl\n" +
                        "$web.server_relative_url=$temp.ServerRelativeUrl\n" +
                        "$web.root_folder_url=$temp.RootFolder.ServerRelativeUrl\n" +
                        "$web.language_lcid=$temp.Language\n" +
                        "$web.configuration_id=$temp.Configuration\n" +
                        "$web.is_onpremise=\"True\"\n" +
                        "\n" +
                        "        $results += $web\n" +
                        "}\n" +
                        "$results";
                // Reached for null and for every name not listed above. The null return tells the
                // caller that no script exists for that table.
                default:
                    return null;
            }
        }
    }
}
