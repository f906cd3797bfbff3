/*
 * Wraps a single view record and offers a command that asks the parent tool record to hide
 * graphics on all its other views.
 */
using System.Diagnostics.CodeAnalysis;
using Cognex.Designer.UI.Utils;
using BeldeVia.VisionPro.Records;

namespace Cognex.Designer.DeepLearning.Controls.VisionPro.ViewModels.Records
{
	[SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
	public class ViewRecordViewModel : DeepLearningRecordViewModel
	{
		public ViewRecordViewModel(ViewRecord record, DeepLearningRecordViewModel parent) : base(record, parent)
		{
		}

		public ViewRecord ViewRecord => Record as ViewRecord;

		public RelayCommand HideOtherViewsCommand => new RelayCommand(x => DoHideOtherViews());

		/// <summary>
		/// Does nothing when the parent is not a ToolRecordViewModel.
		/// </summary>
		private void DoHideOtherViews()
		{
			(Parent as ToolRecordViewModel)?.ToolRecord.HideGraphicsForAllViewsBut(ViewRecord);
		}
	}
}
