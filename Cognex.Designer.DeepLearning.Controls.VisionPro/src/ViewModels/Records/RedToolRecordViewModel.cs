/*
 * Exposes a red tool result record to the UI with toggles for defect-region outlines and the heat
 * map. Handlers on every defect region, and on the root record view model found by walking the
 * parent chain, keep IsHidingAllDefectRegions and IsShowingHeatmap current. Cleanup removes the
 * same subscriptions.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Cognex.Designer.UI.Utils;
using BeldeVia.VisionPro;

namespace Cognex.Designer.DeepLearning.Controls.VisionPro.ViewModels.Records
{
	[SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
	public class RedToolRecordViewModel : ToolRecordViewModel
	{
		private bool _isShowingHeatmap;

		public RedToolRecordViewModel(RedToolRecord record, DeepLearningRecordViewModel parent) : base(record, parent)
		{
			foreach (var view in record.Views)
			{
				foreach (var region in view.DefectRegions)
				{
					region.PropertyChanged += DefectRegionOnPropertyChanged;
				}
			}

			// Root must be set before IsShowingHeatmap is computed, because that check reads
			// Root.Content.
			Root = GetRootRecord();
			IsShowingHeatmap = HasHeatMap() && Root.Content == RedToolRecord.HeatMapImage;
			Root.PropertyChanged += RootOnPropertyChanged;
		}

		public RedToolRecord RedToolRecord => Record as RedToolRecord;

		private DeepLearningRecordViewModel Root { get; }

		public RelayCommand ShowHideDefectRegionsCommand => new RelayCommand(x => DoShowHideDefectRegions());
		public RelayCommand ShowHideHeatmapCommand => new RelayCommand(x => DoShowHideHeatmap(), y => HasHeatMap());

		public bool IsHidingAllDefectRegions
		{
			get
			{
				// Starts true, so a record with no views or no defect regions reports everything
				// as hidden.
				var allRegionsAreHidden = true;
				foreach (var view in RedToolRecord.Views)
				{
					allRegionsAreHidden &= view.DefectRegions.All(region => !region.GraphicsVisible);
				}
				return allRegionsAreHidden;
			}
		}

		private void DefectRegionOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			if (propertyChangedEventArgs.PropertyName == "GraphicsVisible")
			{
				RaisePropertyChanged("IsHidingAllDefectRegions");
			}
		}

		public bool IsShowingHeatmap
		{
			get => _isShowingHeatmap;
			private set
			{
				_isShowingHeatmap = value;
				RaisePropertyChanged("IsShowingHeatmap");
			}
		}

		private bool HasHeatMap()
		{
			return RedToolRecord.HasHeatMap();
		}

		/// <summary>
		/// The heat map counts as shown only when the root displays this record's HeatMapImage.
		/// Otherwise heat map graphics are switched off so they don't stay on over other content.
		/// </summary>
		private void RootOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			if (propertyChangedEventArgs.PropertyName == "Content")
			{
				IsShowingHeatmap = HasHeatMap() && Root.Content == RedToolRecord.HeatMapImage;
				if (!IsShowingHeatmap)
				{
					RedToolRecord.SetHeatMapGraphicsVisibility(false);
				}
			}
		}

		private void DoShowHideDefectRegions()
		{
			// Passes true only when every region is hidden. For example, with one of three
			// outlines visible, the call hides all of them, and a second call then shows all.
			RedToolRecord.SetDefectOutlineGraphicsVisibility(IsHidingAllDefectRegions);
		}

		private DeepLearningRecordViewModel GetRootRecord()
		{
			DeepLearningRecordViewModel result = this;
			while (result.Parent != null)
			{
				result = result.Parent;
			}
			return result;
		}

		private void DoShowHideHeatmap()
		{
			// Flips the heat map graphics, then copies this record's content to the root for
			// display.
			RedToolRecord.SetHeatMapGraphicsVisibility(!IsShowingHeatmap);

			var record = GetRootRecord();
			record.Content = RedToolRecord.Content;
		}

		public override void CleanupEventHandlersForSelfAndChildren()
		{
			foreach (var view in RedToolRecord.Views)
			{
				foreach (var region in view.DefectRegions)
				{
					region.PropertyChanged -= DefectRegionOnPropertyChanged;
				}
			}
			Root.PropertyChanged -= RootOnPropertyChanged;
			base.CleanupEventHandlersForSelfAndChildren();
		}
	}
}
