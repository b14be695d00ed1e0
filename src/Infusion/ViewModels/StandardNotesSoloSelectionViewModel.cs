/*
 * Wraps a StandardNoteViewModel for a popup in which the user can select a standard note but not
 * insert one. When the "Common.StandardNoteSelected" mediator message arrives, the sink runs
 * CloseActivePopUpCommand.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;

using MEFedMVVM.ViewModelLocator;
using Infusion.DataObjects.Helpers;
using Infusion.BFProxy;
using Infusion.DataObjects;
using Infusion.CommonUtilities;
using Infusion.ViewModels.Helpers;
using Cinch;

namespace Infusion.ViewModels
{
    public class StandardNotesSoloSelectionViewModel : InfViewModelBase
    {
        #region StandardNoteVM

        private StandardNoteViewModel _standardNoteVM;

        public static readonly PropertyChangedEventArgs _standardNoteVMEventArgs =
                                          InfObservableHelper.CreateArgs<StandardNotesSoloSelectionViewModel>(x => x.StandardNoteVM);

        public StandardNoteViewModel StandardNoteVM
        {
            get { return _standardNoteVM; }

            set
            {
                if (_standardNoteVM == value) return;

                _standardNoteVM = value;
                NotifyPropertyChanged(_standardNoteVMEventArgs);
            }
        }

        #endregion

        #region Constructor

        public StandardNotesSoloSelectionViewModel(InfusionEntity entity)
        {
            // Assigned through the property so bindings are notified; the two flags then hide
            // insert and show select on the inner view model.
            StandardNoteVM = new StandardNoteViewModel(entity);
            StandardNoteVM.HideInsert = true;
            StandardNoteVM.HideSelect = false;
        }

        #endregion

        #region Mediator Sink

        /// <summary>
        /// Cinch's mediator calls this method for the "Common.StandardNoteSelected" key; the bool
        /// parameter is ignored, and CloseActivePopUpCommand is executed with the argument true.
        /// </summary>
        [MediatorMessageSink("Common.StandardNoteSelected")]
        void StandardNoteSelectedMessageSink(bool dummy)
        {
            CloseActivePopUpCommand.Execute(true);
        }
        #endregion
    }
}
