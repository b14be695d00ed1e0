using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Transient
{
    /// <summary>A company database that a server offers, with the server it is reached through.</summary>
    [DataContract]
    public class DODatabase
    {
        public DODatabase()
        {
        }

        public DODatabase(string databaseName, int databaseKey, string physicalDatabaseName)
        {
            DatabaseName = databaseName;
            DatabaseKey = databaseKey;
            PhysicalDatabaseName = physicalDatabaseName;
        }

        [DataMember] public int DatabaseKey { get; set; }
        [DataMember] public string DatabaseName { get; set; }
        [DataMember] public string PhysicalDatabaseName { get; set; }
        [DataMember] public string ServiceName { get; set; }
        [DataMember] public int ServiceKey { get; set; }
        [DataMember] public string ServiceVersion { get; set; }
        /// <summary>Locked by a certified partner or support: the company stays as it is until it is unlocked.</summary>
        [DataMember] public bool IsLocked { get; set; }
    }

    /// <summary>Orders databases by the name shown, the "[Select Company]" entry (key 0) first.</summary>
    public class DatabaseDisplayNameComparer : IComparer<DODatabase>
    {
        public int Compare(DODatabase x, DODatabase y)
        {
            int byKey = (x.DatabaseKey == 0 ? 0 : 1).CompareTo(y.DatabaseKey == 0 ? 0 : 1);
            return byKey != 0 ? byKey : string.Compare(x.DatabaseName, y.DatabaseName, StringComparison.CurrentCultureIgnoreCase);
        }
    }

    /// <summary>The client machine that logs in.</summary>
    [DataContract]
    public class DOEnvironment
    {
        public DOEnvironment()
        {
            MachineName = Environment.MachineName;
            UserName = Environment.UserName;
        }

        [DataMember] public string MachineName { get; set; }
        [DataMember] public string UserName { get; set; }
    }

    /// <summary>A row of a list the user ticks: its text columns and whether it is ticked.</summary>
    [DataContract]
    public class DOSelectionItem
    {
        [DataMember] public bool IsSelected { get; set; }
        [DataMember] public string Text { get; set; }
        [DataMember] public string Text2 { get; set; }
        [DataMember] public string Text3 { get; set; }
        [DataMember] public string Text4 { get; set; }
    }
}
