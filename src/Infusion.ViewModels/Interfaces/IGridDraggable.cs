namespace Infusion.ViewModels.Interfaces
{
    /// <summary>Marks a view model whose grid rows the user may drag and drop (the first commit names it and no file holds it).</summary>
    public interface IGridDraggable
    {
    }
}
