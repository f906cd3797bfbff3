namespace BeldeVia
{
    /// <summary>
    /// A workspace of a library.
    /// </summary>
    public interface IWorkspace
    {
        string DisplayName { get; }

        bool IsModified { get; }
    }
}
