/*
 * Lets the user pick an entity type from a short menu and shows that type's standard notes
 * read-only. The menu always lists Staff, then Fixed Assets and Products only when the session has
 * those modules. The constructor wraps the menu in its default collection view. Each change of
 * current item maps the menu text to an entity, loads that entity's notes from the lookup client
 * and replaces StandardNoteVM with a new read-only child view model.
 */
using System;
using System.ComponentModel;
using System.Windows.Data;
using Cinch;
using Infusion.ViewModels;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using System.Collections.Generic;
using Infusion.DataObjects;
using Infusion.ViewModels.Helpers;
using Infusion.DataObjects.Helpers;

namespace Infusion.ViewModels
{
    [MEFedMVVM.ViewModelLocator.ExportViewModel("ManageStandardNotesViewModel", true)]
    public class ManageStandardNotesViewModel : InfViewModelBase
    {
        /// <summary>
        /// Default view of EntityMenuItems; moving its current item is what swaps the child note
        /// view.
        /// </summary>
        public ICollectionView collectionView;

        public ManageStandardNotesViewModel()
        {
            this.DisplayName = "Manage Standard Notes";
            // Reading EntityMenuItems here builds the menu list, so the view wraps the lazily
            // created collection.
            collectionView = CollectionViewSource.GetDefaultView(EntityMenuItems);
            collectionView.CurrentChanged += new EventHandler(collectionView_CurrentChanged);
        }

        #region Observed Properties

        /// <summary>
        /// The ViewModel for the specific Standard note
        /// </summary>
        private StandardNoteViewModel _standardNote;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _standardNoteEventArgs = ObservableHelper.CreateArgs<NoteViewModel>(x => x.StandardNoteVM);
        public StandardNoteViewModel StandardNoteVM
        {
            get { return _standardNote; }
            set
            {
                if (_standardNote == value)
                    return;

                _standardNote = value;
                NotifyPropertyChanged(_standardNoteEventArgs);
            }
        }

        #endregion Observed Properties

        #region Unobserved Properties

        private ObservableCollectionWrapper<string> _entityMenuItems;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _entityMenuEventArgs = ObservableHelper.CreateArgs<ManageStandardNotesViewModel>(x => x.EntityMenuItems);
        public ObservableCollectionWrapper<string> EntityMenuItems
        {
            get
            {
                if (_entityMenuItems == null)
                {
                    List<string> tempList = new List<string>();
                    tempList.Add("Staff");

                    // With only the products module, for example, the menu is Staff, Products.
                    if (CurrentUserSession.HasModuleFixedAssets)
                    {
                        tempList.Add("Fixed Assets");
                    }

                    if (CurrentUserSession.HasModuleProducts)
                    {
                        tempList.Add("Products");
                    }

                    // Built once; later reads return this same wrapper, which the collection view
                    // wraps.
                    _entityMenuItems = new ObservableCollectionWrapper<string>(tempList);
                }

                return _entityMenuItems;
            }
            set
            {
                if (_entityMenuItems == value)
                {
                    return;
                }

                _entityMenuItems = value;
                NotifyPropertyChanged(_entityMenuEventArgs);
            }
        }


        public string SelectedMenuItem { get; set; }

        #endregion Unobserved Properties

        private void collectionView_CurrentChanged(object sender, EventArgs e)
        {
            ListCollectionView item = (ListCollectionView)sender;
            // The view's current item is the menu string, passed on to pick the entity.
            SetActiveChildView((string)item.CurrentItem);
        }

        private void SetActiveChildView(string childView)
        {
            InfusionEntity entity = InfusionEntity.None;
            // Only the three menu texts match; any other value, including null when no item is
            // current, leaves entity as None.
            switch (childView)
            {
                case "Staff":
                entity = InfusionEntity.Staff;
                    break;
                case "Fixed Assets":
                entity = InfusionEntity.FixedAsset;
                    break;
                case "Products":
                entity = InfusionEntity.Product;
                    break;
            }

            // With None nothing is loaded and the previously shown StandardNoteVM stays in place.
            if(entity != InfusionEntity.None)
            {
                var list = CurrentClientHelper.ClientLookup.GetStandardNotes(entity);
                var noteViewModel = new StandardNoteViewModel(entity);
                noteViewModel.HideInsert = true;
                // The child is read-only with insert hidden, so notes are only viewed from this
                // screen.
                noteViewModel.CurrentViewMode = ViewMode.ReadOnly;
                noteViewModel.StandardNotes = new ObservableCollectionWrapper<DONoteValue>(list);
                // A new child view model replaces the old one on each selection, and the setter
                // notifies so the bound view updates.
                StandardNoteVM = noteViewModel;
            }
        }

    }
}
