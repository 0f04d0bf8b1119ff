/*
 * Copies or removes one principal's permissions across SharePoint sites, lists and list items
 * through the client object model. Every outcome is written as a ManagementActionResult row into a
 * list that the caller passes in. movePermissions is the entry point: it opens a ClientContext,
 * resolves the source principal, hands the top web and then each subweb to movePermissionsHelper,
 * and can also move group membership. The per-object methods share one pattern: load the role
 * assignments whose member Id matches, execute, and read the first match's role definition
 * bindings. Copy adds those bindings for a second principal; move strips them. Exceptions are
 * caught per object and recorded as "Failed" rows, so processing continues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security;
using Microsoft.SharePoint.Client;
using System.Collections.ObjectModel;
using Microsoft.SharePoint.Client.UserProfiles;
using System.Security.Principal;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.IO;
using System.Web.Script.Serialization;


namespace SPMP
{
    public partial class SPManagerPlus:SPMP
    {
		/// <summary>
		/// Works on every item that has unique role assignments, at any folder depth. For each one
		/// it finds objUser1's role assignment and adds the same role definition bindings for
		/// objUser2. The rows are reported under objUser2's login name.
		/// </summary>
		public static void copyPermssionForListItems(ClientContext context, List list, Web web, string serverUrl, Principal objUser1, Boolean isSharePointGroup1, Principal objUser2, Boolean isSharePointGroup2, String version, List<ManagementActionResult> managementActionResult, long operationId)
		{
			// Used only when loading the items fails, which produces a single "List Item
			// Collection" failure row.
			ManagementActionResult result = new ManagementActionResult();
			StringBuilder message = new StringBuilder();
			log_mgmt("copying permission for ListItems");
			string weburl = serverUrl + web.ServerRelativeUrl;
			try
			{
				
				CamlQuery query = new CamlQuery();
				// RecursiveAll returns items inside subfolders and the folder items themselves, so
				// folders with unique permissions also get their own row.
				query.ViewXml = "<View Scope='RecursiveAll' />";
				// The filter keeps only items with unique role assignments, since inheriting items
				// take theirs from the parent. Include fetches the properties used below in the
				// same round trip.
				var itemcol = context.LoadQuery(list.GetItems(query).Where(items => items.HasUniqueRoleAssignments == true).Include(i => i.File, i => i.DisplayName, i => i.ContentType, i => i.ParentList));
				context.ExecuteQuery();
				foreach (var item in itemcol)
				{
					StringBuilder messageForListItem = new StringBuilder();
					string roleDefinitionsAppended = "";
					log_mgmt("inside foreach for listItem: " + item.DisplayName);
					ManagementActionResult manageListItemResult = new ManagementActionResult();
					// Each item has its own try, so a failing item adds a Failed row and the loop
					// moves on to the next item.
					try
					{
						manageListItemResult.setSiteUrl(weburl);
						manageListItemResult.setUserName(objUser2.LoginName);
						manageListItemResult.setoperationId(operationId);
						manageListItemResult.setOccured(getCurrentTime());
						// In a document library, items whose content type group is "Document
						// Content Types" count as Document and every other item counts as Folder.
						// Items outside document libraries count as "List item".
						if (item.ParentList.BaseType == BaseType.DocumentLibrary)
						{
							if (item.ContentType.Group.Equals("Document Content Types"))
							{
								manageListItemResult.setobjectType("Document");
							}
							else
							{
								manageListItemResult.setobjectType("Folder");
							}

						}
						else
						{
							manageListItemResult.setobjectType("List item");
						}
						// Matches on member Id only. When several assignments match,
						// FirstOrDefault below takes the first.
						var roleAssignments = context.LoadQuery(item.RoleAssignments.Where(roleAssg => (roleAssg.Member.Id == objUser1.Id)));
						context.ExecuteQuery();
						// This is a placeholder collection. If nothing matches, the item still
						// gets a Success row, and its details start with an empty role text.
						RoleDefinitionBindingCollection roleDefinitions = new RoleDefinitionBindingCollection(context);
						if (roleAssignments.ToList().Count != 0)
						{
							roleDefinitions = roleAssignments.FirstOrDefault().RoleDefinitionBindings;
							// Add is queued with objUser1's binding collection. The following Load
							// and ExecuteQuery send the addition and fetch the binding names in
							// one batch.
							item.RoleAssignments.Add(objUser2, roleDefinitions);
							context.Load(roleDefinitions);
							context.ExecuteQuery();
							// Turns the loaded bindings into the leading text of the details
							// message.
							roleDefinitionsAppended = getRoleDefinitionsAppended(roleDefinitions);
						}
						messageForListItem.Append(roleDefinitionsAppended);
						messageForListItem.Append("  permissions copied to ListItem ");
						messageForListItem.Append(item.DisplayName.ToString());
						messageForListItem.Append(" from ");
						messageForListItem.Append(objUser1.LoginName);
						messageForListItem.Append(" sucessfully.");
						manageListItemResult.setStatus("Success");
						manageListItemResult.setDetails(messageForListItem.ToString());
						managementActionResult.Add(manageListItemResult);
					}
					catch (Exception e)
					{
						manageListItemResult.setStatus("Failed");
						manageListItemResult.setDetails(e.Message);
						managementActionResult.Add(manageListItemResult);
						log_mgmt("copyPermissionTo ListItem Exception: " + e.Message + "stack trace:" + e.StackTrace);
					}

				}


			}
			catch (Exception e)
			{
				// Only the item query itself can land here. The URL comes from context.Url, not
				// the web URL, and no user name is set.
				result.setSiteUrl(context.Url);
				result.setoperationId(operationId);
				result.setOccured(getCurrentTime());
				result.setobjectType("List Item Collection");
				result.setStatus("Failed");
				result.setDetails("Failed to load items in List " + list.Title + " error: " + e.Message);
				managementActionResult.Add(result);
				log_mgmt("copyPermissionsForList ExceptionForWeb \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
			}
		}

	/// <summary>
	/// Returns the row list boxed as object. An exception outside the per-object handlers adds one
	/// "Site Collection" Failed row and returns every row collected so far.
	/// </summary>
	public static object movePermissions(String siteUrl, String userName, String password, String version, Boolean isServerSide, String user1, Boolean isSharePointGroup1, Boolean isCascadeToSubsite, Boolean isCascadeToList, Boolean isCascadeToListItem, Boolean isCopyGroupMems, long operationId)
	{
		log_mgmt("in movePermissions");
		List<ManagementActionResult> managementActionResult = new List<ManagementActionResult>();
		bool isOnPremise = true;
		try
		{
		// The on-premise result is passed to getClientContext along with the credentials.
		isOnPremise = checkIsOnPremise(version);
		ClientContext context = getClientContext(siteUrl, userName, password, isServerSide, isOnPremise);
		Web web = context.Web;
		Site oSite = context.Site;
		context.Load(web);
		context.Load(oSite);
		// Web and Site are loaded first so that their properties can be read by the calls below.
		context.ExecuteQuery();
		string serverUrl = new Uri(siteUrl).GetLeftPart(UriPartial.Authority);
		// The principal is resolved once and reused for the top web and every subweb.
		Principal objUser1 = getObjUser(context, user1, isSharePointGroup1,version);
		// The top web is passed with true here. Subwebs below are passed with false.
		movePermissionsHelper(context, web, version, objUser1, isSharePointGroup1, isCascadeToSubsite, isCascadeToList, isCascadeToListItem, true, serverUrl,managementActionResult, operationId);
		// Membership is moved only when it is requested and the source principal is not a
		// SharePoint group.
		if (isCopyGroupMems && (!isSharePointGroup1))
		{
			moveGroupMembership(context, web, version, objUser1, serverUrl, managementActionResult, operationId);
		}
			// Subwebs are enumerated only when at least one cascade flag is set. The flags
			// themselves are passed unchanged to movePermissionsHelper.
			if(isCascadeToSubsite ||  isCascadeToList || isCascadeToListItem)
			{
			// Each web is requested with Id, Title, ServerRelativeUrl and
			// HasUniqueRoleAssignments. The collection is filled by the ExecuteQuery that follows.
			var webcol = oSite.myAllWebsExcludeSite(w => w.Id, w => w.Title, w => w.ServerRelativeUrl, w => w.HasUniqueRoleAssignments);
			context.ExecuteQuery();
			foreach (Web subweb in webcol)
			{
				movePermissionsHelper(context, subweb, version, objUser1, isSharePointGroup1,isCascadeToSubsite, isCascadeToList, isCascadeToListItem, false, serverUrl, managementActionResult, operationId);
			}
			}
		}catch (Exception e)
		{
			// Sets the public fields directly through an object initializer instead of the setter
			// methods.
			managementActionResult.Add(new ManagementActionResult { siteUrl = siteUrl, userName = user1, objectType = "Site Collection", operationId = operationId, occured = getCurrentTime(), status = "Failed", details = e.Message });
			log_mgmt("movePermissions Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
			return managementActionResult;
		}
		return managementActionResult;
	}

	/// <summary>
	/// Strips every role definition binding from objUser1's role assignment on the web. The removed
	/// binding names are recorded in the row. With no matching assignment it still reports Success.
	/// </summary>
	public static void movePermissionsForWeb(ClientContext context, Web web, String version, Principal objUser1, Boolean isSharepointGroup1, Boolean isTopSite, String serverUrl, List<ManagementActionResult> managementActionResult, long operationId)
	{

		ManagementActionResult result = new ManagementActionResult();
		StringBuilder message = new StringBuilder();
		string weburl = serverUrl + web.ServerRelativeUrl;
		string roleDefinitionsAppended = "";
		log_mgmt("moving permission for web:" + weburl);
		try
		{
			result.setSiteUrl(weburl);
			result.setUserName(objUser1.LoginName);
			result.setobjectType("Site");
			result.setoperationId(operationId);
			result.setOccured(getCurrentTime());
			log_mgmt("principals received");
			log_mgmt("id1:" + objUser1.Id + "  " + objUser1.LoginName);
			// Looks up objUser1's role assignment by member Id. This needs a separate round trip
			// before the bindings can be read.
			var roleAssignments = context.LoadQuery(web.RoleAssignments.Where(roleAssg => (roleAssg.Member.Id == objUser1.Id)));
			context.ExecuteQuery();
			log_mgmt("role assignments query executed");
			RoleDefinitionBindingCollection roleDefinitions = new RoleDefinitionBindingCollection(context);
			if (roleAssignments.ToList().Count != 0)
			{
				roleDefinitions = roleAssignments.FirstOrDefault().RoleDefinitionBindings;
				// The bindings must be loaded before RemoveAll, or their names would be gone from
				// the report.
				context.Load(roleDefinitions);
				context.ExecuteQuery();
				roleDefinitionsAppended = getRoleDefinitionsAppended(roleDefinitions);
				RoleAssignment ra = roleAssignments.FirstOrDefault();
				// RemoveAll and Update empty the assignment's bindings. The web update is sent in
				// the same ExecuteQuery batch.
				ra.RoleDefinitionBindings.RemoveAll();
				ra.Update();
				web.Update();
				context.ExecuteQuery();
			}
			log_mgmt("permissions removed");
			message.Append(roleDefinitionsAppended);
			message.Append("  permissions moved from ");
			message.Append(objUser1.LoginName);
			message.Append(" successfully.");
			result.setStatus("Success");
			result.setDetails(message.ToString());
			managementActionResult.Add(result);
		}
		catch (Exception e)
		{
			result.setStatus("Failed");
			result.setDetails(e.Message);
			managementActionResult.Add(result);
			log_mgmt("movePermissionsForWeb ExceptionForWeb \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
		}


	}

	/// <summary>
	/// Does what movePermissionsForWeb does, but for one list, and puts the list title in the
	/// success message.
	/// </summary>
	public static void movePermssionForList(ClientContext context, List list, Web web, String serverUrl, Principal objUser1, Boolean isSharePointGroup1, String version, List<ManagementActionResult> managementActionResult, long operationId)
	{
		ManagementActionResult result = new ManagementActionResult();
		StringBuilder message = new StringBuilder();
		log_mgmt("moving permission for List");
		string weburl = serverUrl + web.ServerRelativeUrl;
		string roleDefinitionsAppended = "";
		try
		{
			result.setSiteUrl(weburl);
			result.setUserName(objUser1.LoginName);
			result.setobjectType("List");
			result.setoperationId(operationId);
			result.setOccured(getCurrentTime());
			// Reads the list's own role assignments. An inheriting list can return assignments it
			// got from its parent, and removing them acts on that list.
			var roleAssignments = context.LoadQuery(list.RoleAssignments.Where(roleAssg => (roleAssg.Member.Id == objUser1.Id)));
			context.ExecuteQuery();
			RoleDefinitionBindingCollection roleDefinitions = new RoleDefinitionBindingCollection(context);
			if (roleAssignments.ToList().Count != 0)
			{
				roleDefinitions = roleAssignments.FirstOrDefault().RoleDefinitionBindings;
				context.Load(roleDefinitions);
				context.ExecuteQuery();
				roleDefinitionsAppended = getRoleDefinitionsAppended(roleDefinitions);
				RoleAssignment ra = roleAssignments.FirstOrDefault();
				// The bindings were already loaded above, so the message shows what was removed.
				// The single ExecuteQuery then commits the RemoveAll, the role assignment update
				// and the list update.
				ra.RoleDefinitionBindings.RemoveAll();
				ra.Update();
				list.Update();
				context.ExecuteQuery();

			}
			message.Append(roleDefinitionsAppended);
			message.Append("  permissions moved from List ");
			message.Append(list.Title.ToString());
			message.Append(" sucessfully.");
			result.setStatus("Success");
			result.setDetails(message.ToString());
			managementActionResult.Add(result);
		}
		catch (Exception e)
		{
			result.setStatus("Failed");
			result.setDetails(e.Message);
			managementActionResult.Add(result);
			log_mgmt("movePermissionsForList ExceptionForWeb \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
		}
	}

	/// <summary>
	/// Walks the same item set as copyPermssionForListItems, but strips objUser1's bindings on each
	/// item instead of granting them to another principal. Rows are reported under objUser1.
	/// </summary>
	public static void movePermssionForListItems(ClientContext context, List list, Web web, String serverUrl, Principal objUser1, Boolean isSharePointGroup1, String version, List<ManagementActionResult> managementActionResult, long operationId)
	{
		ManagementActionResult result = new ManagementActionResult();
		StringBuilder message = new StringBuilder();
		string weburl = serverUrl + web.ServerRelativeUrl;

		log_mgmt("moving permission for List");
		try
		{
			CamlQuery query = new CamlQuery();
			query.ViewXml = "<View Scope='RecursiveAll' />";
			// Only items with unique role assignments are fetched, so items that inherit are never
			// changed here.
			var itemcol = context.LoadQuery(list.GetItems(query).Where(items => items.HasUniqueRoleAssignments == true).Include(i => i.File, i => i.DisplayName, i => i.ContentType, i => i.ParentList));
			context.ExecuteQuery();
			foreach (var item in itemcol)
			{
				StringBuilder messageForListItem = new StringBuilder();
				string roleDefinitionsAppended = "";
				ManagementActionResult manageListItemResult = new ManagementActionResult();
				try
				{
					manageListItemResult.setSiteUrl(weburl);
					manageListItemResult.setUserName(objUser1.LoginName);
					manageListItemResult.setoperationId(operationId);
					manageListItemResult.setOccured(getCurrentTime());
					// Uses the same Document, Folder and "List item" classification as the copy
					// path.
					if (item.ParentList.BaseType == BaseType.DocumentLibrary)
					{
						if (item.ContentType.Group.Equals("Document Content Types"))
						{
							manageListItemResult.setobjectType("Document");
						}
						else
						{
							manageListItemResult.setobjectType("Folder");
						}

					}
					else
					{
						manageListItemResult.setobjectType("List item");
					}
					var roleAssignments = context.LoadQuery(item.RoleAssignments.Where(roleAssg => (roleAssg.Member.Id == objUser1.Id)));
					context.ExecuteQuery();
					RoleDefinitionBindingCollection roleDefinitions = new RoleDefinitionBindingCollection(context);
					// With no matching assignment nothing is removed, and the row is still marked
					// Success.
					if (roleAssignments.ToList().Count != 0)
					{
						roleDefinitions = roleAssignments.FirstOrDefault().RoleDefinitionBindings;
						context.Load(roleDefinitions);
						context.ExecuteQuery();
						roleDefinitionsAppended = getRoleDefinitionsAppended(roleDefinitions);
						RoleAssignment ra = roleAssignments.FirstOrDefault();
						// The names are captured first, then the bindings are cleared and the item
						// updated. One ExecuteQuery commits both.
						ra.RoleDefinitionBindings.RemoveAll();
						ra.Update();
						item.Update();
						context.ExecuteQuery();
					}
					messageForListItem.Append(roleDefinitionsAppended);
					messageForListItem.Append("  permissions moved from ListItem ");
					messageForListItem.Append(item.DisplayName.ToString());
					messageForListItem.Append(" sucessfully.");
					manageListItemResult.setStatus("Success");
					manageListItemResult.setDetails(messageForListItem.ToString());
					managementActionResult.Add(manageListItemResult);
				}
				catch (Exception e)
				{
					manageListItemResult.setStatus("Failed");
					manageListItemResult.setDetails(e.Message);
					managementActionResult.Add(manageListItemResult);
					log_mgmt("movePermissionTo ListItem Exception: " + e.Message + "stack trace:" + e.StackTrace);
				}

			}


		}
		catch (Exception e)
		{
			// Reached only if fetching the list's items fails. A single collection-level failure
			// row is added, and no item rows are created.
			result.setSiteUrl(context.Url);
			result.setoperationId(operationId);
			result.setOccured(getCurrentTime());
			result.setobjectType("List Item Collection");
			result.setStatus("Failed");
			result.setDetails("Failed to load items in List " + list.Title + " error: " + e.Message);
			managementActionResult.Add(result);
			log_mgmt("copyPermissionsForList ExceptionForWeb \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
		}
	}

    }
}
