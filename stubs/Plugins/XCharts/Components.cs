// Stand-in for XCharts' chart components and styles (Title, RadarCoord, LabelStyle, TextStyle, the theme): plain values kept for reading back.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace XCharts.Runtime
{
    public enum ThemeType { Default, Light, Dark, Custom }

    /// <summary>A component of the whole chart (title, coordinates...).</summary>
    [Serializable] public abstract class MainComponent { }
    /// <summary>A component of one data item (its label...).</summary>
    [Serializable] public abstract class ChildComponent { }

    [Serializable]
    public class Title : MainComponent
    {
        public string text = "";
    }

    [Serializable]
    public class RadarCoord : MainComponent
    {
        public enum Shape { Polygon, Circle }

        [Serializable]
        public class Indicator
        {
            public string name = "";
            public double min, max;
        }

        public Shape shape;
        /// <summary>Centre as fractions of the chart's width and height.</summary>
        public float[] center = { 0.5f, 0.5f };
        public float radius = 0.35f;
        public List<Indicator> indicatorList = new List<Indicator>();

        public Indicator AddIndicator(string name, double min, double max)
        {
            var i = new Indicator { name = name, min = min, max = max };
            indicatorList.Add(i);
            return i;
        }
    }

    [Serializable]
    public class LabelStyle : ChildComponent
    {
        public enum Position { Default, Outside, Inside, Center }

        public Position position;
        /// <summary>The label's text as set by the script.</summary>
        public string formatter = "";
        public TextStyle textStyle = new TextStyle();
        public bool autoRotate;
        public float distance;
    }

    [Serializable]
    public class TextStyle
    {
        /// <summary>0 means the theme's size.</summary>
        public int fontSize;
        public Color color = Color.black;
    }

    [Serializable]
    public class ThemeStyle
    {
        public ThemeType themeType = ThemeType.Default;
        public TextStyle title = new TextStyle();
    }
}
