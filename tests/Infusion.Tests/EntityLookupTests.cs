/*
 * Drives the entity lookup and selection screens through their commands and checks which mediator
 * messages come out. Each test seeds the server store and runs a view model's command. Sink
 * classes registered on the shared Mediator record what they receive. The ribbon and
 * reconciliation tests then build a SelectEntityViewModel from the captured
 * SelectEntityViewMessage values, the way the main window would. For that reason the sink must be
 * created before the command that sends that message.
 */
using System.Collections.Generic;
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
    /// <summary>
    /// xUnit builds a new instance for each test, so each one runs on its own TestSession with its
    /// own store, visualizer and message box record.
    /// </summary>
    public class EntityLookupTests : TestSession
    {
        [Fact]
        public void SelectEntity_OkOpensTheChosenStaffMemberForEdit()
        {
            // The stored code is upper case while the screen is given "ann", so the lookup is
            // expected to match codes without regard to case.
            Server.Store.Table<DOStaffMember>().Add(new DOStaffMember { StaffMemberID = 4, StaffCode = "ANN", IsActive = true });
            // Created before OK runs so its handler is registered when Staff.EditMessage is sent;
            // otherwise Staff stays null and the last assert throws.
            var opened = new StaffEditSink();
            // Edit mode on the staff grid is what sends OK's result to Staff.EditMessage;
            // Parameters repeats mode and grid type as the main window passes them.
            var vm = new SelectEntityViewModel { Parameters = new object[] { ViewMode.Edit, LookupGridType.StaffLookupGrid }, CurrentViewMode = ViewMode.Edit, EntityType = LookupGridType.StaffLookupGrid };
            vm.EntityCode = "ann";

            // Run returns the command's outcome; true means the code was accepted and the entity
            // opened.
            Assert.Equal(true, Run(vm, vm.OKCommand));
            Assert.Equal(4, opened.Staff.StaffMemberID);
        }

        [Fact]
        public void EntityLookup_AKnownCodeIsTaken_AnUnknownOneOpensTheSearch()
        {
            Server.Store.Table<DOProductType>().Add(new DOProductType { ProductTypeID = 3, Code = "HW" });
            // With ValidateEntityCode set, each assignment of ReturnedEntityCode is checked
            // against the product types in the store.
            var vm = new EntityLookupViewModel { EntityLookupType = LookupGridType.ProductTypesLookup, ValidateEntityCode = true };

            // HW exists, case aside, so the code is kept as typed and no search window opens.
            vm.ReturnedEntityCode = "hw";
            Assert.Equal("hw", vm.ReturnEntityCode.DataValue);
            Assert.Empty(Visualizer.Opened);

            // Queued as the result of the next dialog the visualizer opens, so the search window
            // closes without a pick.
            Visualizer.Results.Enqueue(false);
            // XX matches no product type, so the search view opens instead of the code being
            // taken.
            vm.ReturnedEntityCode = "XX";
            Assert.Equal("Common.EntityLookupSearchView", Visualizer.Opened.Single().Key);
        }

        [Fact]
        public void RibbonModifyEnquiryDuplicate_OpenTheChosenEntityInThatMode()
        {
            Server.Store.Table<DOStaffMember>().Add(new DOStaffMember { StaffMemberID = 4, StaffCode = "ANN", IsActive = true });
            var ribbon = new RibbonMenuViewModel();
            // Registered before any ribbon command runs, so it catches each
            // SelectEntityViewMessage and each open message.
            var sink = new EntityOpenedSink();
            // Each entry is a command prefix, a colon and an entity code; the prefix plus
            // "Command" must name a RibbonMenuViewModel property, found by reflection at run time.
            foreach (string job in new[] { "ProductEnquiry:KIT", "ModifyProduct:KIT", "DuplicateProduct:KIT", "EnquiryStaff:ANN",
                "DuplicateStaffMember:ANN", "ModifyFixedAsset:CAR", "EnquiryFixedAsset:CAR" })
            {
                Run(ribbon, (SimpleCommand<object, object>)typeof(RibbonMenuViewModel).GetProperty(job.Split(':')[0] + "Command").GetValue(ribbon));
                // As MainWindowViewModel's SelectEntityViewMessageSink builds the screen from the message.
                var vm = new SelectEntityViewModel { Parameters = sink.Selection, CurrentViewMode = (ViewMode)sink.Selection[0], EntityType = (LookupGridType)sink.Selection[1] };
                vm.EntityCode = job.Split(':')[1];
                Assert.Equal(true, Run(vm, vm.OKCommand));
            }

            // No message box means every code was accepted, although only ANN was seeded.
            Assert.Empty(MessageBox.Shown);
            // In job order. Staff duplicate is heard by ID, 4 from the seeded ANN, while staff
            // view passes the whole record; products and fixed assets pass their code.
            Assert.Equal(new[] { "view KIT", "edit KIT", "duplicate KIT", "view ANN", "duplicate 4", "edit CAR", "view CAR" }, sink.Heard);
        }

        [Fact]
        public void ReconciliationTransfer_ChoosesTheAssetToTransfer()
        {
            // Must exist before TransferAssetCommand runs, since the selection screen below is
            // built from the values it captures.
            var sink = new EntityOpenedSink();
            var reconciliation = new AssetReconciliationViewModel();
            Run(reconciliation, reconciliation.TransferAssetCommand);

            var vm = new SelectEntityViewModel { Parameters = sink.Selection, CurrentViewMode = (ViewMode)sink.Selection[0], EntityType = (LookupGridType)sink.Selection[1] };
            vm.EntityCode = "CAR";
            Run(vm, vm.OKCommand);

            // The transfer mode carried in the captured values sends OK's result to
            // ReconciliationTransferAssetMessage.
            Assert.Equal(new[] { "transfer CAR" }, sink.Heard);
        }
    }

    /// <summary>Stands where the main window opens a staff member for edit.</summary>
    public class StaffEditSink
    {
        /// <summary>
        /// Set by the handler; null until Staff.EditMessage arrives.
        /// </summary>
        public DOStaffMember Staff;

        public StaffEditSink()
        {
            // Registering with the shared Mediator lets the attributed private methods receive
            // messages by name.
            Mediator.Instance.Register(this);
        }

        [MediatorMessageSink("Staff.EditMessage")]
        private void Edit(DOStaffMember staff)
        {
            Staff = staff;
        }
    }

    /// <summary>Stands where the main window hears the ribbon's choice of entity and opens the entity chosen.</summary>
    public class EntityOpenedSink
    {
        /// <summary>
        /// One entry per message, a verb plus a code or ID, in arrival order, so a test can compare
        /// the whole sequence.
        /// </summary>
        public readonly List<string> Heard = new List<string>();
        /// <summary>
        /// Latest SelectEntityViewMessage payload; the tests read index 0 as the ViewMode and index
        /// 1 as the LookupGridType.
        /// </summary>
        public object[] Selection;

        public EntityOpenedSink()
        {
            Mediator.Instance.Register(this);
        }

        [MediatorMessageSink("Common.SelectEntityViewMessage")]
        private void Select(object[] values) { Selection = values; }

        [MediatorMessageSink("Products.ViewProductMessage")]
        private void ViewProduct(string code) { Heard.Add("view " + code); }

        [MediatorMessageSink("Products.EditProductMessage")]
        private void EditProduct(string code) { Heard.Add("edit " + code); }

        [MediatorMessageSink("Products.DuplicateProductMessage")]
        private void DuplicateProduct(string code) { Heard.Add("duplicate " + code); }

        [MediatorMessageSink("Staff.ViewMessage")]
        private void ViewStaff(DOStaffMember staff) { Heard.Add("view " + staff.StaffCode); }

        /// <summary>
        /// Takes the staff member's ID rather than a record, hence "duplicate 4" in the ribbon
        /// test.
        /// </summary>
        [MediatorMessageSink("Staff.DuplicateMessage")]
        private void DuplicateStaff(int staffMemberID) { Heard.Add("duplicate " + staffMemberID); }

        [MediatorMessageSink("FixedAsset.EditMessage")]
        private void EditAsset(string code) { Heard.Add("edit " + code); }

        [MediatorMessageSink("FixedAsset.ViewMessage")]
        private void ViewAsset(string code) { Heard.Add("view " + code); }

        [MediatorMessageSink("FixedAsset.ReconciliationTransferAssetMessage")]
        private void TransferAsset(string code) { Heard.Add("transfer " + code); }
    }
}
