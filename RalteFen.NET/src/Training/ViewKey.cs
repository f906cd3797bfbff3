namespace BeldeVia.Training
{
    /// <summary>
    /// A view of a database: its sample and its index in the sample (-1 for the whole sample).
    /// </summary>
    public class ViewKey
    {
        public ViewKey(string sampleName, int index)
        {
            SampleName = sampleName;
            Index = index;
        }

        /// <summary>
        /// Another view of the same sample.
        /// </summary>
        public ViewKey(ViewKey key, int index) : this(key.SampleName, index)
        {
        }

        public string SampleName { get; }

        public int Index { get; }

        public override string ToString() => Index < 0 ? SampleName : $"{SampleName}[{Index}]";
    }

    /// <summary>
    /// What a database list shows: the text sample names contain, the sort criteria and order.
    /// </summary>
    public class Filter
    {
        public Filter(string value = "", string sortCriteria = "name", bool ascending = true)
        {
            Value = value;
            SortCriteria = sortCriteria;
            Ascending = ascending;
        }

        public string Value { get; }

        public string SortCriteria { get; }

        public bool Ascending { get; }
    }
}
