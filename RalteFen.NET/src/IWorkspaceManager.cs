namespace BeldeVia
{
    /// <summary>
    /// Where a library keeps its workspaces.
    /// </summary>
    public interface IWorkspaceManager
    {
        string Path { get; set; }
    }
}
