/*
 * Forwards calls by reflection to a type loaded from a separate assembly, and turns what comes
 * back into strings, numbers, flags or line-per-record text files. Each wrapper takes its own name
 * from MethodBase.GetCurrentMethod and builds a Type array and an argument array in the same
 * order. It resolves the type through getAssemblyType and then calls invokeMethodAdapter, which
 * looks up the public method with that name and parameter list and invokes it. List results from
 * sync and management calls are flattened by fileWrite or fileWriteToMgmtDir into one line per
 * element under ../temp or ../temp/mgmt. Failures are written through log or log_mgmt to a per-day
 * file under ../logs, and value-returning wrappers then fall back to null, false or -1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace SPMPAdapter
{
    public class Adapter
    {
        /// <summary>
        /// Relative to the process's working directory, not to this assembly's location.
        /// Path.Combine inserts the platform's separator. Every wrapper hands this to
        /// getAssemblyType again on each call, so there is no cached Type to invalidate.
        /// </summary>
        private static string assemblyPath = Path.Combine("sub", "SPMP.dll");
        /// <summary>
        /// Holds a namespace-qualified type name, which Assembly.GetType must match exactly, case
        /// included. A mismatch yields a null Type, and every reflected call then fails inside
        /// invokeMethodAdapter and is logged there.
        /// </summary>
        private static string nameSpace = "SPMP.SPManagerPlus";

        /// <summary>
        /// Appends one timestamped entry to the daily spmp log. It is used for sync, connection and
        /// lookup calls, and by invokeMethodAdapter for every reflected failure.
        /// </summary>
        public static void log(string message)
        {
            StreamWriter swLog = null;
            try
            {
                // The yyyy-MM-dd stamp comes from local time, so a new file starts at local
                // midnight and all entries of one day accumulate in the same file.
                string logFileName = "sharepoint_spmp_" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt";
                // AppendText creates the file when it is absent and appends otherwise. The ../logs
                // directory is resolved against the working directory and must already exist, or
                // the exception falls to the catch below.
                swLog = File.AppendText(@"../logs/" + logFileName);
                // Each entry is the local timestamp in the current culture's default format, a
                // colon, then the message. The message is not escaped, so exception text with
                // embedded newlines spans several physical lines.
                swLog.WriteLine(DateTime.Now + ":" + message);
            }
            catch (Exception e)
            {
                // Logging failures are not rethrown; they only reach the console. This is what
                // lets every wrapper call log from inside its own catch block without a second
                // try.
                Console.WriteLine(e.Message);
            }
            finally
            {
                // Closing in finally releases the file handle even when WriteLine fails, so the
                // next call can reopen the same day's file. The null check covers the case where
                // AppendText itself threw.
                if (swLog != null)
                    swLog.Close();
            }

        }

        /// <summary>
        /// Same scheme as log, but it writes to the sharepoint_mgmt_ daily file. The permission,
        /// group and auditing wrappers use it, so their entry markers and failures are kept apart
        /// from the sync and connection entries.
        /// </summary>
        public static void log_mgmt(string message)
        {
            StreamWriter swLog = null;
            try
            {
                string logFileName = "sharepoint_mgmt_" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt";
                swLog = File.AppendText(@"../logs/" + logFileName);
                swLog.WriteLine(DateTime.Now + ":" + message);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                if (swLog != null)
                    swLog.Close();
            }

        }

        /// <summary>
        /// Writes one separator-joined line per element of a list result to
        /// ../temp/&lt;baseTableToFill&gt;.txt. It returns true once the loop finishes, and false
        /// when obj is null or anything outside the per-row handling throws. Rows whose field count
        /// does not match the property count are dropped rather than failing the whole file.
        /// </summary>
        public static bool fileWrite(object obj, string baseTableToFill, string columnSeparator)
        {
            StreamWriter swDataFillFile = null;
            try
            {
                // A null result creates no file and falls through to return false, which
                // syncingSharePointDataOnPremise passes back to its own caller.
                if (obj != null)
                {
                    // A result that is not an IList throws InvalidCastException here. The outer
                    // catch logs it and false is returned before any file is created.
                    IList resultList = (IList)obj;

                    string spoTextFile = baseTableToFill + ".txt";
                    // CreateText replaces any existing file of that name, so each call rewrites
                    // the table file from scratch. An empty list leaves an empty file and still
                    // returns true.
                    swDataFillFile = File.CreateText(@"../temp/" + spoTextFile);

                    PropertyInfo[] resultProperties = null;
                    int propertyCount = 0;

                    foreach (object result in resultList)
                    {
                        // Property metadata is read from the first element only and reused for
                        // every later element, so the column set and order follow the first
                        // element's type. propertyCount fixes how many fields a valid row must
                        // have. A null first element makes GetType throw outside the per-row try,
                        // ending the whole write through the outer catch.
                        if (resultProperties == null)
                        {
                            resultProperties = result.GetType().GetProperties();
                            propertyCount = resultProperties.Length;
                        }

                        StringBuilder input = new StringBuilder();

                        // Failures while building or checking a single row are caught here, so the
                        // remaining elements are still written.
                        try
                        {
                            foreach (PropertyInfo prop in resultProperties)
                            {
                                object sValue = null;
                                // A property that cannot be read is logged and leaves sValue null.
                                // That includes a later element of a different type than the
                                // first, or a null later element. The row then gets an empty field
                                // in that position and keeps its column count.
                                try
                                {
                                    sValue = prop.GetValue(result, null);
                                }
                                catch (Exception e)
                                {
                                    Adapter.log("fileWrite Adapter  obj " + obj + " table " + baseTableToFill + " Exception " + e);
                                }

                                // Null values concatenate as empty strings. A separator follows
                                // every value, so three values a, b, c with separator | build
                                // a|b|c|.
                                input.Append(sValue + columnSeparator);


                            }

                            // Embedded line breaks become spaces so each element stays on one
                            // physical line of the output file. CR and LF are replaced separately,
                            // so a CRLF pair turns into two spaces.
                            input.Replace("\n", " ");
                            input.Replace("\r", " ");
                            // Drops the final character, which removes the trailing separator when
                            // the separator is one character: a|b|c| becomes a|b|c. An element
                            // with no public properties leaves an empty builder, so a length of -1
                            // throws and the inner catch skips that row.
                            string record = input.ToString(0, input.Length - 1);

                            if (record != null)
                            {

                                // Splitting the finished record on the separator counts its
                                // fields. a|b|c gives 3 and is written when there are 3
                                // properties. A value containing the separator, such as x|y, adds
                                // a field, so the row is skipped instead of shifting the later
                                // columns.
                                string[] words = record.Split(new string[] { columnSeparator }, StringSplitOptions.None);
                                if (propertyCount > 0 && propertyCount == words.Length)
                                {
                                    swDataFillFile.WriteLine(record);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Adapter.log("fileWrite Adapter properties " + e);
                        }

                    }
                    // Reached once every element has been processed, whether or not each row was
                    // written. true therefore means the file was produced, not that every element
                    // made it in.
                    return true;
                }

            }
            catch (Exception e)
            {
                // Catches any exception outside the per-row handling, such as a bad cast, a null
                // first element or a missing ../temp directory. The full exception text is logged
                // and the method returns false.
                Adapter.log("In fileWrite Adapter : " + e);
            }
            finally
            {
                // Closing here flushes the rows written so far, so a failure partway through still
                // leaves the earlier rows on disk.
                if (swDataFillFile != null)
                    swDataFillFile.Close();
            }
            return false;
        }

        /// <summary>
        /// Management-side variant of fileWrite that writes to ../temp/mgmt and returns nothing. It
        /// has no per-row or per-property error handling and no field-count check. Each element's
        /// own type supplies its properties, so elements of different types can produce rows of
        /// different widths.
        /// </summary>
        public static void fileWriteToMgmtDir(object obj, string baseTableToFill, string columnSeparator)
        {
            StreamWriter swDataFillFile = null;
            try
            {
                if (obj != null)
                {
                    IList resultList = (IList)obj;

                    string spoTextFile = baseTableToFill + ".txt";
                    // Overwrites any earlier file of the same name. With a null obj the branch is
                    // skipped and no file is created at all.
                    swDataFillFile = File.CreateText(@"../temp/mgmt/" + spoTextFile);

                    foreach (object result in resultList)
                    {
                        StringBuilder input = new StringBuilder();

                        // Properties are read from each element's own runtime type on every
                        // iteration. A null element therefore throws NullReferenceException and
                        // stops the whole write at that point.
                        foreach (PropertyInfo prop in result.GetType().GetProperties())
                        {
                            // A property getter that throws also ends the write, because no try
                            // surrounds this loop; the rows written before it remain.
                            input.Append(prop.GetValue(result, null) + columnSeparator);
                        }
                        input.Replace("\n", " ");
                        input.Replace("\r", " ");
                        // Drops the last character, which is the trailing separator when it is one
                        // character long, as in fileWrite. An element with no properties gives a
                        // length of -1, throws here and ends the write.
                        string record = input.ToString(0, input.Length - 1);
                        // Rows are written unconditionally, so a value containing the separator
                        // adds a field and shifts the later columns of that line.
                        swDataFillFile.WriteLine(record);
                    }
                }

            }
            catch (Exception e)
            {
                // Only the message is logged, without the stack trace. The rows already written
                // stay in the file because the finally block still closes it.
                Adapter.log("In fileWrite Adapter : " + e.Message);
            }
            finally
            {
                if (swDataFillFile != null)
                    swDataFillFile.Close();
            }
        }

        /// <summary>
        /// Loads the assembly at assemblyPath and returns the named type, or null when loading
        /// fails. Assembly.GetType also returns null for an unknown name, so a null result means
        /// either a logged load failure or a wrong type name that leaves no log entry. The
        /// parameters shadow the static fields of the same names, and every caller in this class
        /// passes those fields.
        /// </summary>
        public static Type getAssemblyType(string assemblyPath, string nameSpace)
        {
            try
            {
                // LoadFrom resolves a relative path against the working directory, so the process
                // must run from the directory that contains sub.
                Assembly assembly = Assembly.LoadFrom(assemblyPath);
                return assembly.GetType(nameSpace);
            }
            catch (Exception e)
            {
                Adapter.log("Adapter getAssemblyType Exception " + e);
            }

            return null;
        }

        /// <summary>
        /// Finds the public method that fits the given name and parameter types and invokes it with
        /// myParams. It returns the result boxed as object, or null when the type is null, no
        /// method fits, or the call throws. Because every failure is caught and logged here, a null
        /// return is ambiguous: the target may also have returned null itself.
        /// </summary>
        public static object invokeMethodAdapter(Type spmpAssembly, String methodName, Type[] methodTypes, object[] myParams)
        {
            try
            {
                // The Type array must describe the target's parameter list in order; if no public
                // method fits, mit is null. A null spmpAssembly throws NullReferenceException here
                // instead, which is logged below.
                MethodInfo mit = spmpAssembly.GetMethod(methodName, methodTypes);

                if (mit != null)
                {
                    // The Type object itself is passed as the invocation target. Exceptions raised
                    // inside the invoked method arrive wrapped in TargetInvocationException and
                    // are caught by the catch below, so the wrappers rarely see them.
                    return mit.Invoke(spmpAssembly, myParams);
                }
                else
                {
                    // Thrown only to reach the shared catch, so a missing method is logged under
                    // the same heading as other failures.
                    throw new Exception("Error in Method " + methodName + " Adapter");
                }

            }
            catch (Exception e)
            {
                // Logging the whole exception includes its inner exceptions. Errors raised inside
                // the invoked method therefore appear in the spmp log with their own stack traces,
                // even when the caller is a management wrapper that uses the mgmt log.
                Adapter.log("invokeMethodAdapter Exception " + e);
            }

            return null;
        }

        /// <summary>
        /// Forwards check to the method of the same name that takes one int and returns its result
        /// as text. It returns null when the call fails or returns nothing.
        /// </summary>
        public static string isSharePointAvailable(int check)
        {
            try
            {
                // The wrapper's own name selects the target method, here and in every wrapper
                // below, so renaming a wrapper changes which method is looked up.
                String methodName = MethodBase.GetCurrentMethod().Name;
                Type[] theTypes = new Type[1] { typeof(int) };
                object[] theParams = new object[1] { check };
                // Loading happens on every call, before invocation. A null Type is passed on and
                // turned into a logged failure by invokeMethodAdapter.
                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object result = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                return (result != null ? result.ToString() : null);
            }

            catch (Exception e)
            {
                Adapter.log("Adapter isSharePointAvailable Exception " + e);
            }
            return null;
        }

        public static string sharePointFarmConfig(string serverAddress, string userName, string password, string columnSeparator, string tableName, bool isServerSide, bool is2010, bool useCredSSP)
        {
            try
            {
                String methodName = MethodBase.GetCurrentMethod().Name;
                // Eight types in the same order as theParams: five strings, then the three flags
                // isServerSide, is2010 and useCredSSP.
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(bool), typeof(bool), typeof(bool) };
                object[] theParams = new object[] { serverAddress, userName, password, columnSeparator, tableName, isServerSide, is2010, useCredSSP };
                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object result = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                // No null check precedes ToString. A null result, including one from a failure
                // already logged by invokeMethodAdapter, throws here, and the catch logs a second
                // entry before null is returned.
                return result.ToString();
            }
            catch (Exception e)
            {
                Adapter.log("Adapter sharePointFarmConfig Exception " + e);
            }
            return null;
        }

        /// <summary>
        /// The invoked method's return value is discarded and this class writes no file.
        /// baseTableToFill, columnSeparator, timeStamp and limit go to the target with the other
        /// arguments.
        /// </summary>
        public static void syncingSharePointDataPowershellWsMan(string userName, string password, string computerName, string baseTableToFill,
            string version, bool isServerSide, string columnSeparator, string timeStamp, bool useCredSSP, string limit)
        {
            try
            {
                String methodName = MethodBase.GetCurrentMethod().Name;
                // Ten types matching the ten arguments in order. The bool slots are sixth and
                // ninth, aligned with isServerSide and useCredSSP.
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(bool), typeof(string), typeof(string), typeof(bool), typeof(string) };
                object[] theParams = new object[] { userName, password, computerName, baseTableToFill, version, isServerSide, columnSeparator, timeStamp, useCredSSP, limit };
                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
            }
            catch (Exception e)
            {
                Adapter.log("Adapter syncingSharePointDataPowershellWsMan Exception : " + e);
            }
        }

        /// <summary>
        /// Returns the target's reply as a flag; false stands for failure as well as for a negative
        /// reply.
        /// </summary>
        public static bool getSingleSiteCollectionDataFor(string userName, string password, string computerName, string siteUrl,
            string baseTableToFill, string version, string columnSeparator, bool isServerSide, bool useCredSSP)
        {
            try
            {
                String methodName = MethodBase.GetCurrentMethod().Name;
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(bool), typeof(bool) };
                object[] theParams = new object[] { userName, password, computerName, siteUrl, baseTableToFill, version, columnSeparator, isServerSide, useCredSSP };
                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object result = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                // Convert.ToBoolean yields false for a null result, so a failed invocation and a
                // false reply look the same to the caller. A string reply must read true or false;
                // anything else throws FormatException, which is logged before false is returned.
                return Convert.ToBoolean(result);                
            }
            catch (Exception e)
            {
                Adapter.log("Adapter getSingleSiteCollectionDataFor Exception : " + e);
            }

            return false;
        }

        public static string syncSharePointOnlineAuditData(string userName, string password, string startTime, string endTime, string recordType, string sessionCmd, string sessionId, int resultSize)
        {
            try
            {
                String methodName = MethodBase.GetCurrentMethod().Name;
                // The last slot is int, so resultSize must stay an int. Changing its declared type
                // without changing this array makes the lookup fail, and the call is logged and
                // returns null.
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(int) };
                object[] theParams = new object[] { userName, password, startTime, endTime, recordType, sessionCmd, sessionId, resultSize };
                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object result = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                if (result != null) { return result.ToString(); }
            }
            catch (Exception e)
            {
                Adapter.log("Adapter syncSharePointOnlineAuditData : " + e);
            }
            return null;          
        }

        /// <summary>
        /// Returns the target's integer reply, with -1 standing for a failed call, a null reply or
        /// an unconvertible one.
        /// </summary>
        public static int remotePowerShellExecute(string remoteIpAddress, string userName, string password, string command)
        {
            try
            {
                String methodName = MethodBase.GetCurrentMethod().Name;
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string) };
                object[] theParams = new object[] { remoteIpAddress, userName, password, command };
                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object result = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                // Convert.ToInt32 accepts boxed numbers and numeric strings. A non-numeric reply
                // throws, is logged, and the method falls through to -1.
                if (result != null) { return Convert.ToInt32(result); }
            }
            catch (Exception e)
            {
                Adapter.log("Adapter Remote PS Execution : " + e);
            }

            return -1;
        }

        public static int localPowerShellExecute(string command)
        {

            try
            {
                String methodName = MethodBase.GetCurrentMethod().Name;
                Type[] theTypes = new Type[] { typeof(string) };
                object[] theParams = new object[] { command };
                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object result = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                // Same conversion as remotePowerShellExecute. Because -1 stands for any failure, a
                // target that itself returns -1 cannot be told apart from an error.
                if (result != null) { return Convert.ToInt32(result); }
            }
            catch (Exception e)
            {
                Adapter.log("Adapter Local PS Execution : " + e);
            }

            return -1;
        }

        /// <summary>
        /// Forwards the audit request and returns the target's reply as text, or null on failure or
        /// an empty reply.
        /// </summary>
        public static string getAuditData(string userName, string password, string computerName, string siteUrl,
            string baseTableToFill, string version, bool isServerSide, string columnSeparator, string startTime,
            int initialAuditNeededFor, string auditEventsRestricted, bool useCredSSP)
        {
            try
            {
                String methodName = MethodBase.GetCurrentMethod().Name;
                // Twelve types. initialAuditNeededFor is the only int and sits tenth, between
                // startTime and auditEventsRestricted, and the argument array keeps the same
                // positions.
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string),  typeof(string),
                                                                    typeof(bool), typeof(string), typeof(string), typeof(int), typeof(string), typeof(bool) };

                object[] theParams = new object[] { userName, password, computerName, siteUrl, baseTableToFill, version, isServerSide, columnSeparator,
                                                                     startTime, initialAuditNeededFor, auditEventsRestricted, useCredSSP };
                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object result = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                if (result != null) { return result.ToString(); }
            }
            catch (Exception e)
            {
                Adapter.log("Adapter getAuditData Exception \n Message : " + e);
            }

            return null;
        }

        /// <summary>
        /// The result is ignored, so the caller learns of a failure only through the spmp log.
        /// </summary>
        public static void updateAuditMask(string serverName, string userName, string password, string version, string eventsMasked,
           string auditLogRetentionPeriod, bool isServerSide, bool useCredSSP, bool enableAuditForAll, bool auditLogTrim)
        {
            try
            {
                String methodName = MethodBase.GetCurrentMethod().Name;
                // Ten types: six strings, from serverName to auditLogRetentionPeriod, then the
                // four flags in the order isServerSide, useCredSSP, enableAuditForAll,
                // auditLogTrim.
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string),  typeof(string),
                                                                    typeof(bool), typeof(bool), typeof(bool), typeof(bool) };

                object[] theParams = new object[] { serverName, userName, password, version, eventsMasked, auditLogRetentionPeriod, isServerSide, 
                                                                            useCredSSP, enableAuditForAll, auditLogTrim };
                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
            }
            catch (Exception e)
            {
                Adapter.log("Adapter updateAuditMask Exception : " + e);
            }
        }

        public static bool syncingSharePointDataOnPremise(string userName, string password, string baseTableToFill,
            string siteUrl, string contentDatabaseId, string webAppId, string farmId, string version, bool isServerSide, string columnSeparator)
        {
            // Stays false unless fileWrite runs and succeeds. The return value therefore tells a
            // written table file apart from a failed, null or non-list reply.
            bool written = false;
            try
            {
                String methodName = MethodBase.GetCurrentMethod().Name;
                // Nine types. columnSeparator is not forwarded, because it is used only locally by
                // fileWrite.
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string),
                                                                typeof(string), typeof(string), typeof(bool) };

                object[] theParams = new object[] { userName, password, baseTableToFill, siteUrl, contentDatabaseId, webAppId, farmId, version, isServerSide };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object result = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                // The target's list result goes to ../temp/<baseTableToFill>.txt; a null result
                // skips writing and false is returned.
                if (result != null)
                    written = fileWrite(result, baseTableToFill, columnSeparator);

            }
            catch (Exception e)
            {
                Adapter.log("Adapter syncingSharePointDataOnPremise Exception " + e);
            }
            return written;
        }

        /// <summary>
        /// Runs a permission change through the target and writes its list result, one line per
        /// element, for the management side.
        /// </summary>
        public static void addPermissions(string siteUrl, string userName, string password, string version, bool isServerSide,
            string user, bool isSharePointGroup, string permissionLevels, bool isCascadeToSubsite, bool isCascadeToList, bool isCascadeToListItem,
            long operationId, string baseTableToFill, string columnSeparator)
        {
            try
            {
                // Management wrappers write their entry marker and their own failures to the mgmt
                // log. Failures inside the reflected call are logged by invokeMethodAdapter to the
                // spmp log.
                Adapter.log_mgmt("inside Adapter addPermissions");
                String methodName = MethodBase.GetCurrentMethod().Name;
                // Twelve types, with operationId as the trailing long. baseTableToFill and
                // columnSeparator are not forwarded; they are used only for the output file.
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(bool), typeof(string),
                                                              typeof(bool), typeof(string), typeof(bool), typeof(bool),typeof(bool),typeof(long) };

                object[] theParams = new object[] { siteUrl, userName, password, version, isServerSide, user, isSharePointGroup, permissionLevels,
                                                                        isCascadeToSubsite, isCascadeToList, isCascadeToListItem, operationId };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object obj = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                // A null result creates no file; a list result is written line by line to
                // ../temp/mgmt/<baseTableToFill>.txt.
                Adapter.fileWriteToMgmtDir(obj, baseTableToFill, columnSeparator);
            }
            catch (Exception e)
            {
                Adapter.log_mgmt("Adapter addPermissions Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace + e.InnerException.Message + e.InnerException.StackTrace);
            }

        }

        public static void removePermissions(string siteUrl, string userName, string password, string version, bool isServerSide,
          string user, bool isSharePointGroup, string permissionLevels, bool isCascadeToSubsite, bool isCascadeToList,
          bool isCascadeToListItem, bool isRemoveAllPerms, long operationId, string baseTableToFill, string columnSeparator)
        {
            try
            {
                Adapter.log_mgmt("inside Adapter removePermissions");
                String methodName = MethodBase.GetCurrentMethod().Name;
                // Thirteen types. isRemoveAllPerms is the extra bool after the three cascade
                // flags, and theParams must keep the same order.
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(bool), typeof(string),
                                                                typeof(bool), typeof(string), typeof(bool), typeof(bool), typeof(bool),typeof(bool), typeof(long) };

                object[] theParams = new object[] { siteUrl, userName, password, version, isServerSide, user, isSharePointGroup, permissionLevels,
                                                                        isCascadeToSubsite, isCascadeToList, isCascadeToListItem, isRemoveAllPerms, operationId };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object obj = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                Adapter.fileWriteToMgmtDir(obj, baseTableToFill, columnSeparator);
            }
            catch (Exception e)
            {
                Adapter.log_mgmt("Adapter removePermissions Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace + e.InnerException.Message + e.InnerException.StackTrace);
            }
        }

        /// <summary>
        /// Copies permissions between two principals, each sent as a name followed by its group
        /// flag.
        /// </summary>
        public static void copyPermissions(string siteUrl, string userName, string password, string version, bool isServerSide,
         string user1, bool isSharePointGroup1, string user2, bool isSharePointGroup2, bool isCascadeToSubsite, bool isCascadeToList,
         bool isCascadeToListItem, bool isCopyGroupMems, long operationId, string baseTableToFill, string columnSeparator)
        {
            try
            {
                Adapter.log_mgmt("inside Adapter copyPermissions");
                String methodName = MethodBase.GetCurrentMethod().Name;
                // Fourteen types. Two string-then-bool pairs follow isServerSide, then four flags
                // and the long operationId.
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(bool), typeof(string),
                                                                typeof(bool), typeof(string), typeof(bool), typeof(bool), typeof(bool),typeof(bool),typeof(bool), typeof(long) };

                object[] theParams = new object[] { siteUrl, userName, password, version, isServerSide, user1, isSharePointGroup1, user2, isSharePointGroup2,
                                                                            isCascadeToSubsite, isCascadeToList, isCascadeToListItem, isCopyGroupMems, operationId };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object obj = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                Adapter.fileWriteToMgmtDir(obj, baseTableToFill, columnSeparator);
            }
            catch (Exception e)
            {
                Adapter.log_mgmt("Adapter copyPermissions Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace + e.InnerException.Message + e.InnerException.StackTrace);
            }
        }

        public static void movePermissions(string siteUrl, string userName, string password, string version, bool isServerSide,
         string user1, bool isSharePointGroup1, bool isCascadeToSubsite, bool isCascadeToList, bool isCascadeToListItem,
         bool isCopyGroupMems, long operationId, string baseTableToFill, string columnSeparator)
        {
            try
            {
                Adapter.log_mgmt("inside Adapter movePermissions");
                String methodName = MethodBase.GetCurrentMethod().Name;
                // Twelve types. Unlike copyPermissions, only one user and group pair is sent, and
                // isCopyGroupMems is the last bool before operationId.
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(bool), typeof(string),
                                                                 typeof(bool), typeof(bool), typeof(bool), typeof(bool), typeof(bool), typeof(long)};

                object[] theParams = new object[] { siteUrl, userName, password, version, isServerSide, user1, isSharePointGroup1, isCascadeToSubsite,
                                                                         isCascadeToList, isCascadeToListItem, isCopyGroupMems, operationId };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object obj = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                Adapter.fileWriteToMgmtDir(obj, baseTableToFill, columnSeparator);
            }
            catch (Exception e)
            {
                Adapter.log_mgmt("Adapter movePermissions Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace + e.InnerException.Message + e.InnerException.StackTrace);
            }
        }

        public static void checkPermissions(string siteUrl, string userName, string password, string version, bool isServerSide,
        string user, bool isSharePointGroup, bool isCascadeToSubsite, bool isCascadeToList, bool isCascadeToListItem,
        bool isGivenDirectly, bool isGivenByGroup, long operationId, string baseTableToFill, string columnSeparator)
        {
            try
            {
                Adapter.log_mgmt("inside Adapter checkPermissions");
                String methodName = MethodBase.GetCurrentMethod().Name;
                // Thirteen types. isGivenDirectly and isGivenByGroup are the two bools just before
                // operationId.
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(bool), typeof(string),
                                                                 typeof(bool), typeof(bool), typeof(bool), typeof(bool), typeof(bool), typeof(bool), typeof(long)};

                object[] theParams = new object[] { siteUrl, userName, password, version, isServerSide, user, isSharePointGroup, isCascadeToSubsite,
                                                                        isCascadeToList, isCascadeToListItem, isGivenDirectly, isGivenByGroup, operationId };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object obj = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                Adapter.fileWriteToMgmtDir(obj, baseTableToFill, columnSeparator);
            }
            catch (Exception e)
            {
                Adapter.log_mgmt("Adapter checkPermissions Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace + e.InnerException.Message + e.InnerException.StackTrace);
            }
        }

        public static void addUserToSharePointGroup(string siteUrl, string userName, string password, string version,
           bool isServerSide, string sharePointGroupName, string user, long operationId, string baseTableToFill,
           string columnSeparator)
        {
            try
            {
                Adapter.log_mgmt("inside Adapter addUserToSharePointGroup");
                String methodName = MethodBase.GetCurrentMethod().Name;
                // Eight types: the shared site, credential, version and server-side prefix, then
                // the group name, the user and operationId.
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(bool), typeof(string),
                                                              typeof(string), typeof(long)};

                object[] theParams = new object[] { siteUrl, userName, password, version, isServerSide, sharePointGroupName, user, operationId };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object obj = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                Adapter.fileWriteToMgmtDir(obj, baseTableToFill, columnSeparator);
            }
            catch (Exception e)
            {
                Adapter.log_mgmt("Adapter addUserToSharePointGroup Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace + e.InnerException.Message + e.InnerException.StackTrace);
            }

        }

        public static void removeUserFromSharePointGroup(string siteUrl, string userName, string password, string version,
          bool isServerSide, string sharePointGroupName, string user, long operationId, string baseTableToFill, string columnSeparator)
        {
            try
            {
                Adapter.log_mgmt("inside Adapter removeUserFromSharePointGroup");
                String methodName = MethodBase.GetCurrentMethod().Name;
                // Same eight-type layout as addUserToSharePointGroup. The two wrappers differ only
                // in the method name that is looked up.
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(bool), typeof(string),
                                                                    typeof(string), typeof(long)};

                object[] theParams = new object[] { siteUrl, userName, password, version, isServerSide, sharePointGroupName, user, operationId };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object obj = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                Adapter.fileWriteToMgmtDir(obj, baseTableToFill, columnSeparator);
            }
            catch (Exception e)
            {
                Adapter.log_mgmt("Adapter removeUserFromSharePointGroup Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace + e.InnerException.Message + e.InnerException.StackTrace);
            }
        }

        public static void copySharePointGroupUsers(string sourceSiteUrl, string destinationSiteUrl, string userName, string password,
            string version, bool isServerSide, string sourceSharePointGroupName, string destinationSharePointGroupName,
            string users, bool isMoveGroupUsers, long operationId, string baseTableToFill, string columnSeparator)
        {
            try
            {
                Adapter.log_mgmt("inside Adapter copySharePointGroupUsers");
                String methodName = MethodBase.GetCurrentMethod().Name;
                // Eleven types. The two site URLs come first, ahead of the credentials, unlike the
                // single-siteUrl wrappers.
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(bool), typeof(string),
                                                           typeof(string), typeof(string), typeof(bool),typeof(long)};

                // users is passed as one string and isMoveGroupUsers is forwarded unchanged. This
                // wrapper and moveSharePointGroupUsers send identical argument lists and differ
                // only in the method name looked up.
                object[] theParams = new object[] { sourceSiteUrl, destinationSiteUrl, userName, password, version, isServerSide, sourceSharePointGroupName,
                                                                       destinationSharePointGroupName, users, isMoveGroupUsers, operationId };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object obj = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                Adapter.fileWriteToMgmtDir(obj, baseTableToFill, columnSeparator);
            }
            catch (Exception e)
            {
                Adapter.log_mgmt("Adapter copySharePointGroupUsers Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace + e.InnerException.Message + e.InnerException.StackTrace);
            }
        }

        /// <summary>
        /// Returns text rather than writing a file. null covers both a failure and an absent reply,
        /// and its failure entry carries only the message and stack trace.
        /// </summary>
        public static string sharePointGroupUsers(string siteUrl, string userName, string password, string version,
          string groupName, bool isServerSide)
        {
            try
            {
                Adapter.log_mgmt("inside Adapter sharePointGroupUsers");
                String methodName = MethodBase.GetCurrentMethod().Name;
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(bool) };

                object[] theParams = new object[] { siteUrl, userName, password, version, groupName, isServerSide };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object result = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                if (result != null) { return result.ToString(); }
            }
            catch (Exception e)
            {
                Adapter.log_mgmt("Adapter sharePointGroupUsers Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Identical signature and argument order to copySharePointGroupUsers; only the wrapper
        /// name, and so the target method, differs.
        /// </summary>
        public static void moveSharePointGroupUsers(string sourceSiteUrl, string destinationSiteUrl, string userName, string password, string version,
          bool isServerSide, string sourceSharePointGroupName, string destinationSharePointGroupName, string users, bool isMoveGroupUsers, long operationId,
          string baseTableToFill, string columnSeparator)
        {
            try
            {
                Adapter.log_mgmt("inside Adapter moveSharePointGroupUsers");
                String methodName = MethodBase.GetCurrentMethod().Name;
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(bool), typeof(string),
                                                           typeof(string), typeof(string), typeof(bool),typeof(long)};

                object[] theParams = new object[] { sourceSiteUrl, destinationSiteUrl, userName, password, version, isServerSide, sourceSharePointGroupName,
                                                                       destinationSharePointGroupName, users, isMoveGroupUsers, operationId };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object obj = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                Adapter.fileWriteToMgmtDir(obj, baseTableToFill, columnSeparator);
            }
            catch (Exception e)
            {
                Adapter.log_mgmt("Adapter moveSharePointGroupUsers Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace + e.InnerException.Message + e.InnerException.StackTrace);
            }
        }

        public static void addSiteCollectionAdministrator(string siteUrl, string userName, string password, string version,
           string computerName, bool useCredSSP, bool isServerSide, string user, bool isSharePointGroup, long operationId, string baseTableToFill,
           string columnSeparator)
        {
            try
            {
                Adapter.log_mgmt("inside Adapter addSiteCollectionAdministrator");
                String methodName = MethodBase.GetCurrentMethod().Name;
                // Ten types. computerName and useCredSSP sit between version and isServerSide, an
                // order shared only by enableAuditing among the management wrappers.
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(bool), typeof(bool),
                                                              typeof(string), typeof(bool), typeof(long)};

                object[] theParams = new object[] { siteUrl, userName, password, version, computerName, useCredSSP, isServerSide, user, isSharePointGroup, operationId };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object obj = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                Adapter.fileWriteToMgmtDir(obj, baseTableToFill, columnSeparator);
            }
            catch (Exception e)
            {
                Adapter.log_mgmt("Adapter addSiteCollectionAdministrator Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace + e.InnerException.Message + e.InnerException.StackTrace);
            }
        }

        public static void enableAuditing(string siteUrl, string userName, string password, string version, string computerName,
         bool useCredSSP, bool isServerSide, string selectedEvents, string auditLogRetentionPeriod, bool auditLogTrim,
         long operationId, string baseTableToFill, string columnSeparator)
        {
            try
            {
                Adapter.log_mgmt("inside Adapter enableAuditing");
                String methodName = MethodBase.GetCurrentMethod().Name;
                // Eleven types. selectedEvents and auditLogRetentionPeriod travel as strings, and
                // auditLogTrim is the last bool before operationId.
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string),
                                                                typeof(bool), typeof(bool), typeof(string), typeof(string), typeof(bool), typeof(long)};

                object[] theParams = new object[] { siteUrl, userName, password, version, computerName, useCredSSP, isServerSide, selectedEvents,
                                                                        auditLogRetentionPeriod, auditLogTrim, operationId };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object obj = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                Adapter.fileWriteToMgmtDir(obj, baseTableToFill, columnSeparator);
            }
            catch (Exception e)
            {
                Adapter.log_mgmt("Adapter enableAuditing Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace + e.InnerException.Message + e.InnerException.StackTrace);
            }
        }

        public static void deleteSharePointGroup(string siteUrl, string userName, string password, string version,
         bool isServerSide, string sharePointGroupName, long operationId, string baseTableToFill, string columnSeparator)
        {
            try
            {
                Adapter.log_mgmt("inside Adapter deleteSharePointGroup");
                String methodName = MethodBase.GetCurrentMethod().Name;
                // Seven types: the shared site and credential prefix, the group name, then
                // operationId.
                Type[] theTypes = new Type[] { typeof(string), typeof(string),typeof(string),typeof(string), typeof(bool), typeof(string), typeof(long)};

                object[] theParams = new object[] { siteUrl, userName, password, version, isServerSide, sharePointGroupName, operationId };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object obj = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                Adapter.fileWriteToMgmtDir(obj, baseTableToFill, columnSeparator);
            }
            catch (Exception e)
            {
                Adapter.log_mgmt("Adapter deleteSharePointGroup Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace + e.InnerException.Message + e.InnerException.StackTrace);
            }
        }

        public static void createSharePointGroup(string siteUrl, string userName, string password, string version, bool isServerSide,
         string name, string description, string ownerLoginName, bool isAllowMembersEditMemship, bool isAllowReqToJoinLeave, bool isOnlyMemViewMemship,
         bool isAutoAcceptRequests, string email, long operationId, string baseTableToFill, string columnSeparator)
        {
            try
            {
                Adapter.log_mgmt("inside Adapter createSharePointGroup");
                String methodName = MethodBase.GetCurrentMethod().Name;
                // Fourteen types. The four membership bools sit between ownerLoginName and email,
                // so adding a field means changing both arrays at the same index.
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(bool), typeof(string), typeof(string),
                                                                typeof(string), typeof(bool), typeof(bool), typeof(bool), typeof(bool), typeof(string), typeof(long)};

                object[] theParams = new object[] { siteUrl, userName, password, version, isServerSide, name, description, ownerLoginName, isAllowMembersEditMemship,
                                                                isAllowReqToJoinLeave, isOnlyMemViewMemship, isAutoAcceptRequests, email, operationId };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object obj = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                Adapter.fileWriteToMgmtDir(obj, baseTableToFill, columnSeparator);
            }
            catch (Exception e)
            {
                Adapter.log_mgmt("Adapter createSharePointGroup Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace + e.InnerException.Message + e.InnerException.StackTrace);
            }
        }

        public static void restoreInheritanceForweb(string siteUrl, string userName, string password, string version, bool isServerSide,
         long operationId, string baseTableToFill, string columnSeparator)
        {
            try
            {
                Adapter.log_mgmt("inside Adapter restoreInheritanceForweb");
                String methodName = MethodBase.GetCurrentMethod().Name;
                // Six types, the shortest management signature: only the shared prefix and
                // operationId.
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(bool), typeof(long) };

                object[] theParams = new object[] { siteUrl, userName, password, version, isServerSide, operationId };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object obj = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                Adapter.fileWriteToMgmtDir(obj, baseTableToFill, columnSeparator);
            }
            catch (Exception e)
            {
                Adapter.log_mgmt("Adapter restoreInheritanceForweb Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace + e.InnerException.Message + e.InnerException.StackTrace);
            }
        }

        /// <summary>
        /// Returns the target's reply as text, or null when the call fails or yields nothing. No
        /// file is written.
        /// </summary>
        public static string nonInheritingWebs(string siteUrl, string userName, string password, string version,
         bool isServerSide)
        {
            try
            {
                Adapter.log_mgmt("inside Adapter nonInheritingWebs");
                String methodName = MethodBase.GetCurrentMethod().Name;
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(bool) };

                object[] theParams = new object[] { siteUrl, userName, password, version, isServerSide };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object result = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                if (result != null) { return result.ToString(); }
            }
            catch (Exception e)
            {
                Adapter.log_mgmt("Adapter nonInheritingWebs Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
            }
            return null;
        }

        public static string getPeoplePickerValues(string siteUrl, string userName, string password, string version,
           bool isServerSide, bool isOmitSharePointGroup, string searchString, string baseTableToFill, string columnSeparator)
        {
            try
            {
                Adapter.log_mgmt("inside Adapter getPeoplePickerValues");
                String methodName = MethodBase.GetCurrentMethod().Name;
                // Unlike the other management wrappers, this one forwards baseTableToFill and
                // columnSeparator to the target and writes no file here; the reply comes back as
                // text.
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(bool), typeof(bool), typeof(string),
                                                           typeof(string), typeof(string) };

                object[] theParams = new object[] { siteUrl, userName, password, version, isServerSide, isOmitSharePointGroup, searchString,
                                                                      baseTableToFill, columnSeparator };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object result = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                if (result != null) { return result.ToString(); }
            }
            catch (Exception e)
            {
                Adapter.log_mgmt("Adapter getPeoplePickerValues Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace + e.InnerException.Message + e.InnerException.StackTrace);
            }
            return null;
        }

        public static void syncingSharePointDataOnline(string userName, string password, string baseTableToFill, string siteUrl,
            string contentDatabaseId, string webAppId, string farmId, bool isServerSide, string columnSeparator)
        {
            try
            {
                String methodName = MethodBase.GetCurrentMethod().Name;
                // Eight types. columnSeparator is kept back for fileWrite, and the fileWrite
                // result is ignored, so the caller cannot tell whether the table file was
                // produced.
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string),
                                                                typeof(string), typeof(bool) };

                object[] theParams = new object[] { userName, password, baseTableToFill, siteUrl, contentDatabaseId, webAppId, farmId, isServerSide };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object result = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                Adapter.fileWrite(result, baseTableToFill, columnSeparator);
            }
            catch (Exception e)
            {
                Adapter.log("Adapter syncingSharePointDataOnline Exception " + e);
            }
        }

        public static void syncingSharePointDataSiteCollection(string userName, string password, string baseTableToFill,
            string siteUrl, string contentDatabaseId, string webAppId, string farmId, bool isServerSide, string columnSeparator, string compatibility)
        {
            try
            {
                Adapter.log("Entered syncingSharePointDataSiteCollection to sync data for SiteCollection : " + siteUrl);
                String methodName = MethodBase.GetCurrentMethod().Name;
                // Nine types. compatibility is forwarded last, even though columnSeparator comes
                // before it in this wrapper's own parameter list and is not forwarded.
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string),
                                                                typeof(string), typeof(bool), typeof(string) };

                object[] theParams = new object[] { userName, password, baseTableToFill, siteUrl, contentDatabaseId, webAppId, farmId, isServerSide, compatibility };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object result = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                Adapter.fileWrite(result, baseTableToFill, columnSeparator);
            }
            catch (Exception e)
            {
                Adapter.log("Adapter syncingSharePointDataSiteCollection Exception : " + e);
            }
        }

        /// <summary>
        /// Returns the target's reply as text for a connection check against adminUrl, or null on
        /// failure.
        /// </summary>
        public static string testConnectionOnline(string adminUrl, string userName, string password)
        {
            try
            {
                String methodName = MethodBase.GetCurrentMethod().Name;
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string) };

                object[] theParams = new object[] { adminUrl, userName, password };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object result = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                if (result != null) { return result.ToString(); }
            }
            catch (Exception e)
            {
                Adapter.log("Adapter testConnectionOnline Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Passes the URL and credentials through unchanged and returns the reply as text, or null
        /// when the call fails or returns nothing.
        /// </summary>
        public static string doWebRequestCall(string requestUrl, string userName, string password)
        {
            try
            {
                String methodName = MethodBase.GetCurrentMethod().Name;
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string) };

                object[] theParams = new object[] { requestUrl, userName, password };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object result = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                if (result != null) { return result.ToString(); }
            }
            catch (Exception e)
            {
                Adapter.log("Adapter doWebRequestCall " + e);
            }
            return null;
        }

        public static string testSiteCollectionConnection(string SiteCollectionUrl, string userName, string password)
        {
            try
            {
                Adapter.log("Entered testSiteCollectionConnection to test connection for SiteCollection : " + SiteCollectionUrl);
                String methodName = MethodBase.GetCurrentMethod().Name;
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string) };

                object[] theParams = new object[] { SiteCollectionUrl, userName, password };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object result = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                if (result != null) { return result.ToString(); }
            }
            catch (Exception e)
            {
                // The failure entry is labelled testConnectionOnline, so searching the log by that
                // label also finds this wrapper's failures.
                Adapter.log("Adapter testConnectionOnline Exception : " + e);
            }
            return null;
        }

        public static string addSiteCollectionOnline(string SiteCollectionUrl, string userName, string password)
        {
            try
            {
                // The entry marker names addO365SiteCollectionOnline, but the method looked up is
                // addSiteCollectionOnline, taken from GetCurrentMethod.
                Adapter.log("Entered addO365SiteCollectionOnline to test connection for adding SiteCollection url : " + SiteCollectionUrl);
                String methodName = MethodBase.GetCurrentMethod().Name;
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string) };

                object[] theParams = new object[] { SiteCollectionUrl, userName, password };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object result = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                if (result != null) { return result.ToString(); }
            }
            catch (Exception e)
            {
                Adapter.log("Adapter testConnectionOnline Exception : " + e);
            }
            return null;
        }

        public static void siteCollectionsOnline(string adminUrl, string userName, string password, string changeTokensJson, string baseTableToFill, string columnSeparator)
        {
            try
            {
                String methodName = MethodBase.GetCurrentMethod().Name;
                // Four types. changeTokensJson is passed through as text, and the list reply is
                // written by fileWrite to ../temp/<baseTableToFill>.txt.
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string) };

                object[] theParams = new object[] { adminUrl, userName, password, changeTokensJson };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object result = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                Adapter.fileWrite(result, baseTableToFill, columnSeparator);
            }
            catch (Exception e)
            {
                Adapter.log("Adapter siteCollectionsOnline Exception " + e);
            }
        }

        public static string getSharePointVersion(string siteUrl)
        {
            try
            {
                log("Entered getSharePointVersion");
                String methodName = MethodBase.GetCurrentMethod().Name;

                Type[] theTypes = new Type[] { typeof(string) };

                object[] theParams = new object[] { siteUrl };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object result = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                if (result != null) { return result.ToString(); }
            }
            catch (Exception e)
            {
                // Failures are logged with the same label as siteCollectionsOnline, so entries for
                // both wrappers begin with that text.
                Adapter.log("Adapter siteCollectionsOnline Exception " + e);
            }
            return null;
        }

        public static string getDeletedSiteCollections(string userName, string password, string computerName, string version, bool isServerSide, bool useCredSSP)
        {
            try
            {
                String methodName = MethodBase.GetCurrentMethod().Name;
                // Six types. The two flags close the list, with isServerSide before useCredSSP.
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(bool), typeof(bool) };

                object[] theParams = new object[] { userName, password, computerName, version, isServerSide, useCredSSP };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object result = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                if (result != null) { return result.ToString(); }
            }
            catch (Exception e)
            {
                Adapter.log("Adapter getDeletedSiteCollections Exception: " + e);
            }
            return null;
        }

        public static void getSiteCollections(string userName, string password, string computerName, string baseTableToFill, string version, string columnSeparator, string createdTimeTicks, string limit, bool isServerSide, bool useCredSSP)
        {
            try
            {
                String methodName = MethodBase.GetCurrentMethod().Name;
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string),
                                             typeof(string), typeof(string) ,typeof(bool),  typeof(bool)  };

                object[] theParams = new object[] { userName, password, computerName, baseTableToFill, version, columnSeparator, createdTimeTicks, limit,
                                                  isServerSide, useCredSSP };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                // The result is discarded. The table name, separator, createdTimeTicks and limit
                // travel as strings to the target, and this class follows with no file write.
                invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);

            }
            catch (Exception e)
            {
                Adapter.log("Adapter getSiteCollections Exception : " + e);
            }

        }

        public static void getAnalyticsDataFor(string userName, string password, string computerName, string siteUrl,
            string baseTableToFill, string version, bool isServerSide, string columnSeparator, int dayForFilter, int monthForFilter,
            int yearForFilter, long dateAsMillis, bool useCredSSP)
        {
            try
            {
                String methodName = MethodBase.GetCurrentMethod().Name;
                // Thirteen types. Day, month and year are separate ints, followed by dateAsMillis
                // as a long. The boxed argument types must match these slots, or the lookup finds
                // nothing.
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string),
                                             typeof(bool), typeof(string) ,typeof(int),  typeof(int) , typeof(int) , typeof(long), typeof(bool) };

                object[] theParams = new object[] { userName, password, computerName, siteUrl, baseTableToFill, version, isServerSide, columnSeparator,
                                                              dayForFilter, monthForFilter, yearForFilter, dateAsMillis, useCredSSP };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);

            }
            catch (Exception e)
            {
                Adapter.log("Adapter getAnalyticsDataFor Exception : " + e);
            }
        }

        public static void getSharePointSearchDataFor(string userName, string password, string computerName, string siteUrl, string baseTableToFill, string version,
           bool isServerSide, string columnSeparator, int dayForFilter, int monthForFilter, int yearForFilter, long dateAsMillis, bool useCredSSP, int limit)
        {
            try
            {
                String methodName = MethodBase.GetCurrentMethod().Name;
                // Same layout as getAnalyticsDataFor plus a trailing int limit, fourteen types in
                // all.
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string),
                                             typeof(bool), typeof(string) ,typeof(int),  typeof(int) , typeof(int) , typeof(long), typeof(bool), typeof(int) };

                object[] theParams = new object[] { userName, password, computerName, siteUrl, baseTableToFill, version, isServerSide, columnSeparator,
                                                              dayForFilter, monthForFilter, yearForFilter, dateAsMillis, useCredSSP, limit };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);

            }
            catch (Exception e)
            {
                Adapter.log("Adapter getSharePointSearchDataFor Exception : " + e);
            }
        }

        public static string syncingSPMPWeb(string siteUrl, string userName, string password, string baseTableToFill,
                            string contentDatabaseId, string webAppId, string farmId, string version, bool isServerSide,
                            string lastChangeToken, string currentChangeToken, string columnSeparator)
        {
            try
            {
                String methodName = MethodBase.GetCurrentMethod().Name;
                // Twelve types. lastChangeToken and currentChangeToken travel as strings just
                // before columnSeparator, and the reply is returned as text instead of being
                // written by this class.
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string),
                                                                typeof(string), typeof(string), typeof(bool), typeof(string),typeof(string),typeof(string) };

                object[] theParams = new object[] { siteUrl, userName, password, baseTableToFill, contentDatabaseId, webAppId, farmId, version,
                                                                        isServerSide, lastChangeToken, currentChangeToken, columnSeparator };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object result = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                if (result != null) { return result.ToString(); }
            }
            catch (Exception e)
            {
                Adapter.log("Adapter syncingSPMPWeb Exception " + e);
            }
            return null;
        }

        public static string syncingSPMPList(string siteUrl, string userName, string password, string baseTableToFill,
                           string contentDatabaseId, string webAppId, string farmId, string version, bool isDocumentLibrary, bool isServerSide,
                           string lastChangeToken, string currentChangeToken, string columnSeparator)
        {
            try
            {
                String methodName = MethodBase.GetCurrentMethod().Name;
                // Thirteen types. isDocumentLibrary and isServerSide are adjacent bools, so
                // swapping the two arguments would still match the signature.
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string),
                                                                 typeof(string), typeof(string), typeof(bool), typeof(bool),
                                                         typeof(string),typeof(string),typeof(string) };

                object[] theParams = new object[] { siteUrl, userName, password, baseTableToFill, contentDatabaseId, webAppId, farmId, version,
                                                                      isDocumentLibrary, isServerSide, lastChangeToken, currentChangeToken, columnSeparator };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object result = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                if (result != null) { return result.ToString(); }
            }
            catch (Exception e)
            {
                // The isDocumentLibrary flag is included so that list and library failures can be
                // told apart in the log.
                Adapter.log("Adapter syncingSPMPList isDocLib " + isDocumentLibrary + " Exception " + e);
            }
            return null;
        }

        public static string syncingSPMPDocuments(string siteCollectionUrl, string userName, string password, string baseTableToFill,
                           string farmId, string version, bool isServerSide,
                           string lastChangeToken, string currentChangeToken, string columnSeparator)
        {
            try
            {
                String methodName = MethodBase.GetCurrentMethod().Name;
                // Ten types. It takes a site collection URL and sends no contentDatabaseId or
                // webAppId, unlike the other change-token wrappers.
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string),
                                                        typeof(string), typeof(string),  typeof(bool),
                                                         typeof(string),typeof(string),typeof(string) };

                object[] theParams = new object[] { siteCollectionUrl, userName, password, baseTableToFill, farmId, version,
                                                                      isServerSide, lastChangeToken, currentChangeToken, columnSeparator };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object result = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                if (result != null) { return result.ToString(); }
            }
            catch (Exception e)
            {
                Adapter.log("Adapter syncingSPMPDocuments for site url " + siteCollectionUrl + " Exception " + e);
            }
            return null;
        }

        public static string syncingSPMPGroup(string siteUrl, string userName, string password, string baseTableToFill,
                           string contentDatabaseId, string webAppId, string farmId, string version, bool isServerSide,
                           string lastChangeToken, string currentChangeToken, string columnSeparator)
        {
            try
            {
                String methodName = MethodBase.GetCurrentMethod().Name;
                // Same twelve-type layout as syncingSPMPWeb and syncingSPMPUser, so argument
                // changes usually need to be mirrored across all three.
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string),
                                                    typeof(string), typeof(string), typeof(bool), typeof(string),typeof(string),typeof(string) };

                object[] theParams = new object[] { siteUrl, userName, password, baseTableToFill, contentDatabaseId, webAppId, farmId, version,
                                                                       isServerSide, lastChangeToken, currentChangeToken, columnSeparator };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object result = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                if (result != null) { return result.ToString(); }
            }
            catch (Exception e)
            {
                Adapter.log("Adapter syncingSPMPGroup Exception " + e);
            }
            return null;
        }

        public static string syncingSPMPUser(string siteUrl, string userName, string password, string baseTableToFill,
                           string contentDatabaseId, string webAppId, string farmId, string version, bool isServerSide,
                           string lastChangeToken, string currentChangeToken, string columnSeparator)
        {
            try
            {
                String methodName = MethodBase.GetCurrentMethod().Name;
                // Same layout as syncingSPMPGroup. Only the method name that is looked up differs.
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string),
                                                                typeof(string), typeof(string), typeof(bool), typeof(string),typeof(string),typeof(string) };

                object[] theParams = new object[] { siteUrl, userName, password, baseTableToFill, contentDatabaseId, webAppId, farmId, version,
                                                                        isServerSide, lastChangeToken, currentChangeToken, columnSeparator };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object result = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                if (result != null) { return result.ToString(); }
            }
            catch (Exception e)
            {
                Adapter.log("Adapter syncingSPMPUser Exception " + e);
            }
            return null;
        }

        /// <summary>
        /// Returns nothing, so the caller learns of a failure only from the spmp log.
        /// </summary>
        public static void syncingSPMPRoleAssignments(string siteUrl, string userName, string password, string baseTableToFill,
                           string contentDatabaseId, string webAppId, string farmId, string version, bool isOnPremise, bool isServerSide,
                           string lastChangeToken, string currentChangeToken, string columnSeparator)
        {
            try
            {
                String methodName = MethodBase.GetCurrentMethod().Name;
                // isOnPremise and isServerSide are two adjacent bools. Swapping their arguments
                // would not change the signature and would pass the lookup unnoticed.
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string),
                                             typeof(string), typeof(string), typeof(bool), typeof(bool),
                                                                typeof(string),typeof(string),typeof(string) };

                object[] theParams = new object[] { siteUrl, userName, password, baseTableToFill, contentDatabaseId, webAppId, farmId, version,
                                                                       isOnPremise, isServerSide, lastChangeToken, currentChangeToken, columnSeparator };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
            }
            catch (Exception e)
            {
                Adapter.log("Adapter syncingSPMPRoleAssignments Exception " + e);
            }
        }


        public static string onlineSiteCollectionsChangeToken(string adminUrl, string siteUrl, string userName, string password, string startChangeToken)
        {
            try
            {
                String methodName = MethodBase.GetCurrentMethod().Name;
                // Five strings. The start token is passed as text and the reply is returned as
                // text, or null on failure.
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string) };

                object[] theParams = new object[] { adminUrl, siteUrl, userName, password, startChangeToken };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object result = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                if (result != null) { return result.ToString(); }
            }
            catch (Exception e)
            {
                Adapter.log("Adapter onlineSiteCollectionsChangeToken Exception " + e);
            }
            return null;
        }

        public static string siteCollectionsChangeToken(string farmId, string siteUrl, string userName, string password, string startChangeToken, bool isOnpremise)
        {
            try
            {
                String methodName = MethodBase.GetCurrentMethod().Name;
                // Six types, with isOnpremise as the only bool in the last slot.
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(bool) };

                object[] theParams = new object[] { farmId, siteUrl, userName, password, startChangeToken, isOnpremise };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object result = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                if (result != null) { return result.ToString(); }
            }
            catch (Exception e)
            {
                Adapter.log("Adapter siteCollectionsChangeToken Exception " + e);
            }
            return null;
        }

        /// <summary>
        /// The capitalised wrapper name is looked up as it stands, so the target method must carry
        /// the same capitalisation.
        /// </summary>
        public static string SharePointSiteActivities(string siteCollecionUrl, int startDay, int startMonth, int startYear,
            string userName, string password, string version, bool isServerSide)
        {
            try
            {
                String methodName = MethodBase.GetCurrentMethod().Name;
                // The start date travels as three ints between the URL and the credentials.
                Type[] theTypes = new Type[] { typeof(string), typeof(int), typeof(int), typeof(int), typeof(string), typeof(string), typeof(string),
                                                                     typeof(bool) };

                object[] theParams = new object[] { siteCollecionUrl, startDay, startMonth, startYear, userName, password, version, isServerSide };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object result = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                if (result != null) { return result.ToString(); }
            }
            catch (Exception e)
            {
                Adapter.log("Adapter SharePointSiteActivities Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
            }
            return null;
        }

        public static int pingTest(string ipAddressOrHostName)
        {
            try
            {
                String methodName = MethodBase.GetCurrentMethod().Name;
                Type[] theTypes = new Type[] { typeof(string) };

                object[] theParams = new object[] { ipAddressOrHostName };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object result = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                // int.Parse needs a plain integer text; for example, a reply of 0 gives 0.
                // Anything else throws, is logged, and yields -1, the same value as a failed call.
                if (result != null) { return int.Parse(result.ToString()); }
            }
            catch (Exception e)
            {
                Adapter.log("Adapter pingTest Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
            }

            return -1;
        }

        public static bool isSameDomain(string hostNameOrAddress)
        {
            try
            {
                String methodName = MethodBase.GetCurrentMethod().Name;
                Type[] theTypes = new Type[] { typeof(string) };

                object[] theParams = new object[] { hostNameOrAddress };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object result = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                // Convert.ToBoolean takes a boxed bool or the text true or false. Any other reply
                // throws, is logged, and leaves false, the same as a failed call.
                if (result != null) { return Convert.ToBoolean(result); }
            }
            catch (Exception e)
            {
                Adapter.log("Adapter isSameDomain Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
            }
            return false;
        }

        public static int localPowershellVersion()
        {
            try
            {
                String methodName = MethodBase.GetCurrentMethod().Name;
                // An empty Type array selects the parameterless overload, and the empty argument
                // array matches it.
                Type[] theTypes = new Type[] { };

                object[] theParams = new object[] { };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object result = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                // The version is parsed from the reply's text, so a non-integer reply is logged
                // and -1 is returned.
                if (result != null) { return int.Parse(result.ToString()); }
            }
            catch (Exception e)
            {
                Adapter.log("Adapter localPowershellVersion Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
            }
            return -1;
        }

        public static string getTrustedHosts(string remoteIpAddress)
        {
            try
            {
                String methodName = MethodBase.GetCurrentMethod().Name;
                Type[] theTypes = new Type[] { typeof(string) };

                object[] theParams = new object[] { remoteIpAddress };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object result = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                // Returns the target's reply for remoteIpAddress as text, or null on failure.
                if (result != null) { return result.ToString(); }
            }
            catch (Exception e)
            {
                Adapter.log("Adapter getTrustedHosts Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
            }
            return null;
        }

        public static string getFQDN(string hostNameOrAddress)
        {
            try
            {
                String methodName = MethodBase.GetCurrentMethod().Name;
                Type[] theTypes = new Type[] { typeof(string) };

                object[] theParams = new object[] { hostNameOrAddress };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object result = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                // Returns the resolved name as text, or null when the call fails or yields
                // nothing.
                if (result != null) { return result.ToString(); }
            }
            catch (Exception e)
            {
                Adapter.log("Adapter getFQDN Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
            }
            return null;
        }

        public static string getSiteCollectionId(string SiteCollectionUrl, string userName, string password)
        {
            try
            {
                Adapter.log("Entered getSiteCollectionId to get siteCollectionId for : " + SiteCollectionUrl);
                String methodName = MethodBase.GetCurrentMethod().Name;
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string) };

                object[] theParams = new object[] { SiteCollectionUrl, userName, password };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object result = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                // Returns the identifier as text; null covers both failure and an absent reply.
                if (result != null) { return result.ToString(); }
            }
            catch (Exception e)
            {
                Adapter.log("Adapter getSiteCollectionId Exception: " + e);
            }
            return null;
        }

        public static string getO365SiteCollectionId(string SiteCollectionUrl, string userName, string password)
        {
            try
            {
                // Same three-argument shape as getSiteCollectionId, but the looked-up method name
                // differs.
                Adapter.log("Entered getO365SiteCollectionId to get siteCollectionId for : " + SiteCollectionUrl);
                String methodName = MethodBase.GetCurrentMethod().Name;
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string) };

                object[] theParams = new object[] { SiteCollectionUrl, userName, password };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object result = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                if (result != null) { return result.ToString(); }
            }
            catch (Exception e)
            {
                Adapter.log("Adapter getO365SiteCollectionId Exception: " + e);
            }
            return null;
        }

        public static bool isSiteUrl(string SiteCollectionUrl, string userName, string password, string compatibilityLevel)
        {
            try
            {
                String methodName = MethodBase.GetCurrentMethod().Name;
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string) };

                object[] theParams = new object[] { SiteCollectionUrl, userName, password, compatibilityLevel };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object result = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                // There is no null check: bool.Parse on a null result throws. It accepts only true
                // or false, ignoring case and surrounding white space, so any other reply is
                // logged and reported as false.
                return bool.Parse(result.ToString());
            }
            catch (Exception e)
            {
                Adapter.log("Adapter isSiteUrl Exception: " + e);
            }
            return false;
        }

        public static string getSystemRAMSizeInBytes()
        {
            // Logged outside the try; log catches its own failures, so this call does not need the
            // surrounding handler.
            Adapter.log("Entered AdapterChanges.getSystemRAMSizeInBytes");
            try
            {
                String methodName = MethodBase.GetCurrentMethod().Name;
                Type[] theTypes = new Type[] { };

                object[] theParams = new object[] { };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object result = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                // The size is returned as text, leaving any numeric parsing to the caller.
                if (result != null) { return result.ToString(); }
            }
            catch (Exception e)
            {
                Adapter.log("Adapter getSystemRAMSizeInBytes Exception: " + e);
            }
            return null;
        }

        public static void getODBUserProfiles(string adminUrl, string userName, string password, string baseTableToFill, string columnSeparator)
        {
            try
            {
                Adapter.log("In Adapter ODBUserProfiles");
                String methodName = MethodBase.GetCurrentMethod().Name;
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string) };

                object[] theParams = new object[] { adminUrl, userName, password };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object result = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                // The list reply is written by fileWrite to ../temp/<baseTableToFill>.txt.
                // baseTableToFill and columnSeparator are not forwarded, and the write result is
                // ignored.
                Adapter.fileWrite(result, baseTableToFill, columnSeparator);
            }
            catch (Exception e)
            {
                Adapter.log("Adapter ODBUserProfiles Exception " + e);
            }
        }

        public static void syncingSharePointDataOneDrive(string userName, string password, string baseTableToFill,
            string siteUrl, string farmId, string columnSeparator)
        {
            try
            {
                String methodName = MethodBase.GetCurrentMethod().Name;
                // Five types. columnSeparator is not forwarded; it is used only by fileWrite for
                // the table file.
                Type[] theTypes = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(string) };

                object[] theParams = new object[] { userName, password, baseTableToFill, siteUrl, farmId };

                Type spmpAssembly = getAssemblyType(assemblyPath, nameSpace);

                object result = invokeMethodAdapter(spmpAssembly, methodName, theTypes, theParams);
                Adapter.fileWrite(result, baseTableToFill, columnSeparator);
            }
            catch (Exception e)
            {
                Adapter.log("Adapter syncingSharePointDataOneDrive Exception " + e);
            }
        }

    }
}
