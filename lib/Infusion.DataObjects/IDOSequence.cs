namespace Infusion.DataObjects
{
    /// <summary>A line that the user puts in order in its grid (a journal of a batch).</summary>
    public interface IDOSequence
    {
    }
}
