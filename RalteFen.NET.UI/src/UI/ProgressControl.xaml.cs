using System;
using System.Threading.Tasks;

namespace BeldeVia.UI
{
    /// <summary>
    /// Shows the progress of a job: its description, and a bar of Position out of TargetLength
    /// (an indeterminate bar while no length is known). The job runs on a worker thread and may
    /// set the properties from there.
    /// </summary>
    public partial class ProgressControl
    {
        private string unit = "";
        private double scalingFactor = 1;
        private long targetLength;
        private long position;

        public ProgressControl()
        {
            InitializeComponent();
            bar.IsIndeterminate = true;
        }

        /// <summary>
        /// Shows the progress of a job, which starts at once on a worker thread.
        /// </summary>
        public ProgressControl(Action<ProgressControl> job) : this()
        {
            Task.Run(() => job(this));
        }

        public string Description
        {
            set { Dispatcher.Invoke(() => description.Text = value); }
        }

        /// <summary>
        /// The unit the counts are shown in, such as "views".
        /// </summary>
        public string Unit
        {
            set { unit = value; Update(); }
        }

        /// <summary>
        /// What one step of Position counts for in the shown numbers.
        /// </summary>
        public double ScalingFactor
        {
            set { scalingFactor = value; Update(); }
        }

        public long TargetLength
        {
            set { targetLength = value; Update(); }
        }

        public long Position
        {
            set { position = value; Update(); }
        }

        private void Update()
        {
            Dispatcher.Invoke(() =>
            {
                bar.IsIndeterminate = targetLength <= 0;
                bar.Maximum = Math.Max(targetLength, 1);
                bar.Value = position;
                count.Text = targetLength > 0 ? $"{position * scalingFactor:0}/{targetLength * scalingFactor:0} {unit}" : "";
            });
        }
    }
}
