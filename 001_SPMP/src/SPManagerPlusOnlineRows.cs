/*
 * Plain data types, one for a site collection's identifiers, creation time and change tokens, one
 * for a user profile's names, email and personal URL.
 */
using System;
namespace SPMP
{
	public partial class SPManagerPlus : SPMP
	{
		/// <summary>
		/// createdTime and both change tokens are strings, so any conversion to dates or token
		/// objects happens in the code that fills or reads this type.
		/// </summary>
		public class SPMPSiteCollectionUrl
		{
			public string farmId { get; set; }
			public string webAppId { get; set; }
			public string contentDatabaseId { get; set; }
			public Guid siteId { get; set; }
			public string siteUrl { get; set; }
			public string createdTime { get; set; }
			public string lastChangeToken { get; set; }
			public bool isAlive { get; set; }
			public string currentChangeToken { get; set; }
		}

		public class ODBUserProfile
		{
			public string accountName { get; set; }
			public string displayName { get; set; }
			public string email { get; set; }
			public string personalUrl { get; set; }
		}
	}
}
