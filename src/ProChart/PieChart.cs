using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.ProChart
{
    /// <summary>
    /// A pie drawn by the Image fills of its children, one slice a value. ChartSize is the sweep of
    /// the whole pie in degrees: each slice fills its share of the values of that sweep, starting
    /// where the slice before it ended.
    /// </summary>
    public class PieChart : MonoBehaviour
    {
        public Image[] slices = new Image[0];

        private ChartData1D values = new ChartData1D();
        private float chartSize = 360f;

        public float ChartSize
        {
            get { return chartSize; }
            set
            {
                chartSize = value;
                Draw();
            }
        }

        public void SetValues(ref ChartData1D data)
        {
            values = data;
            Draw();
        }

        /// <summary>
        /// The colour of a slice; a second colour would shade its edge and is not drawn.
        /// </summary>
        public void SetColor(int index, Color color, Color edge)
        {
            if (index < slices.Length)
            {
                slices[index].color = color;
            }
        }

        private void Draw()
        {
            float total = 0f;
            for (int i = 0; i < values.Length; i++)
            {
                total += values[i];
            }
            float start = 0f;
            for (int i = 0; i < slices.Length; i++)
            {
                float share = total > 0f ? values[i] / total * chartSize : 0f;
                slices[i].fillAmount = share / 360f;
                slices[i].rectTransform.localRotation = Quaternion.Euler(0f, 0f, -start);
                start += share;
            }
        }
    }
}
