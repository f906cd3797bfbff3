using System.Collections.Generic;
using System.Linq;
using BeldeVia.VisionPro.Records;
using Cognex.VisionPro;

namespace BeldeVia.VisionPro
{
    /// <summary>
    /// A result drawn as a graphic: a defect region, a feature, a model match or a tag.
    /// </summary>
    public abstract class ResultRecord : Record
    {
        protected ResultRecord(string name, double score) : base(name, null, Enumerable.Empty<ICogRecord>())
        {
            Score = score;
        }

        public double Score { get; }

        public override bool HasGraphics => true;
    }

    /// <summary>
    /// A defect region a Red tool found.
    /// </summary>
    public class RegionRecord : ResultRecord
    {
        public RegionRecord(string name, double score) : base(name, score)
        {
        }
    }

    /// <summary>
    /// A feature a Blue tool found.
    /// </summary>
    public class FeatureRecord : ResultRecord
    {
        public FeatureRecord(string name, double score) : base(name, score)
        {
        }
    }

    /// <summary>
    /// A model a Blue tool matched.
    /// </summary>
    public class ModelRecord : ResultRecord
    {
        public ModelRecord(string name, double score) : base(name, score)
        {
        }
    }

    /// <summary>
    /// A tag a Green tool gave a view, with its score.
    /// </summary>
    public class TagRecord : ResultRecord
    {
        public TagRecord(string name, double score) : base(name, score)
        {
        }
    }

    /// <summary>
    /// A view of a Red tool and the defect regions found in it.
    /// </summary>
    public class RedViewRecord : ViewRecord
    {
        public RedViewRecord(string annotation, IEnumerable<RegionRecord> regions) : base(annotation, regions)
        {
        }

        public IEnumerable<RegionRecord> DefectRegions => SubRecords.OfType<RegionRecord>();
    }

    /// <summary>
    /// A view of a Blue tool, its features and models.
    /// </summary>
    public class BlueViewRecord : ViewRecord
    {
        public BlueViewRecord(string annotation, IEnumerable<ResultRecord> results) : base(annotation, results)
        {
        }

        public IEnumerable<FeatureRecord> Features => SubRecords.OfType<FeatureRecord>();

        public IEnumerable<ModelRecord> Models => SubRecords.OfType<ModelRecord>();
    }

    /// <summary>
    /// A view of a Green tool and its tags.
    /// </summary>
    public class GreenViewRecord : ViewRecord
    {
        public GreenViewRecord(string annotation, IEnumerable<TagRecord> tags) : base(annotation, tags)
        {
        }

        public IEnumerable<TagRecord> Tags => SubRecords.OfType<TagRecord>();

        public void SetTagGraphicsVisibility(bool visible)
        {
            foreach (var tag in Tags)
            {
                tag.SetGraphicVisibility(visible);
            }
        }

        /// <summary>
        /// Shows the tag of the best score only.
        /// </summary>
        public void ShowBestTag()
        {
            var best = Tags.OrderByDescending(t => t.Score).FirstOrDefault();
            foreach (var tag in Tags)
            {
                tag.SetGraphicVisibility(tag == best);
            }
        }

        /// <summary>
        /// Shows the tags whose score reaches the threshold, and hides the others.
        /// </summary>
        public void ShowAllTagsAboveThreshold(double threshold)
        {
            foreach (var tag in Tags)
            {
                tag.SetGraphicVisibility(tag.Score >= threshold);
            }
        }
    }

    /// <summary>
    /// The record of a Red tool: its views, and the heat map that can replace the image it ran on.
    /// </summary>
    public class RedToolRecord : ToolRecord<RedViewRecord>
    {
        private readonly ICogImage image;

        public RedToolRecord(string annotation, ICogImage image, ICogImage heatMap, IEnumerable<RedViewRecord> views) : base(annotation, image, views)
        {
            this.image = image;
            HeatMapImage = heatMap;
        }

        public ICogImage HeatMapImage { get; }

        public bool HasHeatMap() => HeatMapImage != null;

        /// <summary>
        /// Shows the heat map in place of the image, or the image again.
        /// </summary>
        public void SetHeatMapGraphicsVisibility(bool visible)
        {
            Content = visible && HasHeatMap() ? HeatMapImage : image;
        }

        public void SetDefectOutlineGraphicsVisibility(bool visible)
        {
            foreach (var region in Views.SelectMany(v => v.DefectRegions))
            {
                region.SetGraphicVisibility(visible);
            }
        }
    }

    /// <summary>
    /// The record of a Blue tool.
    /// </summary>
    public class BlueToolRecord : ToolRecord<BlueViewRecord>
    {
        public BlueToolRecord(string annotation, ICogImage image, IEnumerable<BlueViewRecord> views) : base(annotation, image, views)
        {
        }

        public void SetFeatureGraphicsVisibility(bool visible)
        {
            foreach (var feature in Views.SelectMany(v => v.Features))
            {
                feature.SetGraphicVisibility(visible);
            }
        }

        public void SetModelGraphicsVisibility(bool visible)
        {
            foreach (var model in Views.SelectMany(v => v.Models))
            {
                model.SetGraphicVisibility(visible);
            }
        }
    }

    /// <summary>
    /// The record of a Green tool.
    /// </summary>
    public class GreenToolRecord : ToolRecord<GreenViewRecord>
    {
        public GreenToolRecord(string annotation, ICogImage image, IEnumerable<GreenViewRecord> views) : base(annotation, image, views)
        {
        }

        public void SetTagGraphicsVisibility(bool visible)
        {
            foreach (var view in Views)
            {
                view.SetTagGraphicsVisibility(visible);
            }
        }
    }

    /// <summary>
    /// What a record tree shows, kept for run time: the selected record and the records whose graphics are hidden.
    /// </summary>
    public class RecordConfiguration
    {
        public RecordConfiguration(ICogRecord selectedRecord)
        {
            SelectedRecord = selectedRecord.Annotation;
            HiddenRecords = Hidden(selectedRecord).ToList();
        }

        public string SelectedRecord { get; }

        /// <summary>
        /// Annotations of the records whose graphics are hidden.
        /// </summary>
        public IReadOnlyList<string> HiddenRecords { get; }

        private static IEnumerable<string> Hidden(ICogRecord record)
        {
            var own = record is Record r && r.HasGraphics && !r.GraphicsVisible ? new[] { record.Annotation } : new string[0];
            return own.Concat(record.SubRecords.SelectMany(Hidden));
        }
    }
}
