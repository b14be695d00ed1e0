// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.ImportExport;
using Infusion.DataObjects.Staff;
using Infusion.DataObjects.Reporting;
using Infusion.DataObjects.Transient;

namespace InfusionServer
{
    /// <summary>
    /// The server: one store, the session of the user logged in through it, and its implementation of each
    /// contract of Infusion.BFProxy, which the client asks for through GetService.
    /// </summary>
    public class Server : IServiceProvider
    {
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public Server()
        {
            Store = new InfusionStore();
            LoadStartData();
            foreach (object service in new object[]
            {
                new BFAudit(this), new BFCommon(this), new BFAdmin(this), new BFCustomers(this), new BFSecurity(this),
                new BFProduct(this), new BFFinancial(this), new BFFixedAsset(this), new BFLookup(this), new BFStaff(this),
                new BFCustomField(this), new BFUpgrade(this), new BFCallBack(this)
            })
            {
                foreach (Type contract in service.GetType().GetInterfaces())
                    _services[contract] = service;
            }
        }

        public InfusionStore Store { get; private set; }

        /// <summary>The kinds of data each routine type offers (collection 3012 of the internal lookups).</summary>
        public List<KeyValuePair<ImportExportType, DOLookupInternal>> ImportExportDataTypes { get; private set; }

        /// <summary>The version of this server; a client accepts it by its VersionRanges.</summary>
        public Version Version { get; private set; }

        /// <summary>The session of the user logged in through this server, if any.</summary>
        public DOUserSession CurrentSession { get; set; }

        public int CurrentUserID
        {
            get { return CurrentSession == null || CurrentSession.User == null ? 0 : CurrentSession.User.UserID; }
        }

        /// <summary>Reads the company database, user and settings the server starts with from ServerData.xml.</summary>
        private void LoadStartData()
        {
            XElement data;
            using (var stream = typeof(Server).Assembly.GetManifestResourceStream("InfusionServer.ServerData.xml"))
                data = XElement.Load(stream);
            Version = new Version((string)data.Attribute("version"));
            foreach (XElement database in data.Elements("database"))
            {
                Store.Table<DODatabase>().Add(new DODatabase((string)database.Attribute("name"), (int)database.Attribute("key"), (string)database.Attribute("physicalName")));
                Store.Table<DOApplicationSettingContext>().Add(new DOApplicationSettingContext
                {
                    System_DatabaseVersion = (string)database.Attribute("version"),
                    System_FinancialYear = (DateTime)database.Attribute("financialYear"),
                    System_TransDateFrom = GlobalConstants.MinimumDate,
                    System_TransDateTo = GlobalConstants.MinimumDate,
                    System_CompanyLogo = "0"
                });
            }
            foreach (XElement user in data.Elements("user"))
                Store.Table<DOUser>().Add(new DOUser { UserID = (int)user.Attribute("id"), Username = (string)user.Attribute("username"), Password = (string)user.Attribute("password") });
            foreach (XElement setting in data.Elements("setting"))
                Store.Table<DOPreference>().Add(new DOPreference { Name = (string)setting.Attribute("name"), Value = (string)setting.Attribute("value") });
            LoadStartLists(data);
            LoadImportExportDefinitions(data);
            LoadStartRights(data);
            // Report definitions: each with its parameters (codes only) and one parameter set.
            foreach (XElement report in data.Elements("report"))
                Store.Table<DOReport>().Add(new DOReport
                {
                    ReportID = (int)report.Attribute("id"),
                    FileName = (string)report.Attribute("file"),
                    ReportType = (ReportType)Enum.Parse(typeof(ReportType), (string)report.Attribute("type")),
                    DefaultTitle = (string)report.Attribute("title"),
                    Parameters = report.Elements("parameter").Select(p => new DOReportParameter
                    {
                        ReportID = (int)report.Attribute("id"), Code = (string)p.Attribute("code"), IsValid = true
                    }).ToList(),
                    ParameterSets = new List<DOParameterSet> { new DOParameterSet { ParameterSetID = 1 } },
                    UserReportDetail = new DOUserReportDetail()
                });
        }

        /// <summary>Reads the rights the company knows and the security groups, their users and the rights they give.</summary>
        private void LoadStartRights(XElement data)
        {
            var rights = Store.Table<DOSecurityRight>();
            foreach (XElement right in data.Elements("securityRight"))
                rights.Add(new DOSecurityRight { Name = (string)right.Attribute("name") });
            var security = new BFSecurity(this);
            foreach (XElement group in data.Elements("securityGroup"))
            {
                var saved = security.SaveSecurityGroup(new DOSecurityGroup { SecurityGroupID = (int)group.Attribute("id"), Name = (string)group.Attribute("name"), Description = (string)group.Attribute("description") });
                security.SetGroupUsers(saved, group.Elements("member").Select(m => new DOStaffMember { User = new DOUser { UserID = (int)m.Attribute("userID") } }).ToList());
                if ((bool)group.Attribute("allRights"))
                    security.SetGroupSecurityRights(saved.SecurityGroupID, new DOSecurityRightContext { SecurityRights = rights.Select(r => new DOSecurityRight { Name = r.Name, Allowed = true }).ToList() });
            }
        }

        /// <summary>Reads the lists the screens start from: internal lookups in their order, depreciation groups, tax groups, countries, external lookups.</summary>
        private void LoadStartLists(XElement data)
        {
            var lookups = Store.Table<DOLookupInternal>();
            foreach (XElement collection in data.Elements("lookupInternal"))
            {
                foreach (XElement member in collection.Elements("member"))
                    lookups.Add(new DOLookupInternal
                    {
                        LookupID = (int?)member.Attribute("id") ?? lookups.Count + 1,
                        Collection = (LookupInternal)Enum.Parse(typeof(LookupInternal), (string)collection.Attribute("collection")),
                        Member = (int)member.Attribute("value"),
                        Description = (string)member.Attribute("description")
                    });
            }
            foreach (XElement depreciation in data.Elements("depreciation"))
                Store.Table<DOLookupExternal>().Add(new DOLookupExternal
                {
                    LookupID = (int)depreciation.Attribute("id"), Collection = LookupExternal.Depreciation, Code = (string)depreciation.Attribute("code"),
                    Description = (string)depreciation.Attribute("description"), IsSystem = (bool)depreciation.Attribute("system"), IsActive = (bool)depreciation.Attribute("active")
                });
            foreach (XElement group in data.Elements("taxGroup"))
                Store.Table<DOFinTaxGroup>().Add(new DOFinTaxGroup
                {
                    TaxGroupID = (int)group.Attribute("id"), TaxGroup = (string)group.Attribute("name"), IsSystem = (bool)group.Attribute("system"), IsActive = true,
                    TaxRates = new List<DOFinTaxGroupRate>()
                });
            foreach (XElement country in data.Elements("country"))
                Store.Table<DOCountry>().Add(new DOCountry { CountryID = (int)country.Attribute("id"), Name = (string)country.Attribute("name") });
            foreach (XElement collection in data.Elements("lookupExternal"))
            {
                foreach (XElement member in collection.Elements("member"))
                    Store.Table<DOLookupExternal>().Add(new DOLookupExternal
                    {
                        LookupID = (int)member.Attribute("id"), Collection = (LookupExternal)Enum.Parse(typeof(LookupExternal), (string)collection.Attribute("collection")),
                        Code = (string)member.Attribute("code"), Description = (string)member.Attribute("description"),
                        CustomField1 = (string)member.Attribute("customField1"), IsSystem = (bool?)member.Attribute("system") ?? false, IsActive = true
                    });
            }
        }

        /// <summary>Reads the import/export data types with the routine types that offer them, and their fields.</summary>
        private void LoadImportExportDefinitions(XElement data)
        {
            ImportExportDataTypes = new List<KeyValuePair<ImportExportType, DOLookupInternal>>();
            foreach (XElement dataType in data.Elements("importExportDataType"))
            {
                int member = (int)dataType.Attribute("member");
                foreach (string routineType in ((string)dataType.Attribute("routineTypes")).Split(' '))
                    ImportExportDataTypes.Add(new KeyValuePair<ImportExportType, DOLookupInternal>((ImportExportType)Enum.Parse(typeof(ImportExportType), routineType),
                        new DOLookupInternal { Collection = LookupInternal.ImportExportDataTypes, Member = member, Description = (string)dataType.Attribute("description") }));
                foreach (XElement field in dataType.Elements("field"))
                    Store.Table<DOImportExportField>().Add(new DOImportExportField
                    {
                        ImportExportFieldID = (int)field.Attribute("id"), RoutineDataTypeID = member,
                        ObjectPropertyName = (string)field.Attribute("property"), FieldDisplayName = (string)field.Attribute("name"),
                        IsRequired = (bool?)field.Attribute("required") ?? false
                    });
            }
        }

        public object GetService(Type serviceType)
        {
            object service;
            return _services.TryGetValue(serviceType, out service) ? service : null;
        }
    }
}
