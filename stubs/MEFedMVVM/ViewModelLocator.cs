// Stand-in for the MEFedMVVM library (not served by any registry), written from this project's callers.
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows;

namespace MEFedMVVM.ViewModelLocator
{
    /// <summary>Exports a view model to MEF under its name, so a view can ask for it by that name.</summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ExportViewModelAttribute : ExportAttribute
    {
        public ExportViewModelAttribute(string name)
            : this(name, false)
        {
        }

        public ExportViewModelAttribute(string name, bool isDataContextAware)
            : base(name, typeof(object))
        {
            Name = name;
            IsDataContextAware = isDataContextAware;
        }

        public ExportViewModelAttribute(string name, bool isDataContextAware = false, bool isSingleton = false)
            : this(name, isDataContextAware)
        {
        }

        public string Name { get; private set; }
        public bool IsDataContextAware { get; private set; }
    }

    /// <summary>Holds the MEF container that view models get their services from.</summary>
    public class Resolver
    {
        public CompositionContainer Container { get; set; }
    }

    public class ViewModelRepository
    {
        private static readonly ViewModelRepository _instance = new ViewModelRepository();

        private ViewModelRepository()
        {
            Resolver = new Resolver();
        }

        public static ViewModelRepository Instance
        {
            get { return _instance; }
        }

        public Resolver Resolver { get; private set; }
    }

    /// <summary>Gives a view the view model exported under the name it sets: ViewModelLocator.ViewModel="Name".</summary>
    public static class ViewModelLocator
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.RegisterAttached("ViewModel", typeof(string), typeof(ViewModelLocator),
                new PropertyMetadata(null, OnViewModelChanged));

        public static string GetViewModel(DependencyObject view)
        {
            return (string)view.GetValue(ViewModelProperty);
        }

        public static void SetViewModel(DependencyObject view, string name)
        {
            view.SetValue(ViewModelProperty, name);
        }

        private static void OnViewModelChanged(DependencyObject view, DependencyPropertyChangedEventArgs e)
        {
            var element = view as FrameworkElement;
            var container = ViewModelRepository.Instance.Resolver.Container;
            if (element == null || container == null || e.NewValue == null)
                return;
            element.DataContext = container.GetExportedValueOrDefault<object>((string)e.NewValue);
        }
    }
}
