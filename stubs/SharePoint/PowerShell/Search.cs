// Stand-in for SharePoint's search service application (Microsoft.Office.Server.Search): usage analytics
// (hits and unique users per day) and search query reports over the stand-in's world.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Server.Search.Analytics;
using SharePointWorld;

namespace Microsoft.Office.Server.Search.Administration
{
    /// <summary>
    /// Answers usage and top-query requests from the world's site collections, which are looked up
    /// by id.
    /// </summary>
    public class SearchServiceApplication
    {
        private readonly World world = World.Current;

        private SiteCollection site(Guid siteId) => world.AllSites().First(s => s.Id == siteId);

        /// <summary>
        /// This stub ignores eventType, tenantId and scopeId and returns all of the site's usage
        /// days.
        /// </summary>
        public AnalyticsItemData GetRollupAnalyticsItemData(int eventType, Guid tenantId, Guid siteId, Guid scopeId)
        {
            return new AnalyticsItemData(site(siteId).Usage);
        }

        /// <summary>The top queries of the site collection on the day (or in the month) of startDate, most frequent first.</summary>
        public List<QueryReportRow> GetSearchReport(int reportType, Guid tenantId, Guid siteId, DateTime startDate, bool isDayQuery, int maxRows)
        {
            return site(siteId).SearchQueries.Where(q => q.Date.Year == startDate.Year && q.Date.Month == startDate.Month && (!isDayQuery || q.Date.Day == startDate.Day))
                .GroupBy(q => q.Query).Select(g => new QueryReportRow { Query = g.Key, Count = g.Sum(q => q.Count) })
                .OrderByDescending(r => r.Count).Take(maxRows).ToList();
        }
    }
}

namespace Microsoft.Office.Server.Search.Analytics
{
    public class AnalyticsItemData
    {
        private readonly List<UsageDay> days;

        internal AnalyticsItemData(List<UsageDay> days)
        {
            this.days = days;
        }

        private IEnumerable<UsageDay> month(DateTime d) => days.Where(u => u.Date.Year == d.Year && u.Date.Month == d.Month);

        public int GetHitCountForDay(DateTime day) => month(day).Where(u => u.Date.Day == day.Day).Sum(u => u.Hits);
        public int GetUniqueUsersCountForDay(DateTime day) => month(day).Where(u => u.Date.Day == day.Day).Sum(u => u.UniqueUsers);
        public int GetHitCountForMonth(DateTime day) => month(day).Sum(u => u.Hits);
        public int GetUniqueUsersCountForMonth(DateTime day) => month(day).Select(u => u.UniqueUsers).DefaultIfEmpty().Max();
    }

    public class QueryReportRow
    {
        public string Query { get; set; }
        public int Count { get; set; }
    }
}
