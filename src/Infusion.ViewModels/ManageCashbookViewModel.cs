/*
 * Holds two cashbook display settings for editing. The constructor copies them from
 * CurrentApplicationSettingContext, and the property setters change only this view model.
 * SaveChanges writes both values back to the settings context and, after each write, broadcasts a
 * Mediator message so that listeners can show or hide the matching columns.
 */
#region

using System.ComponentModel;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Helpers;

#endregion

namespace Infusion.ViewModels
{
    public class ManageCashbookViewModel : InfEditableValidatingViewModelBase
    {
        #region Constructor

        /// <summary>
        /// The properties start from the stored settings, so an unchanged screen saves the same
        /// values back.
        /// </summary>
        public ManageCashbookViewModel()
        {
            ShowQuantityAndUnits = CurrentApplicationSettingContext.Cashbook_ShowQuantityAndUnits;
            ShowRegionColumn = CurrentApplicationSettingContext.Cashbook_ShowRegionColumn;
        }

        #endregion

        #region Properties

        private bool _showQuantityAndUnits;

        /// <summary>
        /// Created once per class and reused for every ShowQuantityAndUnits notification.
        /// </summary>
        public static readonly PropertyChangedEventArgs _showQuantityAndUnitsEventArgs =
            ObservableHelper.CreateArgs<ManageCashbookViewModel>(x => x.ShowQuantityAndUnits);

        public virtual bool ShowQuantityAndUnits
        {
            get { return _showQuantityAndUnits; }
            set
            {
                if (_showQuantityAndUnits == value)
                {
                    return;
                }

                _showQuantityAndUnits = value;

                NotifyPropertyChanged(_showQuantityAndUnitsEventArgs);
            }
        }

        private bool _showRegionColumn;

        public static readonly PropertyChangedEventArgs _showRegionColumnEventArgs =
            ObservableHelper.CreateArgs<ManageCashbookViewModel>(x => x.ShowRegionColumn);

        public bool ShowRegionColumn
        {
            get { return _showRegionColumn; }
            set
            {
                if (_showRegionColumn == value)
                {
                    return;
                }

                _showRegionColumn = value;

                NotifyPropertyChanged(_showRegionColumnEventArgs);
            }
        }

        #endregion

        /// <summary>
        /// Each setting is written before its message is sent, so a colleague that re-reads the
        /// settings context when notified sees the new value. The message keys must match the
        /// registered listeners exactly, and the true payload is sent whatever the setting's value
        /// is.
        /// </summary>
        public void SaveChanges()
        {
            #region Save Cashbook Setting

            #region Show quantity and units

            CurrentApplicationSettingContext.Cashbook_ShowQuantityAndUnits = ShowQuantityAndUnits;

            Mediator.Instance.NotifyColleagues("Cashbook.ShowHideQuantityColumns", true);

            #endregion

            #region Show region

            CurrentApplicationSettingContext.Cashbook_ShowRegionColumn = ShowRegionColumn;

            Mediator.Instance.NotifyColleagues("Cashbook.ShowHideTaxRegionColumns", true);

            #endregion

            #endregion
        }
    }
}
