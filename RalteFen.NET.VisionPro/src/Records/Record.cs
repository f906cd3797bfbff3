using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cognex.VisionPro;

namespace BeldeVia.VisionPro.Records
{
    /// <summary>
    /// A record of the suite around a VisionPro record: its annotation, content and sub-records are
    /// the wrapped record's, and it adds whether its graphics are shown.
    /// </summary>
    public class Record : ICogRecord, INotifyPropertyChanged
    {
        private readonly ICogRecord record;
        private bool graphicsVisible = true;

        /// <summary>
        /// Wraps any record; it has graphics when its content is not an image.
        /// </summary>
        public Record(ICogRecord record)
        {
            this.record = record;
        }

        /// <summary>
        /// A record of the suite's own.
        /// </summary>
        protected Record(string annotation, object content, IEnumerable<ICogRecord> subRecords)
            : this(new CogRecord(annotation, content, subRecords))
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Annotation
        {
            get { return record.Annotation; }
            set { record.Annotation = value; }
        }

        public object Content
        {
            get { return record.Content; }
            set
            {
                record.Content = value;
                RaisePropertyChanged(nameof(Content));
            }
        }

        public Type ContentType
        {
            get { return record.ContentType; }
            set { record.ContentType = value; }
        }

        public IList<ICogRecord> SubRecords => record.SubRecords;

        /// <summary>
        /// True when the record draws graphics of its own: a region, a feature, a view's ROI...
        /// </summary>
        public virtual bool HasGraphics => !(record.Content is ICogImage);

        public bool GraphicsVisible
        {
            get { return graphicsVisible; }
            set
            {
                if (graphicsVisible != value)
                {
                    graphicsVisible = value;
                    RaisePropertyChanged(nameof(GraphicsVisible));
                }
            }
        }

        public void SetGraphicVisibility(bool visible)
        {
            GraphicsVisible = visible;
        }

        public void SetGraphicVisibilityForSelfAndSubRecords(bool visible)
        {
            SetGraphicVisibility(visible);
            foreach (var subRecord in SubRecords.OfType<Record>())
            {
                subRecord.SetGraphicVisibilityForSelfAndSubRecords(visible);
            }
        }

        protected void RaisePropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }

    /// <summary>
    /// The region (ROI) one view of a tool looks at, with the view's results as sub-records.
    /// </summary>
    public class ViewRecord : Record
    {
        public ViewRecord(string annotation, IEnumerable<ICogRecord> results) : base(annotation, null, results)
        {
        }

        public override bool HasGraphics => true;
    }

    /// <summary>
    /// The record of a tool: its views.
    /// </summary>
    public interface IToolRecord
    {
        IEnumerable<ViewRecord> Views { get; }

        /// <summary>
        /// Shows or hides the ROI of every view.
        /// </summary>
        void SetRegionGraphicsVisibility(bool visible);

        /// <summary>
        /// Hides the graphics of every view but the given one, which is shown.
        /// </summary>
        void HideGraphicsForAllViewsBut(ViewRecord view);
    }

    /// <summary>
    /// The record of a tool whose views are of type TView; its content is the image the tool ran on.
    /// </summary>
    public abstract class ToolRecord<TView> : Record, IToolRecord where TView : ViewRecord
    {
        protected ToolRecord(string annotation, ICogImage image, IEnumerable<TView> views) : base(annotation, image, views)
        {
        }

        public IEnumerable<TView> Views => SubRecords.OfType<TView>();

        IEnumerable<ViewRecord> IToolRecord.Views => Views;

        public void SetRegionGraphicsVisibility(bool visible)
        {
            foreach (var view in Views)
            {
                view.SetGraphicVisibility(visible);
            }
        }

        public void HideGraphicsForAllViewsBut(ViewRecord view)
        {
            foreach (var other in Views.Where(v => v != view))
            {
                other.SetGraphicVisibilityForSelfAndSubRecords(false);
            }
            view.SetGraphicVisibility(true);
        }
    }
}
