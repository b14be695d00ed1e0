/*
 * Client-side helpers shared by view models. They lock bank accounts through the audit service,
 * move files and serialized data objects to and from the server in 1,000,000-byte chunks, build
 * report date ranges, choose an update list address from the command line, sync lists in place and
 * step through collection views. The two bank account methods share one static field that holds
 * the last lock exception, so the search method acts on whatever the last SetBankAccountWithLock
 * call stored. Alongside them, CommandLineHelper reads /key:value switches, PopupResolver
 * registers popup views found by attribute, WaitCursor swaps the mouse cursor for the length of a
 * using block, and ObservableCollectionWrapper mirrors adds and removes into an underlying list.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using Cinch;
using MEFedMVVM.ViewModelLocator;
using Infusion.BFClient;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Reporting;
using Infusion.DataObjects.Transient;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Threading;
using System.Runtime.Serialization;
using Infusion.DataObjects.Financials;

namespace Infusion.ViewModels.Helpers
{
    public static class CommonFunctions
    {
        /// <summary>
        /// Last lock failure seen by SetBankAccountWithLock. It is static, so it is shared across
        /// all callers and overwritten on every lock attempt.
        /// </summary>
        private static RecordLockException rex;
        /// <summary>
        /// Tries to lock the user's preferred bank account first, then every other account in list
        /// order, and stops at the first lock that succeeds. Returns null when none can be locked.
        /// </summary>
        public static DOFinAccountGL SearchSetBankAccountWithLock(this ObservableCollection<DOFinAccountGL> BankAccounts, DOFinAccountGL previousBankAccount,
                                                      IClientHelper currentClientHelper, DOUserSession currentUserSession, string typeName, bool supressExceptions)
        {
            DOFinAccountGL newBankAccount = null;
            // The preference value is used directly as a list index, so it must be a valid
            // position in BankAccounts or the indexer throws.
            int i = currentUserSession.UserPreferenceContext.Financials_DefaultBankAccount;
            newBankAccount = SetBankAccountWithLock(BankAccounts[i], previousBankAccount, currentClientHelper, currentUserSession, typeName, supressExceptions);
            if (newBankAccount == null)
            {
                foreach (DOFinAccountGL tmp in BankAccounts)
                {
                    // Matching by AccountID rather than by position skips the account already
                    // tried, even if it is listed under another entry.
                    if (tmp.AccountID != BankAccounts[i].AccountID)
                    {
                        newBankAccount = SetBankAccountWithLock(tmp, previousBankAccount, currentClientHelper, currentUserSession, typeName, supressExceptions);
                        if (newBankAccount != null)
                        { break; }
                    }
                }
            }

            // Only the outcome of the last attempted account is left in rex. With exceptions
            // suppressed, the inner call returns early without notifying, so this sends the single
            // lock message for the failed search.
            if (newBankAccount == null && rex != null)
            {
                Mediator.Instance.NotifyColleagues<DORecordLockInfo>("Common.RecordLocked", new DORecordLockInfo(rex, RecordLockingType.ExplicitLock));
            }

            return newBankAccount;
        }

        /// <summary>
        /// Locks currentBankAccount under a key built from typeName. On success it releases the
        /// lock on previousBankAccount and returns the new account; on failure it returns null.
        /// </summary>
        public static DOFinAccountGL SetBankAccountWithLock(this DOFinAccountGL currentBankAccount, DOFinAccountGL previousBankAccount,
                                          IClientHelper currentClientHelper, DOUserSession currentUserSession, string typeName, bool supressExceptions = false)
        {
            DOFinAccountGL newBankAccount = null;

            bool success;
            // Overwrites the shared rex with this attempt's result: null when no
            // RecordLockException was thrown.
            rex = LockAccount("Financial.BankRecAccountLock" + typeName, currentBankAccount.AccountID, currentClientHelper, supressExceptions, out success);
            // In suppressed mode a failed lock returns before any notification or release, so the
            // caller decides whether to report it.
            if (supressExceptions && !success)
            {
                return newBankAccount;
            }
            
            if (rex != null)
            {
                Mediator.Instance.NotifyColleagues<DORecordLockInfo>("Common.RecordLocked", new DORecordLockInfo(rex, RecordLockingType.ExplicitLock));
            }
            else
            {
                // The previous lock is released only after the new one is held, so a successful
                // switch never leaves the user without a locked account.
                if (previousBankAccount != null)
                {
                    ((IBFAudit)currentClientHelper.ClientAudit).ReleaseLockByType2("Financial.BankRecAccountLock" + typeName,
                                                                                   previousBankAccount.AccountID,
                                                                                   currentUserSession.User.UserID);
                }
                newBankAccount = currentBankAccount;
            }

            return newBankAccount;
        }

        /// <summary>
        /// Returns a RecordLockException instead of throwing it. On that exception, result stays
        /// false; any other exception still propagates.
        /// </summary>
        public static RecordLockException LockAccount(string typeName, object key, IClientHelper currentClientHelper, bool supressExceptions, out bool result)
        {
            RecordLockException returnException = null;
            result = false;
            try
            {
                result = ((IBFAudit)currentClientHelper.ClientAudit).AcquireLockByType2(typeName, key, supressExceptions, true);
            }
            catch (RecordLockException rlex)
            {
                returnException = rlex;
            }
            return returnException;
        }

        /// <summary>
        /// Appends the description of every broken rule from every wrapper to sb and returns false
        /// if any rule is broken. An empty sequence returns true and leaves sb unchanged. sb must
        /// not be null.
        /// </summary>
        public static bool CheckAllValid(IEnumerable<DataWrapperBase> wrapperProperties, ref StringBuilder sb)
        {
            bool rv = true;
            foreach (DataWrapperBase wrapper in wrapperProperties)
            {
                foreach (Rule message in wrapper.GetBrokenRules())
                {
                    rv = false;
                    sb.AppendLine(message.Description);
                }
            }

            return rv;
        }

        /// <summary>
        /// Uploads a local file to a new server temporary file by appending it chunk by chunk, and
        /// returns the server path. It returns an empty string, with nothing created, when the
        /// source file does not exist.
        /// </summary>
        public static string CreateServerFileFromSource(string sourceFile, IClientHelper currentClientHelper)
        {
            string serverFile = string.Empty;
            if (File.Exists(sourceFile))
            {
                serverFile = ((IBFCommon)currentClientHelper.ClientCommon).CreateTemporaryFile();
                using (FileStream stream = File.OpenRead(sourceFile))
                {
                    stream.Position = 0;
                    long totalLength = stream.Length;
                    long remainingLength = totalLength;
                    var buffer = 1000000;
                    var chunk = new MemoryStream();
                    // SetLength makes the backing array at least buffer bytes long, so GetBuffer
                    // can be filled directly by Read.
                    chunk.SetLength(buffer);

                    while (remainingLength > 0)
                    {
                        // Only the final chunk shrinks. For 2,500,000 bytes the chunks are
                        // 1,000,000, 1,000,000 and then 500,000, with the stream length cut to
                        // 500,000 so that no stale bytes follow.
                        if (remainingLength < buffer)
                        {
                            buffer = (int)remainingLength;
                            chunk.SetLength(buffer);
                        }

                        stream.Read(chunk.GetBuffer(), 0, buffer);
                        chunk.Flush();
                        ((IBFCommon) currentClientHelper.ClientCommon).SaveFileFromStreamAppend(chunk, string.Empty, serverFile);
                        remainingLength -= buffer;
                    }

                    chunk.Close();
                }
                
            }

            return serverFile;
        }

        /// <summary>
        /// Downloads a server file into targetFile in chunks. Returns "NOSOURCE" for a null source,
        /// "ERROR" after logging and showing a failure, and "OK" otherwise.
        /// </summary>
        public static string CreateClientFileFromSourceStream(IClientHelper currentClientHelper, IMessageBoxService messageBoxService, string targetFile, string sourceFile, bool deleteFile)
        {
            if (sourceFile != null)
            {
                long totalLength = ((IBFCommon)currentClientHelper.ClientCommon).GetFileLength(sourceFile);
                long remainingLength = totalLength;

                if (File.Exists(targetFile))
                {
                    // When deleteFile is false, an existing target is left in place before
                    // writing. A failed delete is shown to the user and does not stop the
                    // download.
                    if (deleteFile)
                    {
                        try
                        {
                            File.Delete(targetFile);
                        }
                        catch (IOException ioex)
                        {
                            messageBoxService.ShowError(ioex.Message);
                        }
                    }
                }

                try
                {
                        if (remainingLength > 0)
                        {
                            MemoryStream stream = null;
                            try
                            {
                                stream = new MemoryStream();
                                var buffer = 1000000;
                                while (remainingLength > 0)
                                {
                                    // The shrink tests totalLength, so it applies only when the
                                    // whole file is under 1,000,000 bytes. A 400,000-byte file is
                                    // fetched in one 400,000-byte request.
                                    if (totalLength < buffer)
                                    {
                                        buffer = (int)totalLength;
                                        stream.SetLength(buffer);
                                    }

                                    // The offset is the number of bytes already requested. For
                                    // 2,500,000 bytes the requests start at 0, 1,000,000 and
                                    // 2,000,000, each asking for buffer bytes.
                                    stream = ((IBFAdmin)currentClientHelper.ClientAdmin).GetFileFromStream(string.Empty, sourceFile, buffer, (totalLength - remainingLength));
                                    stream.Flush();
                                    int numOfBytesWritten = ResourceManagementHelper.SaveFileFromStreamAppend(stream, string.Empty, targetFile);
                                    remainingLength -= buffer;
                                }
                            }
                            finally
                            {
                                if (stream != null)
                                {
                                    stream.Close();
                                    stream.Dispose();
                                }
                            }
                        }

                        // A zero-length source skips the loop and still reports "OK" without
                        // writing the target.
                        return "OK";
                }
                catch (Exception ex)
                {
                    ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                    ((IBFAudit)currentClientHelper.ClientAudit).LogException(ex, EventCategory.UserInterface);
                    messageBoxService.ShowError("There was an error while creating file." +
                                                Environment.NewLine +
                                                "Please check error log for more detail.");
                    return "ERROR";
                }
            }

            return "NOSOURCE";
        }

        /// <summary>
        /// Downloads a server file chunk by chunk into one memory stream, then deserializes the
        /// whole stream with a DataContractSerializer for type. The caller casts the result.
        /// </summary>
        public static object GetDataObjectFromFileOnServer(Type type, string fileToStream, IClientHelper currentClientHelper)
        {
            MemoryStream stream = null;
            MemoryStream data = new MemoryStream();
            var dcSerializer = new DataContractSerializer(type);
            long totalLength = ((IBFCommon)currentClientHelper.ClientCommon).GetFileLength(fileToStream);
            long remainingLength = totalLength;
            if (remainingLength > 0)
            {
                stream = new MemoryStream();
                var buffer = 1000000;
                stream.SetLength(buffer);

                while (remainingLength > 0)
                {
                    if (remainingLength < buffer)
                    {
                        buffer = (int)remainingLength;
                    }
                    stream = ((IBFAdmin)currentClientHelper.ClientAdmin).GetFileFromStream(string.Empty, fileToStream, buffer, (totalLength - remainingLength));
                    stream.Flush();
                    stream.WriteTo(data);
                    remainingLength -= buffer;
                }
            }
            // Rewinds after the writes so the serializer reads from the first byte.
            data.Position = 0;
            return dcSerializer.ReadObject(data);
        }

        /// <summary>
        /// Serializes obj with a DataContractSerializer, uploads the bytes in 1,000,000-byte chunks
        /// to a new server temporary file, and returns that file's path.
        /// </summary>
        public static string SaveDataObjectToFileOnServer<T>(T obj, IClientHelper currentClientHelper)
        {
            string serverFile = ((IBFCommon)currentClientHelper.ClientCommon).CreateTemporaryFile();

            var dcs = new DataContractSerializer(typeof(T));
            using (MemoryStream dataStream = new MemoryStream())
            {
                dcs.WriteObject(dataStream, obj);
                // WriteObject leaves the position at the end, so the stream is rewound before the
                // chunked reads.
                dataStream.Position = 0;
                long totalLength = dataStream.Length;
                long remainingLength = totalLength;
                var buffer = 1000000;
                var chunk = new MemoryStream();
                chunk.SetLength(buffer);
                while (remainingLength > 0)
                {
                    if (remainingLength < buffer)
                    {
                        buffer = (int)remainingLength;
                        chunk.SetLength(buffer);
                    }
                    dataStream.Read(chunk.GetBuffer(), 0, buffer);
                    chunk.Flush();
                    ((IBFCommon)currentClientHelper.ClientCommon).SaveFileFromStreamAppend(chunk, string.Empty, serverFile);
                    remainingLength -= buffer;
                }
                chunk.Close();
            }
            
            return serverFile;
        }

        /// <summary>
        /// Stamps each chosen resource with entityID and hands it to the server as a serialized
        /// temporary file. Throws when entityID is 0.
        /// </summary>
        public static void SaveResources(List<DOResource> resources, int entityID, IClientHelper currentClientHelper, bool allowUpdate)
        {
            if (entityID == 0)
                throw new Exception("Resources cannot be saved without an Entity ID.");

            foreach (DOResource resource in resources)
            {
                // Without allowUpdate, only new resources (ResourceID 0) are sent and existing
                // ones are skipped.
                if (allowUpdate || resource.ResourceID == 0)
                {
                    //Save the File to a Temporary File on the Server.
                    resource.EntityID = entityID;
                    string fileName = SaveDataObjectToFileOnServer<DOResource>(resource, currentClientHelper);

                    //Then move the File to the Server Resource Folder to the correct management structure.
                    ((IBFCommon)currentClientHelper.ClientCommon).SaveResourceFromFileStream(string.Empty, fileName);
                }
            }
        }

        public static void CreateMessageWithAttachment(string attachmentFileName, string server)
        {
        }

        #region "Report Dates"

        /// <summary>
        /// Builds the report date choices relative to the current month: the optional "None" span
        /// first, then rolling month ranges, then financial years taken from the application
        /// settings.
        /// </summary>
        public static List<DOReportParameterValue> GetReportDateSelections(DOApplicationSettingContext appContext, bool addNoDateSelection)
        {
            List<DOReportParameterValue> dateList = new List<DOReportParameterValue>();
            DateTime firstOfThisMonth = GlobalFunctions.FirstOfMonth(DateTime.Now);
            DateTime lastOfThisMonth = GlobalFunctions.LastOfMonth(firstOfThisMonth);
            DateTime lastOfLastMonth = GlobalFunctions.LastOfMonth(firstOfThisMonth.AddMonths(-1));
            if (addNoDateSelection)
                dateList.Add(CreateReportDateParam("None", GlobalConstants.MinimumDate, GlobalConstants.MaximumDate));
            dateList.Add(CreateReportDateParam("This Month", firstOfThisMonth, lastOfThisMonth));
            dateList.Add(CreateReportDateParam("Last Month", firstOfThisMonth.AddMonths(-1), lastOfLastMonth));
            // Every rolling range ends on the last day of the previous month. "Last Quarter"
            // covers the three full months before this one, and "Last Calendar Year" covers the
            // twelve full months before this one, not the prior January to December.
            dateList.Add(CreateReportDateParam("Last Quarter", firstOfThisMonth.AddMonths(-3), lastOfLastMonth));
            dateList.Add(CreateReportDateParam("Last Six Months", firstOfThisMonth.AddMonths(-6), lastOfLastMonth));
            dateList.Add(CreateReportDateParam("Last Calendar Year", firstOfThisMonth.AddMonths(-12), lastOfLastMonth));
            // System_FinancialYear is treated as the year's start date. If it is the first of
            // July, the current year runs to the last day of June a year later, and the last year
            // ends the day before the setting.
            dateList.Add(CreateReportDateParam("Current Financial Year", appContext.System_FinancialYear, appContext.System_FinancialYear.AddYears(1).AddDays(-1)));
            dateList.Add(CreateReportDateParam("Last Financial Year", appContext.System_FinancialYear.AddYears(-1), appContext.System_FinancialYear.AddDays(-1)));
            return dateList;
        }

        private static DOReportParameterValue CreateReportDateParam(string description, DateTime dateFrom, DateTime dateTo)
        {
            DOReportParameterValue reportDate = new DOReportParameterValue();
            reportDate.Value = description;
            reportDate.DateTimeValue = dateFrom;
            reportDate.DateTimeValueTo = dateTo;
            return reportDate;
        }

        #endregion

        #region AutoUpdater
        /// <summary>
        /// Picks the client or server update list address. Without an /INTERNAL switch anywhere in
        /// commandLineArg (any case), the fixed public lists are used. With it, a non-blank
        /// /internal: value wins, otherwise the fixed internal lists are used.
        /// </summary>
        public static string GetAutoUpdaterUrl(string commandLineArg, bool getClientAddress)
        {
            string updateURL = string.Empty;
            if (!commandLineArg.ToUpper().Contains("/INTERNAL"))
            {
                if (getClientAddress)
                {
                    updateURL = "https://updates.vendor.example/Updates/ClientUpdates.txt";
                }
                else
                {
                    updateURL = "https://updates.vendor.example/Updates/ServerUpdates.txt";
                }
            }
            else
            {
                // The same /internal: switch that selects this branch also carries the custom
                // address.
                string customURL = CommandLineHelper.GetUpdateURL();
                if (!string.IsNullOrWhiteSpace(customURL))
                {
                    updateURL = customURL;
                }
                else
                {
                    if (getClientAddress)
                    {
                        updateURL = "http://devserver.example/Updates10/ClientUpdates.txt";
                    }
                    else
                    {
                        updateURL = "http://devserver.example/Updates10/ServerUpdates.txt";
                    }
                }
            }

            return updateURL;
        } 
        #endregion

        /// <summary>
        /// Makes target equal to source without replacing the target object: it overwrites by
        /// index, appends any extra items and trims surplus items from the end. Listeners bound to
        /// target see element changes.
        /// </summary>
        public static void UpdateListsLive<T>(this IList<T> target, IList<T> source)
        {
            try
            {
                if (target.Count == source.Count)
                {
                    for (var i = 0; i < source.Count; i++)
                    {
                        target[i] = source[i];
                    }
                }
                else if (target.Count < source.Count)
                {
                    // copy what we have:
                    for (var i = 0; i < target.Count; i++)
                    {
                        target[i] = source[i];
                    }

                    // now add the remainder
                    for (var i = target.Count; i < source.Count; i++)
                    {
                        target.Add(source[i]);
                    }
                }
                else if (target.Count > source.Count)
                {
                    // copy what we have:
                    for (var i = 0; i < source.Count; i++)
                    {
                        target[i] = source[i];
                    }

                    // now delete the last few remaining ones
                    for (var i = target.Count - 1; i >= source.Count; i--)
                    {
                        // Removing from the highest index down keeps the remaining indices valid.
                        // For 5 targets and 3 sources, index 4 is removed, then index 3.
                        target.RemoveAt(i);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so target can be left partly updated.
                WindowsLogHelper.LogEvent(ex, EventCategory.Unknown);
            }
        }

        /// <summary>
        /// Moves the current item in a collection view, wrapping around at both ends. Unhandled
        /// directions leave the position unchanged.
        /// </summary>
        public static void MoveEntity(EntityNavigation direction, ICollectionView cv)
        {
            switch (direction)
            {
                case EntityNavigation.First:
                    cv.MoveCurrentToFirst();
                    break;
                case EntityNavigation.Previous:
                    cv.MoveCurrentToPrevious();
                    // Stepping back from the first item lands before the start, so it wraps to the
                    // last item. Next wraps to the first in the same way.
                    if (cv.IsCurrentBeforeFirst)
                        cv.MoveCurrentToLast();
                    break;
                case EntityNavigation.Next:
                    cv.MoveCurrentToNext();
                    if (cv.IsCurrentAfterLast)
                        cv.MoveCurrentToFirst();
                    break;
                case EntityNavigation.Last:
                    cv.MoveCurrentToLast();
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Reads /key:value switches from the process command line.
    /// </summary>
    public class CommandLineHelper
    {
        private static string GetValue(string key)
        {
            // Both the key and each argument are upper-cased, so matching ignores case. The first
            // argument with the prefix wins, and null is returned when none matches.
            string findKey = string.Format("/{0}:", key.ToUpper());
            foreach (string arg in Environment.GetCommandLineArgs())
            {
                if (arg.ToUpper().StartsWith(findKey))
                {
                    string value = arg.Substring(findKey.Length);
                    // A value wrapped in double quotes is unwrapped, so /support:"a b" yields a b.
                    if (value.StartsWith("\"") && value.EndsWith("\""))
                    {
                        value = value.Substring(1, value.Length - 2);
                    }
                    return value;
                }
            }
            return null;
        }

        public static string GetCompany()
        {
            return GetValue("company");
        }

        /// <summary>
        /// Returns the value of the internal switch, which GetAutoUpdaterUrl uses as a custom
        /// update address.
        /// </summary>
        public static string GetUpdateURL()
        {
            return GetValue("internal");
        }
        
        public static string GetSupport()
        {
            return GetValue("support");
        }

        public static string GetDatabaseVersion()
        {
            return GetValue("version");
        }
    }

    public static class PopupResolver
    {
        /// <summary>
        /// Scans every type in the given assemblies for PopupNameToViewLookupKeyMetadataAttribute,
        /// including inherited ones, and registers each popup name with its view lookup key in the
        /// UI visualizer service.
        /// </summary>
        public static void ResolvePopupLookups(IEnumerable<Assembly> assembliesToExamine)
        {
            try
            {
                // The visualizer is resolved once from the MEFedMVVM container, so all
                // registrations go to the same service instance.
                var env = ViewModelRepository.Instance.Resolver.Container.GetExport<IUIVisualizerService>().Value;
                foreach (Assembly assembly in assembliesToExamine)
                {
                    foreach (Type type in assembly.GetTypes())
                    {
                        foreach (object obj in type.GetCustomAttributes(typeof(PopupNameToViewLookupKeyMetadataAttribute), true))
                        {
                            var attribute = (PopupNameToViewLookupKeyMetadataAttribute)obj;
                            env.Register(attribute.PopupName, attribute.ViewLookupKey);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including an assembly whose types cannot be loaded, is wrapped and
                // rethrown. Registrations made before the failure stay in place.
                throw new InvalidOperationException("PopupResolver is unable to ResolvePopupLookups based on current parameters", ex);
            }
        }
    }

    /// <summary>
    /// Wrapper around some hacky code that allows us to set the wait cursor (busy indicator)
    /// until the method exits.
    ///
    /// eg.
    /// using (new WaitCursor())
    /// {
    ///     // very slow loading operation here...?
    ///     System.Threading.Thread.Sleep(4000);
    /// }
    /// 
    /// WARNING: Developer discretion is advised. Don't use this too much, as it can be
    /// a little slow due to setting 2 highly volatile (static) properties in the Mouse class.
    /// </summary>
    public class WaitCursor : IDisposable
    {
        private readonly Cursor oldCursor;
        private bool disposed;

        public WaitCursor()
        {
            // Saving the previous override lets nested WaitCursor blocks restore the outer cursor
            // rather than clearing it.
            oldCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeat calls no-ops, so the saved cursor is restored at most
        /// once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    Mouse.OverrideCursor = oldCursor;
                }
                disposed = true;
            }
        }
    }

    /// <summary>
    /// This class can be used to wrap Data Collections in order to create bindable 
    /// properties out of them into your View Models.
    /// This class will synchronize its insertion, deletion, etc with the underlying 
    /// Collection
    /// </summary>
    public class ObservableCollectionWrapper<DM> : ObservableCollection<DM>
    {
        /// <summary>
        /// Underlying list that receives mirrored changes. It is held by reference, not copied.
        /// </summary>
        private IList<DM> m_DomainCollection;
        private bool m_EventsDisabled;

        public ObservableCollectionWrapper(IList<DM> domainCollection)
        {
            m_DomainCollection = domainCollection;

            // This checking is not really required as the initial add will not 
            // trigger the CollectionChanged event. However this is future-proofing
            // the code
            m_EventsDisabled = true;
            foreach (DM domainObject in domainCollection)
            {
                base.Add(domainObject);
            }
            m_EventsDisabled = false;
        }

        protected override void OnCollectionChanged(
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Listeners are notified first, then the change is mirrored. While the constructor
            // fills the collection, the flag stops those initial adds from being added to the
            // domain list again.
            base.OnCollectionChanged(e);

            if (m_EventsDisabled)
                return;

            // Only Add and Remove actions are forwarded to the domain list.
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    AddDomainObjects(e);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    RemoveDomainObjects(e);
                    break;
            }
        }


        private void AddDomainObjects(
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            
            foreach (DM domainObject in e.NewItems)
            {
                m_DomainCollection.Add(domainObject);
            }
        }

        private void RemoveDomainObjects(
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            foreach (DM domainObject in e.OldItems)
            {
                // Removal goes by item equality, not by index, so with duplicate items the first
                // equal match in the domain list is removed.
                m_DomainCollection.Remove(domainObject);
            }
        }
    } // end-of-class
}
