// Stand-in for the MEFedMVVM library (not served by any registry), written from this project's callers.
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;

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
}
