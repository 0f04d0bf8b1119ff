/*
 * Plain row types that carry SharePoint data between the collectors and the callers, with no logic
 * of their own. Every value sits in a public auto-property with a lower-case name. Some types also
 * have setX methods that only assign the matching property, so setting a value either way gives
 * the same object. Most SharePoint rows repeat the same context fields (site Guid,
 * contentDatabaseId, webApplicationId, farmId as strings, isOnPremise), which match the parameters
 * that the update helpers receive.
 */
using System;
namespace SPMP
{
	public partial class SPManagerPlus : SPMP
	{
		/// <summary>
		/// Outcome of one management operation on a site. occured is a double and operationId a
		/// long. The setter names differ in casing (setobjectType, setoperationId next to
		/// setSiteUrl), so any lookup by name must use them exactly as written.
		/// </summary>
		public class ManagementActionResult
		{
			public string siteUrl { get; set; }
			public string userName { get; set; }
			public string objectType { get; set; }
			public long operationId { get; set; }
			public double occured { get; set; }
			public string status { get; set; }
			public string details { get; set; }

			public void setSiteUrl(string siteUrl) { this.siteUrl = siteUrl; }
			public void setUserName(string userName) { this.userName = userName; }
			public void setobjectType(string objectType) { this.objectType = objectType; }
			public void setoperationId(long operationId) { this.operationId = operationId; }
			public void setOccured(double occured) { this.occured = occured; }
			public void setStatus(string status) { this.status = status; }
			public void setDetails(string details) { this.details = details; }
		}

		/// <summary>
		/// Permission entry for one object. isInherited marks whether the permission comes from a
		/// parent, givenBy holds its source, and permissions is a single string. Setter casing
		/// varies here too (setobjectUrl, setgivenBy, setpermissions).
		/// </summary>
		public class SPMPCheckPermission
		{
			public string objectType { get; set; }
			public string objectUrl { get; set; }
			public long operationId { get; set; }
			public string siteUrl { get; set; }
			public string siteName { get; set; }
			public string objectTitle { get; set; }
			public bool isInherited { get; set; }
			public string givenBy { get; set; }
			public string permissions { get; set; }

			public void setobjectType(string objectType) { this.objectType = objectType; }
			public void setobjectUrl(string objectUrl) { this.objectUrl = objectUrl; }
			public void setOperationId(long operationId) { this.operationId = operationId; }
			public void setSiteUrl(string siteUrl) { this.siteUrl = siteUrl; }
			public void setSiteName(string siteName) { this.siteName = siteName; }
			public void setobjectTitle(string objectTitle) { this.objectTitle = objectTitle; }
			public void setIsInherited(bool isInherited) { this.isInherited = isInherited; }
			public void setgivenBy(string givenBy) { this.givenBy = givenBy; }
			public void setpermissions(string permissions) { this.permissions = permissions; }
		}

		/// <summary>
		/// One member of a SharePoint group, with an int user ID and the URL of the site collection
		/// it was read from.
		/// </summary>
		public class SharePointGroupUsers
		{
			public string loginName { get; set; }
			public int userId { get; set; }
			public string name { get; set; }
			public string email { get; set; }
			public string userType { get; set; }
			public string siteCollectionUrl { get; set; }

			public void setLoginName(string loginName) { this.loginName = loginName; }
			public void setUserId(int userId) { this.userId = userId; }
			public void setName(string name) { this.name = name; }
			public void setEmail(string email) { this.email = email; }
			public void setUserType(string userType) { this.userType = userType; }
			public void setSiteCollectionUrl(string siteCollectionUrl) { this.siteCollectionUrl = siteCollectionUrl; }
		}

		/// <summary>
		/// Web entry keyed by Guid, with both its own URL and its site collection's URL plus an
		/// isInherited flag.
		/// </summary>
		public class NonInheritingWebs
		{
			public Guid id { get; set; }
			public string siteCollectionUrl { get; set; }
			public string siteUrl { get; set; }
			public string siteName { get; set; }
			public bool isInherited { get; set; }

			public void setId(Guid id) { this.id = id; }
			public void setSiteCollectionUrl(string siteCollectionUrl) { this.siteCollectionUrl = siteCollectionUrl; }
			public void setSiteUrl(string siteUrl) { this.siteUrl = siteUrl; }
			public void setSiteName(string siteName) { this.siteName = siteName; }
			public void setIsInherited(bool isInherited) { this.isInherited = isInherited; }
		}

		/// <summary>
		/// Result entry of a people search. isSharePointGroup sets SharePoint groups apart from
		/// other principals, whose kind is held as text in principalType.
		/// </summary>
		public class SPMPPeoplePicker
		{
			public int id { get; set; }
			public string displayName { get; set; }
			public string loginName { get; set; }
			public string email { get; set; }
			public string principalType { get; set; }
			public string siteUrl { get; set; }
			public string siteName { get; set; }
			public bool isSharePointGroup { get; set; }

			public void setId(int id) { this.id = id; }
			public void setDisplayName(string displayName) { this.displayName = displayName; }
			public void setLoginName(string loginName) { this.loginName = loginName; }
			public void setEmail(string email) { this.email = email; }
			public void setprincipalType(string principalType) { this.principalType = principalType; }
			public void setSiteUrl(string siteUrl) { this.siteUrl = siteUrl; }
			public void setSiteName(string siteName) { this.siteName = siteName; }
			public void setIsSharePointGroup(bool isSharePointGroup) { this.isSharePointGroup = isSharePointGroup; }
		}

		/// <summary>
		/// Permission entry for one user on one object. id and siteId are Guids, and the user's
		/// permissions are held as a single encoded string in userPermissionEncoding.
		/// </summary>
		public class SPMPUserPermissions
		{
			public Guid id { get; set; }
			public string title { get; set; }
			public Guid siteId { get; set; }
			public string contentDatabaseId { get; set; }
			public string webApplicationId { get; set; }
			public string farmId { get; set; }
			public string userLoginName { get; set; }
			public string userTitle { get; set; }
			public string userPermissionEncoding { get; set; }
			public bool isOnPremise { get; set; }
			public string url { get; set; }

			public void setId(Guid id) { this.id = id; }
			public void setTitle(string title) { this.title = title; }
			public void setsiteId(Guid siteId) { this.siteId = siteId; }
			public void setContentDatabaseId(string contentDatabaseId) { this.contentDatabaseId = contentDatabaseId; }
			public void setWebApplicationId(string webApplicationId) { this.webApplicationId = webApplicationId; }
			public void setFarmId(string farmId) { this.farmId = farmId; }
			public void setUserLoginName(string userLoginName) { this.userLoginName = userLoginName; }
			public void setUserTitle(string userTitle) { this.userTitle = userTitle; }
			public void setUserPermissionEncoding(string userPermissionEncoding) { this.userPermissionEncoding = userPermissionEncoding; }
			public void setOnPremise(bool isOnPremise) { this.isOnPremise = isOnPremise; }
			public void setUrl(string url) { this.url = url; }
		}

		/// <summary>
		/// Site collection row. createdDateAndTime is a double, storageSize a long, and the web,
		/// list and library counts are ints.
		/// </summary>
		public class SPMPSite
		{
			public Guid id { get; set; }
			public string contentDatabaseId { get; set; }
			public string webApplicationId { get; set; }
			public string farmId { get; set; }
			public string owner { get; set; }
			public string title { get; set; }
			public double createdDateAndTime { get; set; }
			public string url { get; set; }
			public int websCount { get; set; }
			public int listsCount { get; set; }
			public int documentLibrariesCount { get; set; }
			public long storageSize { get; set; }
			public bool isReadOnly { get; set; }
			public string requiredDesignerVersion { get; set; }
			public bool isOnPremise { get; set; }
		}

		/// <summary>
		/// Web row. It has both siteId and siteCollectionId as Guids, and the parent is given three
		/// ways: parentSiteId as a Guid, parentWeb and parentWebUrl as strings. Dates are doubles,
		/// and the counts, uiVersion, languageLcid and configurationId are ints.
		/// </summary>
		public class SPMPWeb
		{
			public Guid siteId { get; set; }
			public Guid siteCollectionId { get; set; }
			public string contentDatabaseId { get; set; }
			public string webApplicationId { get; set; }
			public string farmId { get; set; }
			public Guid parentSiteId { get; set; }
			public string url { get; set; }
			public string title { get; set; }
			public double createdDateAndTime { get; set; }
			public double lastItemModifiedDate { get; set; }
			public string description { get; set; }
			public int sitesCount { get; set; }
			public int listsCount { get; set; }
			public int documentLibrariesCount { get; set; }
			public int fieldsCount { get; set; }
			public int siteGroupsCount { get; set; }
			public int siteUsersCount { get; set; }
			public int recycleBinCount { get; set; }
			public string parentWeb { get; set; }
			public string parentWebUrl { get; set; }
			public string currentUserTitle { get; set; }
			public int currentUserId { get; set; }
			public bool hasUniqueRoleAssignments { get; set; }
			public bool isQuickLaunchEnabled { get; set; }
			public bool isRecycleBinEnabled { get; set; }
			public bool isSyndicationEnabled { get; set; }
			public bool enableMinimalDownload { get; set; }
			public bool isUiVerConfigEnabled { get; set; }
			public int uiVersion { get; set; }
			public string customMasterUrl { get; set; }
			public string masterUrl { get; set; }
			public string serverRelativeUrl { get; set; }
			public string rootFolderUrl { get; set; }
			public int languageLcid { get; set; }
			public int configurationId { get; set; }
			public bool isOnPremise { get; set; }
		}

		/// <summary>
		/// Carries the same three counts as SPMPSite (webs, lists, document libraries) without the
		/// rest of the site row.
		/// </summary>
		public class SiteCountHelper
		{
			public int websCount { get; set; }
			public int listsCount { get; set; }
			public int documentLibrariesCount { get; set; }
		}

		/// <summary>
		/// Role definition row. permissions and roleTypeKind are stored as strings, and order is an
		/// int.
		/// </summary>
		public class SPMPRoleDefinition
		{
			public int id { get; set; }
			public Guid siteId { get; set; }
			public string contentDatabaseId { get; set; }
			public string webApplicationId { get; set; }
			public string farmId { get; set; }
			public string name { get; set; }
			public string description { get; set; }
			public string permissions { get; set; }
			public string roleTypeKind { get; set; }
			public bool hidden { get; set; }
			public int order { get; set; }
			public bool isOnPremise { get; set; }
		}

		/// <summary>
		/// Assignment of roles to one member on one web. All role definition names sit in the
		/// single roleDefinitions string.
		/// </summary>
		public class SPMPRoleAssignment
		{
			public Guid webId { get; set; }
			public Guid siteId { get; set; }
			public string contentDatabaseId { get; set; }
			public string webApplicationId { get; set; }
			public string farmId { get; set; }
			public string webTitle { get; set; }
			public string webUrl { get; set; }
			public int memberId { get; set; }
			public string memberTitle { get; set; }
			public string memberLoginName { get; set; }
			public string memberPrincipalType { get; set; }
			public string roleDefinitions { get; set; }
			public bool isOnPremise { get; set; }
		}

		/// <summary>
		/// Permission of one member on one document, identified by document, list, web and site
		/// Guids, with role definitions as one string.
		/// </summary>
		public class SPMPDocumentPermissions
		{
			public Guid documentId { get; set; }
			public Guid listId { get; set; }
			public Guid webId { get; set; }
			public Guid siteId { get; set; }
			public string farmId { get; set; }
			public int memberId { get; set; }
			public string memberTitle { get; set; }
			public string memberLoginName { get; set; }
			public string principalType { get; set; }
			public string roleDefinitions { get; set; }
			public bool isOnPremise { get; set; }
		}

		/// <summary>
		/// Its property names match the siteId and webApplicationId fields that
		/// getDeletedSiteCollectionsScript emits, but here they are Guids whereas the script writes
		/// them as strings.
		/// </summary>
		public class DeletedSiteCollection
		{
			public Guid siteId { get; set; }
			public Guid webApplicationId { get; set; }
		}
	}
}
