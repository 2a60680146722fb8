using System.Collections.Generic;

namespace JALVIVIK.ProChart
{
    /// <summary>
    /// A row of chart values; setting an index past the end grows the row with zeros.
    /// </summary>
    public class ChartData1D
    {
        private readonly List<float> values = new List<float>();

        public int Length
        {
            get { return values.Count; }
        }

        public float this[int index]
        {
            get { return index < values.Count ? values[index] : 0f; }
            set
            {
                while (values.Count <= index)
                {
                    values.Add(0f);
                }
                values[index] = value;
            }
        }
    }
}
