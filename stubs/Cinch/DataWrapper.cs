// Stand-in for the Cinch MVVM library (not served by any registry), written from this project's callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Cinch
{
    /// <summary>A bindable value of a view model that carries its own validation rules and edit state.</summary>
    public abstract class DataWrapperBase : INotifyPropertyChanged, IEditableObject
    {
        private readonly List<Rule> _rules = new List<Rule>();
        private bool _isEditable = true;

        protected DataWrapperBase(ViewModelBase parentViewModel, PropertyChangedEventArgs parentPropertyChangeArgs)
        {
            ParentViewModel = parentViewModel;
            ParentPropertyChangeArgs = parentPropertyChangeArgs;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ViewModelBase ParentViewModel { get; set; }

        protected PropertyChangedEventArgs ParentPropertyChangeArgs { get; private set; }

        public bool IsEditable
        {
            get { return _isEditable; }
            set
            {
                if (_isEditable == value)
                    return;
                _isEditable = value;
                NotifyPropertyChanged("IsEditable");
            }
        }

        public void AddRule(Rule rule)
        {
            _rules.Add(rule);
            NotifyPropertyChanged("IsValid");
        }

        /// <summary>The rules that the current value breaks.</summary>
        public IList<Rule> GetBrokenRules()
        {
            return _rules.Where(rule => rule != null && rule.ValidateRule(this)).ToList();
        }

        public bool IsValid
        {
            get { return !GetBrokenRules().Any(); }
        }

        public abstract void BeginEdit();
        public abstract void EndEdit();
        public abstract void CancelEdit();

        protected void NotifyPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class DataWrapper<T> : DataWrapperBase, IDataErrorInfo
    {
        private T _dataValue;
        private T _savedValue;
        private bool _inEdit;

        public DataWrapper(ViewModelBase parentViewModel, PropertyChangedEventArgs parentPropertyChangeArgs)
            : base(parentViewModel, parentPropertyChangeArgs)
        {
        }

        public T DataValue
        {
            get { return _dataValue; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(_dataValue, value))
                    return;
                _dataValue = value;
                NotifyPropertyChanged("DataValue");
                NotifyPropertyChanged("IsValid");
                if (ParentViewModel != null && ParentPropertyChangeArgs != null)
                    ParentViewModel.RaisePropertyChanged(ParentPropertyChangeArgs);
            }
        }

        public override void BeginEdit()
        {
            _savedValue = _dataValue;
            _inEdit = true;
        }

        public override void EndEdit()
        {
            _savedValue = default(T);
            _inEdit = false;
        }

        public override void CancelEdit()
        {
            if (!_inEdit)
                return;
            _inEdit = false;
            DataValue = _savedValue;
        }

        public string Error
        {
            get { return Rule.Describe(GetBrokenRules(), null); }
        }

        public string this[string columnName]
        {
            get { return Rule.Describe(GetBrokenRules(), columnName); }
        }
        /// <summary>True when the value differs from the one it had at BeginEdit.</summary>
        public bool IsDirty
        {
            get { return _inEdit && !EqualityComparer<T>.Default.Equals(_dataValue, _savedValue); }
        }
    }

    /// <summary>Works on all the DataWrapper properties of a view model at once.</summary>
    public static class DataWrapperHelper
    {
        public static IEnumerable<DataWrapperBase> GetWrapperProperties(object parentObject)
        {
            return parentObject.GetType()
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => typeof(DataWrapperBase).IsAssignableFrom(p.PropertyType) && p.GetIndexParameters().Length == 0)
                .Select(p => (DataWrapperBase)p.GetValue(parentObject, null))
                .Where(w => w != null)
                .ToList();
        }

        public static bool AllValid(IEnumerable<DataWrapperBase> wrapperProperties)
        {
            return wrapperProperties.All(w => w.IsValid);
        }

        public static void SetBeginEdit(IEnumerable<DataWrapperBase> wrapperProperties)
        {
            foreach (var wrapper in wrapperProperties)
                wrapper.BeginEdit();
        }

        public static void SetEndEdit(IEnumerable<DataWrapperBase> wrapperProperties)
        {
            foreach (var wrapper in wrapperProperties)
                wrapper.EndEdit();
        }

        public static void SetCancelEdit(IEnumerable<DataWrapperBase> wrapperProperties)
        {
            foreach (var wrapper in wrapperProperties)
                wrapper.CancelEdit();
        }

        public static IEnumerable<DataWrapperBase> GetWrapperProperties<T>(T parentObject)
        {
            return GetWrapperProperties((object)parentObject);
        }

        /// <summary>Makes the wrappers editable in an adding or editing mode and read-only in any other.</summary>
        public static void SetMode(IEnumerable<DataWrapperBase> wrapperProperties, ViewMode viewMode)
        {
            bool editable = viewMode == ViewMode.Add || viewMode == ViewMode.Edit;
            foreach (var wrapper in wrapperProperties)
                wrapper.IsEditable = editable;
        }
    }
}
