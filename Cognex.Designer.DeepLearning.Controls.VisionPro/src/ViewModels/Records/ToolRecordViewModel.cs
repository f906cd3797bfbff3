/*
 * Base view model for tool records. It rejects records that are not IToolRecord, watches each
 * view's GraphicsVisible to keep IsHidingAllROIs current, and offers a command that toggles region
 * graphics on all views.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Cognex.Designer.UI.Utils;
using BeldeVia.VisionPro.Records;

namespace Cognex.Designer.DeepLearning.Controls.VisionPro.ViewModels.Records
{
	[SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
	public class ToolRecordViewModel : DeepLearningRecordViewModel
	{
		protected ToolRecordViewModel(Record record, DeepLearningRecordViewModel parent) : base(record, parent)
		{
			// After this check, the as-cast in ToolRecord is never null.
			if (!(record is IToolRecord))
			{
				throw new ArgumentException("record");
			}

			foreach (var view in ToolRecord.Views)
			{
				view.PropertyChanged += ToolRecordOnPropertyChanged;
			}
		}

		public IToolRecord ToolRecord => Record as IToolRecord;

		public RelayCommand ShowHideROIsCommand => new RelayCommand(x => DoShowHideROIs());

		public bool IsHidingAllROIs
		{
			get
			{
				// Starts true, so a record with no views counts as all hidden.
				var allROIsAreHidden = true;
				foreach (var view in ToolRecord.Views)
				{
					allROIsAreHidden &= !view.GraphicsVisible;
				}
				return allROIsAreHidden;
			}
		}

		private void ToolRecordOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			if (propertyChangedEventArgs.PropertyName == "GraphicsVisible")
			{
				RaisePropertyChanged("IsHidingAllROIs");
			}
		}

		private void DoShowHideROIs()
		{
			// Shows all ROIs when every one is hidden, and otherwise hides them all.
			ToolRecord.SetRegionGraphicsVisibility(IsHidingAllROIs);
		}

		public override void CleanupEventHandlersForSelfAndChildren()
		{
			foreach (var view in ToolRecord.Views)
			{
				view.PropertyChanged -= ToolRecordOnPropertyChanged;
			}

			base.CleanupEventHandlersForSelfAndChildren();
		}
	}
}
