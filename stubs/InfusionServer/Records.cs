// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using Infusion.CommonUtilities.Helpers;

namespace InfusionServer
{
    /// <summary>
    /// Hands records between the store and the client as the real server's wire does: as copies, so that what a
    /// client changes reaches the store only when it saves.
    /// </summary>
    internal static class Records
    {
        private static readonly MethodInfo _memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>A copy of the record, member by member, as the service boundary makes: client and store never share it (nor a GL account's bank account, which the account screen edits in place, nor a customer's or staff member's contact details, whose country the party details set in place, nor a staff member's emergency contacts, which the staff screen edits and adds to in place, nor the images and documents that a screen's tabs add to a record's lists, nor the pricing levels of a product, product type or group, whose prices and methods the screens' grids set in place).</summary>
        public static T Copy<T>(T record) where T : class
        {
            T copy = record == null ? null : (T)_memberwiseClone.Invoke(record, null);
            if (copy is Infusion.DataObjects.Financials.DOFinAccountGL account)
                account.BankAccount = Copy(account.BankAccount);
            if (copy is Infusion.DataObjects.Customers.DOCustomerBase customer)
                customer.ContactDetail = Copy(customer.ContactDetail);
            if (copy is Infusion.DataObjects.Staff.DOStaffMember staff)
                staff.ContactDetail = Copy(staff.ContactDetail);
            if (copy is Infusion.DataObjects.Staff.DOStaffEmergencyContact contact)
                contact.ContactDetail = Copy(contact.ContactDetail);
            foreach (PropertyInfo list in copy == null ? new PropertyInfo[0] : copy.GetType().GetProperties().Where(p => p.CanWrite
                && p.PropertyType.IsGenericType && new[] { typeof(Infusion.DataObjects.DOResource), typeof(Infusion.DataObjects.Products.DOProductPricingLevel), typeof(Infusion.DataObjects.Staff.DOStaffEmergencyContact) }.Contains(p.PropertyType.GetGenericArguments()[0])))
                list.SetValue(copy, CopyList((System.Collections.IList)list.GetValue(copy, null)), null);
            return copy;
        }

        /// <summary>A list of the same kind holding a copy of each record of the list (a List of an array, which a restore reads back for an IList).</summary>
        private static System.Collections.IList CopyList(System.Collections.IList list)
        {
            if (list == null)
                return null;
            Type type = list.GetType();
            var copy = (System.Collections.IList)Activator.CreateInstance(type.IsArray ? typeof(List<>).MakeGenericType(type.GetElementType()) : type);
            foreach (object record in list)
                copy.Add(Copy(record));
            return copy;
        }

        public static List<T> CopyAll<T>(this IEnumerable<T> records) where T : class
        {
            return records.Select(Copy).ToList();
        }

        /// <summary>Keeps a copy of the record in place of the one with its ID (a record without one gets the next); returns a copy.</summary>
        public static T Save<T>(this List<T> table, T record, Func<T, int> getID, Action<T, int> setID) where T : class
        {
            if (getID(record) == 0)
                setID(record, table.Select(getID).DefaultIfEmpty().Max() + 1);
            int id = getID(record);
            int index = table.FindIndex(r => getID(r) == id);
            T stored = Copy(record);
            if (index < 0)
                table.Add(stored);
            else
                table[index] = stored;
            return Copy(record);
        }
    }
}
