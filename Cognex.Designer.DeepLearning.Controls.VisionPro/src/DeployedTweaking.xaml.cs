/*
 * Designer element whose view model works on deep learning blocks picked by address. The saved
 * SubjectsReferences setter rebuilds block references from addresses, rejects picks whose blocks
 * belong to more than one parent sub task, and hands the resolved blocks to the view model. When
 * the view model is not deployed, the element subscribes to runtime start and stop; stopping drops
 * every chosen block, and Dispose unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cognex.Designer.DeepLearning.Controls.VisionPro.Properties;
using Cognex.Designer.DeepLearning.Controls.VisionPro.ViewModels;
using Cognex.Designer.DeepLearning.VisionPro;
using Cognex.ServiceLocator;
using Cognex.Designer.HMI.Controls;
using Cognex.Designer.Core;
using Cognex.Designer.Sequences;
using Cognex.VisionPro;
using Cognex.Designer.Core.Internal;
using Cognex.Designer.DeepLearning.Controls.VisionPro.ViewModels.Records;
using Cognex.Designer.UI.Utils;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace Cognex.Designer.DeepLearning.Controls.VisionPro
{
	[DisplayName(typeof(Resources), "RaltefenToolEditor")]
    [Category("RalteFen")]
	[Serializable]
	[Description(typeof(Resources), "AllowsTheUserToTrainAnExistingDeepLearningApp")]
	public partial class DeployedTweaking : Element, IDisposable
	{
		/// <summary>
		///     The view model for the deployed tweaking user control
		/// </summary>
		public DeployedTweakingViewModel DeployedViewModel { get; private set; }
		/// <summary>
		/// References keep addresses; the getter exposes only those, and Source gives the block.
		/// </summary>
		private List<Reference<DeepLearningBlockBase>> subjects = new List<Reference<DeepLearningBlockBase>>();

		/// <summary>
		///     Initializes a new instance of the <see cref="DeployedTweaking" /> class.
		/// </summary>
		public DeployedTweaking()
		{
			InitializeComponent();

			// The subject list is empty here, so Blocks starts as an empty list.
			DeployedViewModel = new DeployedTweakingViewModel()
			{
				Busy = false,
				Blocks = subjects.Select(x => x.Source).ToList()
			};

			DataContext = DeployedViewModel;
			// Dispose repeats this check before unsubscribing.
			if (!DeployedViewModel.IsDeployed)
			{
				var runtime = Locator.Current.GetInstance<IRuntime>();
				runtime.Starting += this.Runtime_Starting;
				runtime.Stopping += this.Runtime_Stopping;
			}
		}

		private void Runtime_Starting(object sender, EventArgs e)
		{
		}
		/// <summary>
		/// Clears the references too, so SubjectsReferences returns an empty list afterwards.
		/// </summary>
		private void Runtime_Stopping(object sender, EventArgs e)
		{

			DeployedViewModel.CurrentSubject = null;
			DeployedViewModel.Blocks.Clear();
			subjects.Clear();
		}

		/// <summary>
		/// Gets and sets the Subject chosen in the designer
		/// </summary>
		[DisplayName(typeof(Resources), "Subject")]
		[Editable(0)]
		[Bindable]
		[Saved]
		public List<String> SubjectsReferences
		{
			internal get
			{
				return subjects.Select(x => x.Address).ToList();
			}
			set
			{
				try
				{
					// The old references are replaced at once; on the mixed-sub-task path
					// DeployedViewModel.Blocks keeps its previous list.
					subjects = new List<Reference<DeepLearningBlockBase>>();
					foreach (var sub in value)
					{
						subjects.Add(new Reference<DeepLearningBlockBase>(null) { Address = sub });
					}

					// If the selected subjects are in different sub tasks we want to print an error and empty the collection
					if (subjects.Select(o => o.Source).Select(s => s.ParentSubTask).Distinct().Count() > 1)
					{
						// After the error the selection is emptied and the return skips updating
						// the view model.
						MessageBoxHelper.ShowError(Properties.Resources.ErrorDifferentSubTasks, Properties.Resources.Error);
						subjects.Clear();
						return;
					}

					DeployedViewModel.Blocks = subjects.Select(x => x.Source).ToList();
				}
				catch (Exception ex)
				{
					// Failures while resolving are logged, not rethrown, so the references may be
					// only partly rebuilt.
					SystemLog.WriteException(Properties.Resources.FailedToBind, ex);
				}
			}
		}


		/// <summary>
		///     Disposes this instance.
		/// </summary>
		void IDisposable.Dispose()
		{
			if (!DeployedViewModel.IsDeployed)
			{
				var runtime = Locator.Current.GetInstance<IRuntime>();
				runtime.Starting -= this.Runtime_Starting;
				runtime.Stopping -= this.Runtime_Stopping;
			}
			// Dispose also clears the element's command bindings.
			CommandBindings.Clear();
		}
	}
}
