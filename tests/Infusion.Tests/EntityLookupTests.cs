using System.Linq;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Products;
using Infusion.DataObjects.Staff;
using Infusion.ViewModels;
using Xunit;

namespace Infusion.Tests
{
    public class EntityLookupTests : TestSession
    {
        [Fact]
        public void SelectEntity_OkOpensTheChosenStaffMemberForEdit()
        {
            Server.Store.Table<DOStaffMember>().Add(new DOStaffMember { StaffMemberID = 4, StaffCode = "ANN", IsActive = true });
            var opened = new StaffEditSink();
            var vm = new SelectEntityViewModel { Parameters = new object[] { ViewMode.Edit, LookupGridType.StaffLookupGrid }, CurrentViewMode = ViewMode.Edit, EntityType = LookupGridType.StaffLookupGrid };
            vm.EntityCode = "ann";

            Assert.Equal(true, Run(vm, vm.OKCommand));
            Assert.Equal(4, opened.Staff.StaffMemberID);
        }

        [Fact]
        public void EntityLookup_AKnownCodeIsTaken_AnUnknownOneOpensTheSearch()
        {
            Server.Store.Table<DOProductType>().Add(new DOProductType { ProductTypeID = 3, Code = "HW" });
            var vm = new EntityLookupViewModel { EntityLookupType = LookupGridType.ProductTypesLookup, ValidateEntityCode = true };

            vm.ReturnedEntityCode = "hw";
            Assert.Equal("hw", vm.ReturnEntityCode.DataValue);
            Assert.Empty(Visualizer.Opened);

            Visualizer.Results.Enqueue(false);
            vm.ReturnedEntityCode = "XX";
            Assert.Equal("Common.EntityLookupSearchView", Visualizer.Opened.Single().Key);
        }
    }

    /// <summary>Stands where the main window opens a staff member for edit.</summary>
    public class StaffEditSink
    {
        public DOStaffMember Staff;

        public StaffEditSink()
        {
            Mediator.Instance.Register(this);
        }

        [MediatorMessageSink("Staff.EditMessage")]
        private void Edit(DOStaffMember staff)
        {
            Staff = staff;
        }
    }
}
