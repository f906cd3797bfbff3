using System;
using System.IO;
using BeldeVia.Local;

namespace BeldeVia.Training.Local
{
	/// <summary>
	/// Training library access that refuses workspace export.
	/// </summary>
	internal class LockedLibraryAccess : LibraryAccess, Training.ILibraryAccess
	{
		/// <summary>
		/// Create library access using a specific directory as workspace repository
		/// </summary>
		/// <param name="workspaceManager"></param>
		public LockedLibraryAccess(IWorkspaceManager workspaceManager) : base(workspaceManager)
		{
		}

		/// <summary>
		/// Explicit interface implementation, so export is refused only when the call goes through
		/// Training.ILibraryAccess.
		/// </summary>
		Stream Training.ILibraryAccess.ExportWorkspaceToMemory(WorkspaceName workspace, bool withImages, ILibraryAccessContext context = null)
		{
			throw new NotSupportedException("Exporting workspaces is disabled for this RalteFen Suite Service!");
		}
	}
}
