// Stand-in for XCharts' Serie and SerieData: a named serie holding data items, each a name and its values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace XCharts.Runtime
{
    [Serializable]
    public class Serie
    {
        public string serieName = "";
        public int radarIndex;
        public List<SerieData> data = new List<SerieData>();

        /// <summary>Each item's value: its last dimension (y of an [x, y] point, a pie slice's value).</summary>
        public List<double> values { get { return data.Select(d => d.value).ToList(); } }
        public List<string> names { get { return data.Select(d => d.name).ToList(); } }

        public void ClearData() { data.Clear(); }

        public SerieData AddData(params double[] values) { return add(new List<double>(values), null, null); }

        internal SerieData add(List<double> values, string name, string id)
        {
            var d = new SerieData { data = values, name = name ?? "", id = id };
            data.Add(d);
            return d;
        }

        /// <summary>"name: item=value, ..." (item names omitted when empty, dimensions joined by '/').</summary>
        public override string ToString()
        {
            return serieName + ": " + string.Join(", ", data.Select(d => d.ToString()));
        }
    }

    [Serializable]
    public class SerieData
    {
        public string name = "";
        public string id;
        public List<double> data = new List<double>();
        List<ChildComponent> components = new List<ChildComponent>();

        public double value { get { return data.Count == 0 ? 0 : data[data.Count - 1]; } }

        public T EnsureComponent<T>() where T : ChildComponent, new()
        {
            foreach (var c in components) if (c is T t) return t;
            var n = new T();
            components.Add(n);
            return n;
        }

        public override string ToString()
        {
            var v = string.Join("/", data.Select(x => x.ToString(CultureInfo.InvariantCulture)));
            return name == "" ? v : name + "=" + v;
        }
    }

    /// <summary>The chart's series; reading an index past the end adds empty series named "serieN" up to it.</summary>
    [Serializable]
    public class SerieList : IEnumerable<Serie>
    {
        List<Serie> items = new List<Serie>();

        public int Count { get { return items.Count; } }

        public Serie this[int index]
        {
            get
            {
                while (items.Count <= index) items.Add(new Serie { serieName = "serie" + items.Count });
                return items[index];
            }
        }

        public void Add(Serie serie) { items.Add(serie); }
        public void ForEach(Action<Serie> action) { items.ForEach(action); }
        public IEnumerator<Serie> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }
}
