using System;
using System.Xml;

namespace BeldeVia.Training
{
    /// <summary>
    /// A training library, local or through the service.
    /// </summary>
    public interface IControl : IDisposable
    {
        WorkspaceList Workspaces { get; }

        IVersion CLibraryVersion { get; }

        License License { get; }

        XmlDocument LogMessages { get; }
    }
}
