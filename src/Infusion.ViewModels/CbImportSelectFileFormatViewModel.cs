/*
 * Holds the file format chosen in a dialog and derives from it whether OK may be pressed.
 * SelectedFileFormat's setter raises change notifications for both itself and CanExecuteOK, so a
 * view bound to CanExecuteOK re-reads it whenever the format changes. CanExecuteOK is computed
 * from the format, not read from its backing field.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;

namespace Infusion.ViewModels
{
    public class CbImportSelectFileFormatViewModel : InfValidatingViewModelBase
    {

        #region SelectedFileFormat
        private CashbookImportFileFormat _selectedFileFormat;
        public static readonly PropertyChangedEventArgs _selectedFileFormatEventArgs = ObservableHelper.CreateArgs<CbImportSelectFileFormatViewModel>( x => x.SelectedFileFormat );
        #endregion

        #region CanExecuteOK
        private Boolean _canExecuteOK;
        public static readonly PropertyChangedEventArgs _canExecuteOKEventArgs = ObservableHelper.CreateArgs<CbImportSelectFileFormatViewModel>( x => x.CanExecuteOK );
        #endregion

        #region CONSTRUCTORS
        public CbImportSelectFileFormatViewModel()
        {
        }
        #endregion

        #region PROPERTIES
        public CashbookImportFileFormat SelectedFileFormat
        {
            get
            {
                return _selectedFileFormat;
            }
            set
            {
                if ( _selectedFileFormat == value )
                {
                    return;
                }

                _selectedFileFormat = value;

                NotifyPropertyChanged( _selectedFileFormatEventArgs );
                // CanExecuteOK has no trigger of its own, so it is raised here; for example,
                // switching from None to any other format flips it from false to true.
                NotifyPropertyChanged( _canExecuteOKEventArgs );
            }
        }

        public Boolean CanExecuteOK
        {
            get
            {
                // True for every format except None.
                return ( SelectedFileFormat != CashbookImportFileFormat.None );
            }
            private set
            {
                if ( _canExecuteOK == value )
                {
                    return;
                }

                _canExecuteOK = value;
                NotifyPropertyChanged( _canExecuteOKEventArgs );
            }
        }
        #endregion
    }
}
