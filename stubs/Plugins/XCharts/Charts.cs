// Stand-in for XCharts' chart components (BaseChart, LineChart, PieChart, RadarChart): they keep series, axis labels, title and theme as the scripts set them; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace XCharts.Runtime
{
    public abstract class BaseChart : MonoBehaviour
    {
        /// <summary>The series in order; a serie the prefab would hold is made when first asked for by index.</summary>
        public SerieList series = new SerieList();
        /// <summary>Category labels of the x axis (axis 0, the only one kept).</summary>
        public List<string> xAxisData = new List<string>();
        public ThemeStyle theme = new ThemeStyle();
        [SerializeField] List<MainComponent> components = new List<MainComponent>();

        /// <summary>The Title component's text, "" when no title was set.</summary>
        public string titleText { get { var t = find<Title>(); return t == null ? "" : t.text; } }

        T find<T>() where T : MainComponent
        {
            foreach (var c in components) if (c is T t) return t;
            return null;
        }

        /// <summary>The prefab's components are not written, so one asked for is made on first ask.</summary>
        public T GetChartComponent<T>() where T : MainComponent, new() { return EnsureChartComponent<T>(); }

        public T EnsureChartComponent<T>() where T : MainComponent, new()
        {
            var c = find<T>();
            if (c == null) components.Add(c = new T());
            return c;
        }

        public Serie GetSerie(int index) { return series[index]; }

        public SerieData AddData(int serieIndex, double data, string dataName, string dataId)
        {
            return series[serieIndex].add(new List<double> { data }, dataName, dataId);
        }

        public SerieData AddData(int serieIndex, List<double> multidimensionalData, string dataName, string dataId)
        {
            return series[serieIndex].add(new List<double>(multidimensionalData), dataName, dataId);
        }

        /// <summary>Only x axis 0 is kept; labels for other axes are dropped.</summary>
        public void AddXAxisData(string category, int xAxisIndex = 0)
        {
            if (xAxisIndex == 0) xAxisData.Add(category);
        }

        /// <summary>Clears the components' data (axis labels, radar indicators); series keep theirs.</summary>
        public void ClearComponentData()
        {
            xAxisData.Clear();
            foreach (var c in components) if (c is RadarCoord r) r.indicatorList.Clear();
        }

        public void UpdateTheme(ThemeType type) { theme.themeType = type; }
    }

    public class LineChart : BaseChart { }
    public class PieChart : BaseChart { }
    public class RadarChart : BaseChart { }
}
