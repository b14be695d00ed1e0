using System.Linq;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Transient;
using Infusion.ViewModels;
using Xunit;

namespace Infusion.Tests
{
    public class Invoices2Tests : TestSession
    {
        private DOApplicationSettingContext Settings
        {
            get { return Server.Store.Table<DOApplicationSettingContext>().Single(); }
        }

        private DOCustomer AddCustomer(int id, string code, string number)
        {
            if (!Server.Store.Table<DOCountry>().Any())
                Server.Store.Table<DOCountry>().Add(new DOCountry { CountryID = 149, Name = "New Zealand" });
            var customer = new DOCustomer { CustomerID = id, CustomerCode = code, CustomerIDNatural = number, ContactDetail = new DOContactDetail(), PromptNotes = string.Empty };
            Server.Store.Table<DOCustomer>().Add(customer);
            return customer;
        }

        // The customer screen (AddEditCustomerViewModel): saving is followed through the code (WaitCursor, WPF).

        [Fact]
        public void AddCustomer_BuildsTheCodeFromTheTradingName_PastTheCodesTaken()
        {
            Settings.Customers_AutoBuildCustomerCode = true;
            AddCustomer(1, "ACMETRA", "1");
            var vm = new AddEditCustomerViewModel { CurrentCustomer = new DOCustomer { CustomerIDNatural = "2", ContactDetail = new DOContactDetail() }, CurrentViewMode = ViewMode.AddNew };

            vm.TradingName.DataValue = "Acme Trading";

            Assert.Equal("ACMETRA001", vm.CustomerCode.DataValue);
        }

        [Fact]
        public void NewCustomer_RefusesAnotherCustomersCodeAndNumber_ButNotItsOwn()
        {
            AddCustomer(1, "SMITH", "100");
            var vm = new AddEditCustomerViewModel { CurrentCustomer = AddCustomer(2, "JONES", "200"), CurrentViewMode = ViewMode.AddNew };
            Assert.True(vm.CustomerCode.IsValid);
            Assert.True(vm.CustomerIDNatural.IsValid);

            vm.CustomerCode.DataValue = "smith";
            vm.CustomerIDNatural.DataValue = "100";

            Assert.Equal("Customer Code must be unique.", vm.CustomerCode.Error);
            Assert.Equal("Account ID must be unique.", vm.CustomerIDNatural.Error);
        }

        [Fact]
        public void CancelANewCustomer_RemovesIt()
        {
            Settings.Customers_AutoNumberCustomerAccountID = true;
            int number = Session.CurrentClientHelper.ClientAdmin.GetNextAuditNum(AuditNumType.Customer);
            var vm = new AddEditCustomerViewModel { CurrentCustomer = AddCustomer(5, "NEW", number.ToString()), CurrentViewMode = ViewMode.AddNew };

            Run(vm, vm.CancelCommand);

            Assert.Empty(Server.Store.Table<DOCustomer>());
        }

        [Fact]
        public void SetAsDefaultEnquiry_KeepsTheTabTheCustomersOpenOn()
        {
            var vm = new AddEditCustomerViewModel { CurrentCustomer = AddCustomer(1, "SMITH", "100"), CurrentViewMode = ViewMode.Edit };

            Run(vm, vm.SetAsDefaultEnquiryCommand, 2);

            Assert.Equal(2, Session.CurrentUserSession.UserPreferenceContext.Customer_DefaultSelectedTabEnquiry);
        }
    }
}
