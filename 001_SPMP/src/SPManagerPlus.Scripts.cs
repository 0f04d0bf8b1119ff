/*
 * Builds PowerShell script text that runs on a SharePoint server. Each builder starts with
 * snapInAndHelpers and then loops over SharePoint objects. For every object it fills one property
 * bag, adds it to $results and writes $results at the end. Failures inside an item's Try block are
 * stored in that item's exception field, so the other items are still collected. Caller strings go
 * through quoteForPowerShell, while int and long arguments are concatenated directly. Two builders
 * take getScriptFor output and patch it with literal Replace calls, so they depend on the exact
 * text getScriptFor emits.
 */
using System;

namespace SPMP
{
    public partial class SPManagerPlus : SPMP
    {
        /// <summary>
        /// Shared prelude that every builder here puts first, because the later code calls its two
        /// functions and appends to $results. The snap-in is added only when Get-PSSnapin does not
        /// find it already loaded. convertToString turns $null into $null instead of failing on
        /// ToString. convertToMilliseconds converts a date to UTC and returns whole milliseconds
        /// since 1970-01-01 UTC, so 1970-01-01T00:00:01Z gives 1000. $results starts as an empty
        /// array, so a loop with no items still writes an empty result.
        /// </summary>
        private const string snapInAndHelpers = "if((Get-PSSnapin -Name Microsoft.SharePoint.PowerShell -ErrorAction SilentlyContinue) -eq $null)            \n" +
            "{            \n" +
            "      Add-PsSnapin Microsoft.SharePoint.PowerShell            \n" +
            "}\n" +
            "function convertToString($value)\n" +
            "{\n" +
            "	if($value -ne $null)\n" +
            "	{\n" +
            "		return $value.ToString();\n" +
            "	}\n" +
            "	return $null;\n" +
            "}\n" +
            "function convertToMilliseconds($date) \n" +
            "{ \n" +
            "     $dateOrigin = New-Object System.DateTime(1970,1,1,0,0,0,0,[System.DateTimeKind]::Utc); \n" +
            "     $diff = $date.ToUniversalTime() - $dateOrigin; \n" +
            "     return [long]$diff.TotalMilliseconds; \n" +
            "}\n" +
            "$results = @()\n";

        /// <summary>
        /// Reuses the SiteCollectionsUrl script and swaps the literal text Convert-ToInt64(0) for
        /// the quoted tick value; if that exact text is absent, Replace leaves the script as it is.
        /// When limit equals "All" in any letter case, nothing is appended. Any other value, for
        /// example "50", appends " | Select-Object -First " plus the quoted 50 to the very end of
        /// the script text, so it applies to the script's final pipeline.
        /// </summary>
        public static string getCreatedSiteCollectionScript(string createdTimeTicks, string limit)
        {
            return getScriptFor("SiteCollectionsUrl", null, null, "All", null)
                .Replace("Convert-ToInt64(0)", "Convert-ToInt64(" + quoteForPowerShell(createdTimeTicks) + ")")
                + (String.Equals(limit, "All", StringComparison.OrdinalIgnoreCase) ? "" : " | Select-Object -First " + quoteForPowerShell(limit));
        }

        /// <summary>
        /// Produces one row per entry that Get-SPDeletedSite returns. SiteId and WebApplicationId
        /// are turned into strings, so the GUIDs come back as text. An error message is appended to
        /// the exception field with a trailing semicolon, so several errors stay separable.
        /// </summary>
        public static string getDeletedSiteCollectionsScript()
        {
            return snapInAndHelpers +
                "foreach($temp in Get-SPDeletedSite)\n" +
                "{\n" +
                "    $deletedsite = \"\" | Select siteId,webApplicationId,exception\n" +
                "    Try\n" +
                "    {\n" +
                "        $deletedsite.siteId = convertToString($temp.SiteId)\n" +
                "        $deletedsite.webApplicationId = convertToString($temp.WebApplicationId)\n" +
                "    }\n" +
                "    Catch\n" +
                "    {\n" +
                "        $deletedsite.exception += convertToString($_)+\";\"\n" +
                "    }\n" +
                "    $results += ($deletedsite)\n" +
                "}\n" +
                "$results";
        }

        /// <summary>
        /// Narrows the all-sites script to one site collection by replacing the site enumeration
        /// with Get-SPSite -Identity and the quoted URL. Two spellings of the enumeration are
        /// replaced because either may appear in the getScriptFor text. If neither spelling
        /// matches, the returned script still enumerates every site.
        /// </summary>
        public static string getSingleSiteCollectionScriptFor(string siteUrl, string baseTableToFill)
        {
            string site = "Get-SPSite -Identity " + quoteForPowerShell(siteUrl);
            return getScriptFor(baseTableToFill, null, siteUrl, "All", null)
                .Replace("$webapplications | Get-SPSite -Limit 'All'", site).Replace("Get-SPSite -Limit All", site);
        }

        /// <summary>
        /// Reads audit entries of one site collection from a start time up to now. An empty or null
        /// startTime makes the script start initialAuditNeededFor days before the current UTC time;
        /// with 7, that is seven days back. Any other value is parsed by DateTime.Parse on the
        /// server. auditEventsRestricted is a comma-separated list, trimmed per item, of events to
        /// skip. Each item is matched against both the event name and its numeric value, so "View,
        /// 3" skips View events and events whose code is 3. occurred holds epoch milliseconds, and
        /// timestamp holds the same instant in the sortable 's' format.
        /// </summary>
        public static string getAuditScript(string siteUrl, string startTime, int initialAuditNeededFor, string auditEventsRestricted)
        {
            return snapInAndHelpers +
                "$site = Get-SPSite -Identity " + quoteForPowerShell(siteUrl) + "\n" +
                "$startTime = " + quoteForPowerShell(startTime) + "\n" +
                "if([string]::IsNullOrEmpty($startTime))\n" +
                "{\n" +
                "    $start = [System.DateTime]::UtcNow.AddDays(-" + initialAuditNeededFor + ")\n" +
                "}\n" +
                "else\n" +
                "{\n" +
                "    $start = [System.DateTime]::Parse($startTime)\n" +
                "}\n" +
                "$restricted = " + quoteForPowerShell(auditEventsRestricted) + " -split ',' | ForEach-Object { $_.Trim() }\n" +
                "$query = New-Object Microsoft.SharePoint.SPAuditQuery($site)\n" +
                "$query.SetRangeStart($start)\n" +
                "foreach($temp in $site.Audit.GetEntries($query))\n" +
                "{\n" +
                "    if($restricted -contains $temp.Event.ToString() -or $restricted -contains ([int]$temp.Event).ToString())\n" +
                "    {\n" +
                "        continue\n" +
                "    }\n" +
                "    $entry = \"\" | Select siteId,itemId,itemType,userId,docLocation,locationType,occurred,event,eventSource,sourceName,eventData,machineName,machineIP,timestamp,exception\n" +
                "    Try\n" +
                "    {\n" +
                "        $entry.siteId = $temp.SiteId\n" +
                "        $entry.itemId = $temp.ItemId\n" +
                "        $entry.itemType = $temp.ItemType\n" +
                "        $entry.userId = $temp.UserId\n" +
                "        $entry.docLocation = $temp.DocLocation\n" +
                "        $entry.locationType = $temp.LocationType\n" +
                "        $entry.occurred = convertToMilliseconds($temp.Occurred)\n" +
                "        $entry.event = convertToString($temp.Event)\n" +
                "        $entry.eventSource = $temp.EventSource\n" +
                "        $entry.sourceName = $temp.SourceName\n" +
                "        $entry.eventData = $temp.EventData\n" +
                "        $entry.machineName = $temp.MachineName\n" +
                "        $entry.machineIP = $temp.MachineIP\n" +
                "        $entry.timestamp = $temp.Occurred.ToString('s')\n" +
                "    }\n" +
                "    Catch\n" +
                "    {\n" +
                "        $entry.exception += convertToString($_)+\";\"\n" +
                "    }\n" +
                "    $results += ($entry)\n" +
                "}\n" +
                "$results";
        }

        /// <summary>
        /// The date passed to the analytics calls is built server-side from year, month and day, in
        /// that order. The date column, however, is written from dateAsMillis exactly as given and
        /// is not derived from those numbers, so the caller must keep the two consistent. Day and
        /// month hit counts and unique-user counts come from the rollup analytics data for the
        /// site's ID. If one call throws, the later fields stay empty and the error goes to the
        /// exception field.
        /// </summary>
        public static string getAnalyticsScript(string baseTableToFill, string siteUrl, int day, int month, int year, long dateAsMillis)
        {
            return snapInAndHelpers +
                "$date = New-Object System.DateTime(" + year + "," + month + "," + day + ")\n" +
                "$searchApp = Get-SPEnterpriseSearchServiceApplication\n" +
                "foreach($temp in Get-SPSite -Identity " + quoteForPowerShell(siteUrl) + ")\n" +
                "{\n" +
                "    $analytics = \"\" | Select siteId,siteUrl,date,hitCountForDay,uniqueUsersForDay,hitCountForMonth,uniqueUsersForMonth,exception\n" +
                "    Try\n" +
                "    {\n" +
                "        $data = $searchApp.GetRollupAnalyticsItemData(1,[System.Guid]::Empty,$temp.ID,[System.Guid]::Empty)\n" +
                "        $analytics.siteId = $temp.Id\n" +
                "        $analytics.siteUrl = $temp.Url\n" +
                "        $analytics.date = " + dateAsMillis + "\n" +
                "        $analytics.hitCountForDay = $data.GetHitCountForDay($date)\n" +
                "        $analytics.uniqueUsersForDay = $data.GetUniqueUsersCountForDay($date)\n" +
                "        $analytics.hitCountForMonth = $data.GetHitCountForMonth($date)\n" +
                "        $analytics.uniqueUsersForMonth = $data.GetUniqueUsersCountForMonth($date)\n" +
                "    }\n" +
                "    Catch\n" +
                "    {\n" +
                "        $analytics.exception += convertToString($_)+\";\"\n" +
                "    }\n" +
                "    $results += ($analytics)\n" +
                "}\n" +
                "$results";
        }

        /// <summary>
        /// Writes one row for each query in the search report of the site for the given date. limit
        /// is passed as the last argument of GetSearchReport. When the report is empty, the site
        /// adds no rows at all, not even an error row. As in getAnalyticsScript, the date column
        /// comes from dateAsMillis rather than from $date.
        /// </summary>
        public static string getSharePointSearchScript(string baseTableToFill, string siteUrl, int day, int month, int year, long dateAsMillis, int limit)
        {
            return snapInAndHelpers +
                "$date = New-Object System.DateTime(" + year + "," + month + "," + day + ")\n" +
                "$searchApp = Get-SPEnterpriseSearchServiceApplication\n" +
                "foreach($site in Get-SPSite -Identity " + quoteForPowerShell(siteUrl) + ")\n" +
                "{\n" +
                "    foreach($temp in $searchApp.GetSearchReport(1,[System.Guid]::Empty,$site.ID,$date,$true," + limit + "))\n" +
                "    {\n" +
                "        $search = \"\" | Select siteId,siteUrl,date,query,queryCount,exception\n" +
                "        Try\n" +
                "        {\n" +
                "            $search.siteId = $site.Id\n" +
                "            $search.siteUrl = $site.Url\n" +
                "            $search.date = " + dateAsMillis + "\n" +
                "            $search.query = $temp.Query\n" +
                "            $search.queryCount = $temp.Count\n" +
                "        }\n" +
                "        Catch\n" +
                "        {\n" +
                "            $search.exception += convertToString($_)+\";\"\n" +
                "        }\n" +
                "        $results += ($search)\n" +
                "    }\n" +
                "}\n" +
                "$results";
        }
    }
}
