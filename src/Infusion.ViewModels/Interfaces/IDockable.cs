namespace Infusion.ViewModels.Interfaces
{
    /// <summary>Marks a view model whose view the main window may dock (the first commit names it and no file holds it).</summary>
    public interface IDockable
    {
    }
}
