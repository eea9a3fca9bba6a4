using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Data fields of the grayscale data set's alignment points (the 8-bit code value of each point, used to align
    /// a display's points): their count and each point. Follows the data set like CalDataSetDataSource.
    /// </summary>
    public class AlignmentPointsDataSource : CalDataSetDataSource
    {
        public const string COUNT_KEY = "AlignmentPointCount";
        public const string POINT_KEY = "AlignmentPoint_";

        private static IEnumerable<int> GetPoints(object provider)
        {
            return (provider as GrayScaleDataSet)?.AlignmentPoints;
        }

        protected override IList<KeyValuePair<string, string>> ListPropertyNames(object provider)
        {
            var names = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>(COUNT_KEY, CalAppPlatform.Localizer.LOC(COUNT_KEY)) };
            var points = GetPoints(provider);
            int count = points?.Count() ?? 0;
            for (int i = 1; i <= count; i++)
            {
                names.Add(new KeyValuePair<string, string>(POINT_KEY + i, CalAppPlatform.Localizer.LOC("AlignmentPoint") + " " + i));
            }
            return names;
        }

        protected override IFieldValue CreatePropertyValue(object provider, string key)
        {
            var points = GetPoints(provider);
            if (points == null)
            {
                return null;
            }
            if (key == COUNT_KEY)
            {
                return new StringFieldValue(points.Count(), null, null);
            }
            if (key.StartsWith(POINT_KEY) && int.TryParse(key.Substring(POINT_KEY.Length), out int index) && index >= 1 && index <= points.Count())
            {
                return new AlignmentPointValue(points, index - 1);
            }
            return null;
        }

        /// <summary>
        /// One alignment point (read only: the data set derives the points from its levels).
        /// </summary>
        private class AlignmentPointValue : FieldValueBase, INumericFieldValue
        {
            private readonly int _Level;

            public AlignmentPointValue(IEnumerable<int> points, int index) : base(null, null, true)
            {
                _Level = points.ElementAt(index);
            }

            public double ValueAsDouble { get { return _Level; } }

            public int Precision { get { return 0; } }

            public override string ValueAsString
            {
                get { return _Level.ToString(CultureInfo.CurrentCulture); }
                set { }
            }
        }
    }
}
