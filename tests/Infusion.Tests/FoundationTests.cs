/*
 * Exercises small dialog view models against TestSession's in-memory server store, scripted
 * message box and mediator. Each test seeds the store or builds a view model, then runs a command
 * through Run: the result is true where the dialog accepts and null where it stays open.
 * RefreshSink records the mediator message the quote deletion sends.
 */
using System;
using System.Linq;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Customers;
using Infusion.ViewModels;
using Xunit;

namespace Infusion.Tests
{
    public class FoundationTests : TestSession
    {
        [Fact]
        public void DeleteExpiredQuotes_RemovesTheQuotesUpToTheDate()
        {
            // Quotes expire one day before, on, and one day after this date; only the last
            // survives, so a quote expiring on the date counts as expired.
            var day = new DateTime(2026, 3, 31);
            var quotes = Server.Store.Table<DOCustomerQuote>();
            // Pending quotes (the start data's status 351).
            quotes.Add(new DOCustomerQuote { QuoteID = 1, ExpiryDate = day.AddDays(-1), QuoteStatusID = 351 });
            quotes.Add(new DOCustomerQuote { QuoteID = 2, ExpiryDate = day, QuoteStatusID = 351 });
            quotes.Add(new DOCustomerQuote { QuoteID = 3, ExpiryDate = day.AddDays(1), QuoteStatusID = 351 });
            var vm = new DeleteExpiredQuotesViewModel { ExpiryDate = day };
            // Created before the command runs, since it only hears messages sent after it
            // registers.
            var pendingQuotes = new RefreshSink();

            Assert.Equal(true, Run(vm, vm.OKCommand));
            Assert.True(pendingQuotes.Refreshed);

            Assert.Equal(new[] { 3 }, quotes.Select(q => q.QuoteID));
            Assert.Equal("There were 2 expired quotes deleted.", MessageBox.Shown.Last());
        }

        [Fact]
        public void DeleteExpiredQuotes_WithNoneToDelete_SaysSoAndStaysOpen()
        {
            var vm = new DeleteExpiredQuotesViewModel { ExpiryDate = new DateTime(2026, 3, 31) };

            // The store holds no quotes, so there is nothing to delete and the dialog stays open.
            Assert.Null(Run(vm, vm.OKCommand));
            Assert.Equal("There weren't any expired quotes to delete.", MessageBox.Shown.Last());
        }

        [Fact]
        public void DeleteExpiredQuotes_NeedsADateAndAYes()
        {
            Server.Store.Table<DOCustomerQuote>().Add(new DOCustomerQuote { QuoteID = 1, ExpiryDate = new DateTime(2026, 1, 1) });
            var vm = new DeleteExpiredQuotesViewModel();
            Assert.False(vm.OKCommand.CanExecute(null));

            vm.ExpiryDate = new DateTime(2026, 3, 31);
            // The queued No answers the confirmation, so the quote is kept and the dialog stays
            // open.
            MessageBox.Answers.Enqueue(CustomDialogResults.No);
            Assert.Null(Run(vm, vm.OKCommand));
            Assert.Single(Server.Store.Table<DOCustomerQuote>());
        }

        [Fact]
        public void EnterDate_RefusesAnEmptyDate_ThenClosesWithTheDate()
        {
            var vm = new EnterDateViewModel();
            // Single throws unless exactly one rule is broken, so the empty date is a new view
            // model's only broken rule.
            Assert.Equal("Date cannot be empty.", vm.Value.GetBrokenRules().Single().Description);
            Assert.Null(Run(vm, vm.OKCommand));

            vm.Value.DataValue = new DateTime(2026, 12, 10);
            Assert.Equal(true, Run(vm, vm.OKCommand));
        }

        [Fact]
        public void EnterDescription_RefusesWhatItsCallersRuleRefuses_ThenClosesWithTheText()
        {
            var vm = new EnterDescriptionViewModel();
            // Plays the rule a caller would add; the predicate returns true for an empty value,
            // which marks the rule broken and disables OK.
            vm.Description.AddRule(new SimpleRule("DataValue", "Description cannot be empty.",
                x => string.IsNullOrEmpty(((DataWrapper<string>)x).DataValue)));
            Assert.False(vm.OKCommand.CanExecute(null));

            vm.Description.DataValue = "New Signature";
            Assert.True(vm.OKCommand.CanExecute(null));
            Assert.Equal(true, Run(vm, vm.OKCommand));
        }

        [Fact]
        public void ToastNotification_ShowsTheImageOfItsType()
        {
            var vm = new Infusion.ViewModels.MainVMs.Common.ToastNotificationViewModel { NotificationType = NotificationType.Update };
            Assert.EndsWith("ArrowDown-Update.png", vm.ImageSource);

            // Changing the type afterwards changes the image, so ImageSource follows
            // NotificationType rather than being fixed at creation.
            vm.NotificationType = NotificationType.Important;
            Assert.EndsWith("chat_exclamation.png", vm.ImageSource);
        }
    }

    /// <summary>Stands where the pending-quotes list listens for its refresh.</summary>
    public class RefreshSink
    {
        public bool Refreshed;

        public RefreshSink()
        {
            // Cinch hooks up the methods marked MediatorMessageSink, so Refresh runs when that
            // message is sent.
            Mediator.Instance.Register(this);
        }

        [MediatorMessageSink("Customers.RefreshPendingQuotesMessage")]
        private void Refresh(bool dummy)
        {
            // Stores the payload, so Refreshed is true only if the message carried true.
            Refreshed = dummy;
        }
    }
}
