namespace BeldeVia.Training
{
    /// <summary>
    /// A training workspace.
    /// </summary>
    public interface IWorkspace : BeldeVia.IWorkspace
    {
        bool IsModifiedSinceAutoSave { get; }

        /// <summary>
        /// Writes the workspace; an auto-save clears only <see cref="IsModifiedSinceAutoSave"/>.
        /// </summary>
        void Save(bool autoSave);
    }
}
