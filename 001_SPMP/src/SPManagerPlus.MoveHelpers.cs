/*
 * Moves a principal's permissions and group memberships. movePermissionsHelper gives
 * permissionsWalk the cascade flags, isTopSite and three callbacks: one for the web, one for each
 * list and one for a list's items. Each callback closes over the same principal, version, server
 * URL, results list and operation id. moveGroupMembership hands its work to copyGroupMembership.
 * Both methods catch every exception and only log it through log_mgmt, so a failure never reaches
 * the caller.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Client;

namespace SPMP
{
    public partial class SPManagerPlus : SPMP
    {
        public static void movePermissionsHelper(ClientContext context, Web web, string version, Principal objUser1, bool isSharePointGroup1,
            bool isCascadeToSubsite, bool isCascadeToList, bool isCascadeToListItem, bool isTopSite, string serverUrl, List<ManagementActionResult> results, long operationId)
        {
            try
            {
                permissionsWalk(context, web, isCascadeToSubsite, isCascadeToList, isCascadeToListItem, isTopSite,
                    () => movePermissionsForWeb(context, web, version, objUser1, isSharePointGroup1, isTopSite, serverUrl, results, operationId),
                    list => movePermssionForList(context, list, web, serverUrl, objUser1, isSharePointGroup1, version, results, operationId),
                    list => movePermssionForListItems(context, list, web, serverUrl, objUser1, isSharePointGroup1, version, results, operationId));
            }
            catch (Exception e)
            {
                log_mgmt("movePermissionsHelper Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
            }
        }

        public static void moveGroupMembership(ClientContext context, Web web, string version, Principal objUser1, string serverUrl, List<ManagementActionResult> results, long operationId)
        {
            try
            {
                // null is passed as copyGroupMembership's second Principal argument. It is the
                // only argument this call does not take from its own parameters.
                copyGroupMembership(context, web, version, objUser1, null, serverUrl, results, operationId);
            }
            catch (Exception e)
            {
                log_mgmt("moveGroupMembership Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
            }
        }
    }
}
