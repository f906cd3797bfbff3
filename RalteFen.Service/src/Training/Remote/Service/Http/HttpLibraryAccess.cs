using BeldeVia.Training.Local;

namespace BeldeVia.Training.Remote.Service.Http
{
	/// <summary>
	/// The training library the service serves over HTTP: workspace export stays refused.
	/// </summary>
	internal class HttpLibraryAccess : LockedLibraryAccess
	{
		public HttpLibraryAccess(IWorkspaceManager workspaceManager) : base(workspaceManager)
		{
		}
	}
}
