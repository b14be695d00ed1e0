// Placeholder of own code: the main-window issue replaces it with the real
// src/Infusion.Main/ViewModels/MainWindowViewModel.cs and deletes this file.
using System.ComponentModel;

namespace Infusion.ViewModels
{
    public class MainWindowViewModel : InfValidatingViewModelBase
    {
        public ICollectionView WorkspacesCV { get; set; }
    }
}
