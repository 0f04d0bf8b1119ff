/*
 * Declares plain data records nested in SPManagerPlus that describe SharePoint lists, groups and
 * users. Each is a flat set of public auto-properties with no logic. Each full record places its
 * item among web, site, content database, web application and farm identifiers and carries an
 * isOnPremise flag. Each matching Deleted record keeps only the identifiers that name the removed
 * item. With public getters, public setters and the implicit parameterless constructor, every type
 * can be built or read by property name by a serializer such as JavaScriptSerializer.
 */
using System;
using System.Management.Automation;
using System.Security;
using System.Web.Script.Serialization;
using System.Web;
namespace SPMP
{
	public partial class SPManagerPlus : SPMP
	{
		/// <summary>
		/// Describes one list and the web, site, database, web application and farm that hold it;
		/// the site and web ids are Guids, while the database, web application and farm ids are
		/// kept as strings.
		/// </summary>
		public class SPMPList
		{
			public Guid id { get; set; }
			public Guid parentWebId { get; set; }
			public Guid siteId { get; set; }
			public string contentDatabaseId { get; set; }
			public string webApplicationId { get; set; }
			public string farmId { get; set; }
			public string title { get; set; }
			public string url { get; set; }
			public string baseType { get; set; }
			/// <summary>
			/// The three date fields are doubles, not DateTime, so producer and consumer must agree
			/// on the numeric date form; nothing here converts them.
			/// </summary>
			public double created { get; set; }
			public double lastItemDeletedDate { get; set; }
			public double lastItemModifiedDate { get; set; }
			public int itemCount { get; set; }
			public int fieldsCount { get; set; }
			public int minorVersionLimit { get; set; }
			public int majorWithMinorVersionsLimit { get; set; }
			public string description { get; set; }
			public string rootFolderName { get; set; }
			public string parentWebTitle { get; set; }
			public string parentWebUrl { get; set; }
			public string imageUrl { get; set; }
			public string documentTemplateUrl { get; set; }
			public bool hasUniqueRoleAssignments { get; set; }
			public bool isHidden { get; set; }
			public bool isIRMEnabled { get; set; }
			public bool isIRMExpire { get; set; }
			public bool isIRMReject { get; set; }
			public bool isApplicationList { get; set; }
			public bool isCatalog { get; set; }
			public bool isPrivate { get; set; }
			public bool isSiteAssetsLibrary { get; set; }
			public bool isAttachmentsEnabled { get; set; }
			public bool isVersioningEnabled { get; set; }
			public bool isFolderCreationEnabled { get; set; }
			public bool isMinorVersionsEnabled { get; set; }
			public bool isListModerationEnabled { get; set; }
			public bool isOnPremise { get; set; }

		}

		/// <summary>
		/// Only the keys listId, webId, siteId and farmId remain, so a consumer can match this
		/// record to an earlier SPMPList by those fields.
		/// </summary>
		public class SPMPDeletedList
		{
			public Guid listId { get; set; }
			public Guid webId { get; set; }
			public Guid siteId { get; set; }
			public string farmId { get; set; }
		}

		public class SPMPGroup
		{
			public int groupId { get; set; }
			public Guid webId { get; set; }
			public Guid siteId { get; set; }
			public string contentDatabaseId { get; set; }
			public string webApplicationId { get; set; }
			public string farmId { get; set; }
			public string webTitle { get; set; }
			public string webUrl { get; set; }
			public string description { get; set; }
			public string title { get; set; }
			public string loginName { get; set; }
			public string ownerTitle { get; set; }
			public int usersCount { get; set; }
			/// <summary>
			/// Members are held as one string beside the separate usersCount, and nothing here
			/// keeps the two consistent.
			/// </summary>
			public string groupMembers { get; set; }
			public bool isHiddenInUI { get; set; }
			public bool canMembersEditMemberShip { get; set; }
			public bool doesRequestToJoinLeaveAllowed { get; set; }
			public bool isAutoAcceptOfRequestToJoinLeaveEnabled { get; set; }
			public bool canCurrentUserEditMemberShip { get; set; }
			public bool canCurrentUserManageGroup { get; set; }
			public bool canCurrentUserViewMemberShip { get; set; }
			public bool areMembersAloneAllowedToViewMembership { get; set; }
			public bool isOnPremise { get; set; }
		}

		public class SPMPDeletedGroup
		{
			public int groupId { get; set; }
			public Guid webId { get; set; }
			public Guid siteId { get; set; }
			public string farmId { get; set; }
		}

		public class SPMPUser
		{
			public int userId { get; set; }
			public Guid webId { get; set; }
			public Guid siteId { get; set; }
			public string contentDatabaseId { get; set; }
			public string webApplicationId { get; set; }
			public string farmId { get; set; }
			public string webTitle { get; set; }
			public string webUrl { get; set; }
			public string email { get; set; }
			public string loginName { get; set; }
			public string title { get; set; }
			public int groupsCount { get; set; }
			/// <summary>
			/// As with group members, the groups are one string, and groupsCount is set on its own
			/// rather than derived from it.
			/// </summary>
			public string groups { get; set; }
			public bool isSiteAdmin { get; set; }
			public bool isHiddenInUI { get; set; }
			public bool isOnPremise { get; set; }

		}

		/// <summary>
		/// Unlike the deleted list and group records, a deleted user carries no web id, so it is
		/// keyed by userId, siteId and farmId alone.
		/// </summary>
		public class SPMPDeletedUser
		{
			public int userId { get; set; }
			public Guid siteId { get; set; }
			public string farmId { get; set; }
		}

		/// <summary>
		/// Holds a fuller user profile than SPMPUser, adding account name, active and deleted
		/// state, audit fields and a permission mask kept as a string.
		/// </summary>
		public class SiteUsersInformation
		{
			public int userId { get; set; }
			public Guid webId{get;set;}
			public Guid siteId{get;set;}
			public string contentDatabaseId{get;set;}
			public string webApplicationId{get;set;}
			public string farmId{get;set;}
			public string webTitle{get;set;}
			public string webUrl{get;set;}
			public string userName{get;set;}
			public string userAccount{get;set;}
			public string email{get;set;}
			public string about{get;set;}
			public bool isSiteAdmin{get;set;}
			public bool isActive{get;set;}
			public bool isDeleted{get;set;}
			/// <summary>
			/// As in SPMPList, created and lastModifiedDate are doubles rather than DateTime
			/// values.
			/// </summary>
			public double created{get;set;}
			public double lastModifiedDate{get;set;}
			public string createdBy{get;set;}
			public string modifiedBy{get;set;}
			public Guid guid {get;set;}
			public string permissionMask{get;set;}
			public string absoluteUrl {get; set;}
			public bool isOnPremise { get; set; }

		}
	}

}
