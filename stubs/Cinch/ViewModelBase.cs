// Stand-in for the Cinch MVVM library (not served by any registry), written from this project's callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Cinch
{
    /// <summary>Asks the window showing a view model to close with a dialog result.</summary>
    public class CloseRequestEventArgs : EventArgs
    {
        public CloseRequestEventArgs(bool? result) { Result = result; }
        public bool? Result { get; private set; }
    }

    /// <summary>Base of every view model: change notification, a display name, closing and focus requests.</summary>
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        private string _displayName;

        protected ViewModelBase()
        {
            CloseActivePopUpCommand = new SimpleCommand<object, object>(x => OnCloseActivePopUp(x));
            CloseWorkSpaceCommand = new SimpleCommand<object, object>(x => OnCloseWorkSpace());
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raised when the view model asks to be closed; the result is the dialog result.</summary>
        public event EventHandler<CloseRequestEventArgs> CloseRequest;

        /// <summary>Raised when the view model asks its view to focus the named property.</summary>
        public event EventHandler<FocusRequestedEventArgs> FocusRequested;

        /// <summary>Raised when the view model asks to leave the workspace (tab) it is shown in.</summary>
        public event EventHandler<EventArgs> CloseWorkSpace;

        public SimpleCommand<object, object> CloseActivePopUpCommand { get; private set; }

        public SimpleCommand<object, object> CloseWorkSpaceCommand { get; private set; }

        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                if (_displayName == value)
                    return;
                _displayName = value;
                NotifyPropertyChanged("DisplayName");
            }
        }

        protected void NotifyPropertyChanged(PropertyChangedEventArgs args)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, args);
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            NotifyPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        internal void RaisePropertyChanged(PropertyChangedEventArgs args)
        {
            NotifyPropertyChanged(args);
        }

        protected void RaiseFocusEvent(string focusProperty)
        {
            var handler = FocusRequested;
            if (handler != null)
                handler(this, new FocusRequestedEventArgs(focusProperty));
        }

        private void OnCloseActivePopUp(object result)
        {
            bool? dialogResult = result as bool?;
            if (result is string)
                dialogResult = bool.Parse((string)result);
            RaiseCloseRequest(dialogResult);
        }

        private void OnCloseWorkSpace()
        {
            var handler = CloseWorkSpace;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        public void RaiseCloseRequest(bool? dialogResult)
        {
            var handler = CloseRequest;
            if (handler != null)
                handler(this, new CloseRequestEventArgs(dialogResult));
        }

        public void Dispose()
        {
            OnDispose();
            GC.SuppressFinalize(this);
        }

        protected virtual void OnDispose()
        {
            Mediator.Instance.Unregister(this);
        }

        private bool _isCloseable;

        /// <summary>Whether the workspace showing this view model lets the user close it.</summary>
        public bool IsCloseable
        {
            get { return _isCloseable; }
            set
            {
                if (_isCloseable == value)
                    return;
                _isCloseable = value;
                NotifyPropertyChanged("IsCloseable");
            }
        }
        private SimpleCommand<object, object> _closeWorkSpaceCommand;
    }

    public class FocusRequestedEventArgs : EventArgs
    {
        public FocusRequestedEventArgs(string propertyName) { PropertyName = propertyName; }
        public string PropertyName { get; private set; }
    }

    /// <summary>A view model whose rules and DataWrapper properties are validated.</summary>
    public abstract class ValidatingViewModelBase : ViewModelBase, IDataErrorInfo
    {
        private readonly List<Rule> _rules = new List<Rule>();

        public void AddRule(Rule rule)
        {
            _rules.Add(rule);
        }

        /// <summary>The rules of this view model that are broken now.</summary>
        public IEnumerable<Rule> GetBrokenRules()
        {
            return _rules.Where(rule => rule.ValidateRule(this)).ToList();
        }

        /// <summary>True when no rule of this view model is broken (a view model adds its DataWrappers' rules itself).</summary>
        public virtual bool IsValid
        {
            get { return !GetBrokenRules().Any(); }
        }

        public string Error
        {
            get { return Rule.Describe(GetBrokenRules(), null); }
        }

        public string this[string columnName]
        {
            get { return Rule.Describe(GetBrokenRules(), columnName); }
        }
    }

    /// <summary>A validating view model whose DataWrapper values can be edited, then kept or restored.</summary>
    public abstract class EditableValidatingViewModelBase : ValidatingViewModelBase, IEditableObject
    {
        public void BeginEdit()
        {
            DataWrapperHelper.SetBeginEdit(DataWrapperHelper.GetWrapperProperties(this));
            OnBeginEdit();
        }

        public void EndEdit()
        {
            DataWrapperHelper.SetEndEdit(DataWrapperHelper.GetWrapperProperties(this));
            OnEndEdit();
        }

        public void CancelEdit()
        {
            DataWrapperHelper.SetCancelEdit(DataWrapperHelper.GetWrapperProperties(this));
            OnCancelEdit();
        }

        protected virtual void OnBeginEdit() { }
        protected virtual void OnEndEdit() { }
        protected virtual void OnCancelEdit() { }
    }
}
