/*
 * Wraps one chart in a Windows Forms control that has a fixed set of named series: two red limit
 * lines, a blue single-point marker (Series3), a transparent point series (Series4) and a chain of
 * numbered line series starting at Series5 for traced data. Initialize must run after
 * construction, because it styles those series, sets the axes and names the current series that
 * DrawPoint and DrawCurrentPoint write to. DrawPoint adds to the current series or opens the next
 * numbered one. DrawCurrentPoint moves the marker and slides the X view near the right edge. Clear
 * empties the numbered series and restores the X maximum that UpdateMinMax recorded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace Calvoro.CB.SDT.SDK.Controls.BaseControls
{
    public class RealTimeChart : UserControl
    {
        /// <summary>
        /// Number in the name of the newest numbered series. It is 0 until Initialize sets it to 5,
        /// and DrawPoint raises it by one for each new series. Clear loops from 4 up to this value.
        /// </summary>
        private int _seriesIndex;

        /// <summary>
        /// Name of the series that DrawPoint appends to. It is null until Initialize sets it to
        /// "Series5".
        /// </summary>
        private string _currentSeries;
        /// <summary>
        /// X bounds last passed to UpdateMinMax. DrawCurrentPoint never pulls the X maximum back
        /// below the max bound, and Clear restores it.
        /// </summary>
        private int _initialXMaxValue;
        private int _initialXMinValue;

        private IContainer components = null;
        private Chart chart;

        public RealTimeChart()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Looks the series up by the names InitializeComponent gave them. Then it sets the axes
        /// and titles and points the current series back at Series5.
        /// </summary>
        public void Initialize(int xMin, int yMin, int xMax, int yMax, string xTitle, string yTitle)
        {
            this.chart.Series["Limit Line 1"].IsVisibleInLegend = false;
            this.chart.Series["Limit Line 1"].ChartType = SeriesChartType.FastLine;
            this.chart.Series["Limit Line 1"].Color = Color.Red;
            this.chart.Series["Limit Line 1"].BorderWidth = 2;

            this.chart.Series["Limit Line 2"].IsVisibleInLegend = false;
            this.chart.Series["Limit Line 2"].ChartType = SeriesChartType.FastLine;
            this.chart.Series["Limit Line 2"].Color = Color.Red;
            this.chart.Series["Limit Line 2"].BorderWidth = 2;

            //curent point chart 
            this.chart.Series["Series3"].IsVisibleInLegend = false;
            this.chart.Series["Series3"].ChartType = SeriesChartType.Point;
            this.chart.Series["Series3"].Color = Color.Blue;
            this.chart.Series["Series3"].BorderWidth = 0;

            //transparent chart
            this.chart.Series["Series4"].IsVisibleInLegend = false;
            this.chart.Series["Series4"].ChartType = SeriesChartType.Point;
            this.chart.Series["Series4"].Color = Color.Transparent;
            this.chart.Series["Series4"].BorderWidth = 0;

            this.chart.Series["Series5"].IsVisibleInLegend = false;
            this.chart.Series["Series5"].ChartType = SeriesChartType.FastLine;
            this.chart.Series["Series5"].Color = Color.Blue;
            this.chart.Series["Series5"].BorderWidth = 2;

            UpdateMinMax(xMin, yMin, xMax, yMax);
            UpdateXYTitle(xTitle, yTitle);

            _seriesIndex = 5;
            _currentSeries = "Series5";
        }


        public void UpdateTitle(string titleText)
        {
            if (chart.Titles.Count > 0)
            {
                chart.Titles[0].Text = titleText;
                return;
            }

            Title title = new Title(titleText);
            title.Alignment = ContentAlignment.TopCenter;
            title.Font = GlobalUI.FontsManager.LatoBold12;
            title.ForeColor = Color.MidnightBlue;
            chart.Titles.Add(title);
        }


        /// <summary>
        /// Sets both axis ranges, records the X bounds and picks tick intervals. It then configures
        /// the X scroll view so that it covers exactly the initial range. For example, xMin 0 and
        /// xMax 60 give a view of size 60 at position 0 with an interval of 5.
        /// </summary>
        public void UpdateMinMax(int xMin, int yMin, int xMax, int yMax)
        {
            ChartArea area = chart.ChartAreas[0];

            area.AxisX.Minimum = xMin;
            area.AxisY.Minimum = yMin;
            area.AxisX.Maximum = xMax;
            area.AxisY.Maximum = yMax;
            _initialXMaxValue = xMax;
            _initialXMinValue = xMin;
            // Intervals depend only on the maximum, not on the span: a yMax of 250 gives 30 even
            // when yMin is negative.
            SetInterval(xMax, area.AxisX);
            SetInterval(yMax, area.AxisY);

            area.RecalculateAxesScale();

            // These transparent points are added on every call and never cleared here, so repeated
            // calls build up copies in Series4. Clear does empty them.
            this.chart.Series["Series4"].Points.AddXY(0, 0);
            this.chart.Series["Series4"].Points.AddXY(0, yMax);
            this.chart.Series["Series4"].Points.AddXY(xMax, 0);


            chart.ChartAreas[0].AxisX.ScrollBar.Size = 10;
            chart.ChartAreas[0].AxisX.ScrollBar.ButtonStyle = ScrollBarButtonStyles.SmallScroll;
            chart.ChartAreas[0].AxisX.ScrollBar.IsPositionedInside = true;
            chart.ChartAreas[0].AxisX.ScrollBar.Enabled = true;
            chart.ChartAreas[0].CursorX.IntervalType = DateTimeIntervalType.Milliseconds;
            chart.ChartAreas[0].CursorX.AutoScroll = false;
            chart.ChartAreas[0].CursorX.IsUserSelectionEnabled = false;
            chart.ChartAreas[0].AxisX.ScaleView.Zoomable = false;
            // Zooming is off and the view size equals the full initial range. A scrollbar only has
            // room to move once DrawCurrentPoint pushes the Maximum past that range.
            chart.ChartAreas[0].AxisX.ScaleView.MinSize = area.AxisX.Maximum - area.AxisX.Minimum;

            chart.ChartAreas[0].AxisX.ScaleView.Position = area.AxisX.Minimum;
            chart.ChartAreas[0].AxisX.ScaleView.SmallScrollSize = area.AxisX.Maximum - area.AxisX.Minimum;
            chart.ChartAreas[0].AxisX.ScaleView.Size = area.AxisX.Maximum - area.AxisX.Minimum;
        }

        /// <summary>
        /// Returns at the first threshold the maximum fits under. For example, 150 gives 20, 750
        /// gives 70 and 3000 gives 300. Zero or negative values get 5, and anything above
        /// 10,000,000 gets 10,000,000.
        /// </summary>
        private void SetInterval(int max, Axis axis)
        {
            if (max <= 100)
            {
                axis.Interval = 5;
                return;
            }

            if (max <= 120)
            {
                axis.Interval = 10;
                return;
            }

            if (max <= 200)
            {
                axis.Interval = 20;
                return;
            }

            if (max <= 300)
            {
                axis.Interval = 30;
                return;
            }

            if (max <= 500)
            {
                axis.Interval = 50;
                return;
            }

            if (max <= 800)
            {
                axis.Interval = 70;
                return;
            }

            if (max <= 1000)
            {
                axis.Interval = 80;
                return;
            }

            if (max <= 2000)
            {
                axis.Interval = 150;
                return;
            }

            if (max <= 5000)
            {
                axis.Interval = 300;
                return;
            }

            if (max <= 10000)
            {
                axis.Interval = 500;
                return;
            }

            if (max <= 100000)
            {
                axis.Interval = 10000;
                return;
            }

            if (max <= 1000000)
            {
                axis.Interval = 100000;
                return;
            }

            if (max <= 10000000)
            {
                axis.Interval = 1000000;
                return;
            }

            axis.Interval = 10000000;
        }

        public void UpdateXYTitle(string xTitle, string yTitle)
        {
            ChartArea area = chart.ChartAreas[0];

            area.AxisX.Title = xTitle;
            area.AxisX.TitleForeColor = Color.SlateBlue;
            area.AxisX.TitleFont = GlobalUI.FontsManager.Lato11;
            area.AxisY.Title = yTitle;
            area.AxisY.TitleForeColor = Color.SlateBlue;
            area.AxisY.TitleFont = GlobalUI.FontsManager.Lato11;
        }

        /// <summary>
        /// With newSeries set, this opens the next numbered series in lineColor and copies the
        /// previous series' last point into it, so the lines join. For example, if Series5 ends at
        /// (10,4), a new-series call with (12,6) makes Series6 hold (10,4) and (12,6). The new
        /// series has IsVisibleInLegend set to false, and so does the previous series.
        /// </summary>
        public void DrawPoint(int x, int y, bool mark, Color markColor, bool drawLine, Color lineColor, int size, bool newSeries)
        {
            if (newSeries)
            {
                _seriesIndex++;
                _currentSeries = $"Series{_seriesIndex}";

                chart.Series.Add(new Series()
                {
                    ChartArea = "ChartArea1",
                    Name = _currentSeries,
                    Legend = "Legend1",
                    ChartType = SeriesChartType.FastLine,
                    BorderWidth = 2,
                    IsVisibleInLegend = false
                });

                // lineColor only takes effect when a series is created; calls without newSeries
                // ignore it.
                chart.Series[_currentSeries].Color = lineColor;

                chart.Series[$"Series{_seriesIndex - 1}"].IsVisibleInLegend = false;

                var lastPoint = chart.Series[$"Series{_seriesIndex - 1}"].Points.LastOrDefault();

                if (lastPoint != null)
                {
                    chart.Series[_currentSeries].Points.AddXY(lastPoint.XValue, lastPoint.YValues[0]);
                }
            }

            chart.Series[_currentSeries].Points.AddXY(x, y);

            // The chart type belongs to the whole series, so the latest drawLine value decides how
            // all of its points are drawn.
            chart.Series[_currentSeries].ChartType = drawLine ? SeriesChartType.FastLine : SeriesChartType.Point;

            if (mark)
            {
                var point = chart.Series[_currentSeries].Points.Last();
                point.MarkerStyle = MarkerStyle.Circle;
                point.MarkerSize = size;
                point.MarkerBorderWidth = 0;
                point.MarkerColor = markColor;
            }
        }

        /// <summary>
        /// Series3 holds one point, which is replaced on each call. The view then scrolls forward
        /// when x+3 passes both the current and initial X maximum. For example, with an initial
        /// range of 0..60 and x = 70, the Maximum becomes 71 and the position becomes 71 - 60 + 1 =
        /// 12.
        /// </summary>
        public void DrawCurrentPoint(int x, int y, Color color, int size)
        {
            double max = chart.ChartAreas[0].AxisX.Maximum;

            chart.Series["Series3"].Points.Clear();
            chart.Series["Series3"].Points.AddXY(x, y);
            int offset = 1;

            // max was read before this block changes the Maximum, so the backward check below
            // still compares against the value the call started with.
            if (x + 3 > max && x + 3 > _initialXMaxValue)
            {
                // An empty current series gets a point one step left of x so that it has something
                // to draw beside the marker.
                if (chart.Series[_currentSeries].Points.Count == 0)
                {
                    chart.Series[_currentSeries].Points.AddXY(x - 1, y);
                }

                chart.ChartAreas[0].AxisX.Maximum = x + offset;

                chart.ChartAreas[0].AxisX.ScaleView.Position = chart.ChartAreas[0].AxisX.Maximum -
                                                            chart.ChartAreas[0].AxisX.ScaleView.Size + offset;

                chart.ChartAreas[0].AxisX.Minimum = _initialXMinValue;
            }

            // Scrolls back only while the axis is extended past the initial maximum. The new
            // Maximum, x-1, is clamped to the initial maximum, and the view is aligned to the
            // right edge again.
            if (x - 3 < chart.ChartAreas[0].AxisX.ScaleView.Position && max > _initialXMaxValue)
            {
                chart.ChartAreas[0].AxisX.Maximum = x - offset;

                if (chart.ChartAreas[0].AxisX.Maximum < _initialXMaxValue)
                {
                    chart.ChartAreas[0].AxisX.Maximum = _initialXMaxValue;
                }

                chart.ChartAreas[0].AxisX.ScaleView.Position = chart.ChartAreas[0].AxisX.Maximum -
                                                            chart.ChartAreas[0].AxisX.ScaleView.Size + offset;
            }

            var point = chart.Series["Series3"].Points.Last();
            point.MarkerStyle = MarkerStyle.Circle;
            point.MarkerSize = size;
            point.MarkerBorderWidth = 0;
            point.MarkerColor = color;
        }

        /// <summary>
        /// Hides the marker but keeps the point; does nothing when Series3 is empty.
        /// </summary>
        public void RemoveLastPointMark()
        {
            if (chart.Series["Series3"].Points.Count > 0)
            {
                chart.Series["Series3"].Points.Last().MarkerStyle = MarkerStyle.None;
            }
        }

        /// <summary>
        /// Removes only the marker point in Series3; traced series keep their data.
        /// </summary>
        public void RemoveLastPoint()
        {
            if (chart.Series["Series3"].Points.Count > 0)
            {
                var point = chart.Series["Series3"].Points.Last();
                chart.Series["Series3"].Points.Remove(point);
            }
        }


        /// <summary>
        /// An empty array leaves the single point (0,0) in the series.
        /// </summary>
        public void DrawLimitLine1(Point[] points)
        {
            chart.Series["Limit Line 1"].Points.Clear();

            for (int i = 0; i < points.Length; i++)
            {
                chart.Series["Limit Line 1"].Points.AddXY(points[i].X, points[i].Y);
            }

            if (points.Length == 0)
            {
                chart.Series["Limit Line 1"].Points.AddXY(0, 0);
            }
        }

        /// <summary>
        /// Unlike DrawLimitLine1, an empty array leaves this series with no points.
        /// </summary>
        public void DrawLimitLine2(Point[] points)
        {
            chart.Series["Limit Line 2"].Points.Clear();

            for (int i = 0; i < points.Length; i++)
            {
                chart.Series["Limit Line 2"].Points.AddXY(points[i].X, points[i].Y);
            }

        }

        /// <summary>
        /// The caller owns the returned stream. After writing, its position sits at the end, so
        /// readers must seek back to 0 first.
        /// </summary>
        public MemoryStream GetImage()
        {
            var stream = new MemoryStream();
            chart.SaveImage(stream, ChartImageFormat.Png);
            return stream;
        }

        /// <summary>
        /// Empties Series4 through the newest numbered series without removing them. The marker,
        /// limit lines and thresholds stay as they are, and so do _seriesIndex and the axis
        /// minimum. The view position goes to 0, not to the recorded minimum.
        /// </summary>
        public void Clear()
        {
            for (int i = 4; i <= _seriesIndex; i++)
            {
                chart.Series[$"Series{i}"].Points.Clear();
            }

            chart.ChartAreas[0].AxisX.Maximum = _initialXMaxValue;
            chart.ChartAreas[0].AxisX.ScaleView.Position = 0;
        }

        /// <summary>
        /// Keeps the width at height plus 100, within MinimumSize and MaximumSize. For example, a
        /// height of 500 gives a width of 600. The second SizeChanged that this assignment triggers
        /// computes the same size.
        /// </summary>
        private void ControlSizeChanged(object sender, EventArgs args)
        {
            Size = new Size(Size.Height + 100, Size.Height);
        }

        /// <summary>
        /// Creates the two threshold series the first time and reuses them afterwards. It draws
        /// dashed lines at +yValue and -yValue from x 0 to 10000, with points cleared on every
        /// call.
        /// </summary>
        public void DrawThreshhold(int yValue, Color color)
        {
            if (!chart.Series.Any(series => series.Name == "threshold1"))
            {
                chart.Series.Add("threshold1");
            }

            chart.Series["threshold1"].Points.Clear();
            chart.Series["threshold1"].ChartType = SeriesChartType.FastLine;
            chart.Series["threshold1"].Color = color;
            chart.Series["threshold1"].Points.AddXY(0, yValue);
            chart.Series["threshold1"].Points.AddXY(10000, yValue);
            chart.Series["threshold1"].BorderDashStyle = ChartDashStyle.Dash;
            chart.Series["threshold1"].BorderWidth = 2;

            if (!chart.Series.Any(series => series.Name == "threshold2"))
            {
                chart.Series.Add("threshold2");
            }

            chart.Series["threshold2"].Points.Clear();
            chart.Series["threshold2"].ChartType = SeriesChartType.FastLine;
            chart.Series["threshold2"].Color = color;
            chart.Series["threshold2"].Points.AddXY(0, -yValue);
            chart.Series["threshold2"].Points.AddXY(10000, -yValue);
            chart.Series["threshold2"].BorderDashStyle = ChartDashStyle.Dash;
            chart.Series["threshold2"].BorderWidth = 2;

            chart.Invalidate();
        }

        /// <summary>
        /// Unhooks the size handler before disposing components and the base control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            SizeChanged -= ControlSizeChanged;

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the chart area "ChartArea1", the legend "Legend1" and the five series whose names
        /// the other methods look up as strings. DrawPoint gives its new series these same area and
        /// legend names.
        /// </summary>
        private void InitializeComponent()
        {
            ChartArea chartArea1 = new ChartArea();
            Legend legend1 = new Legend();
            Series series1 = new Series();
            Series series2 = new Series();
            Series series3 = new Series();
            Series series4 = new Series();
            Series series5 = new Series();
            this.chart = new Chart();
            this.SuspendLayout();

            chartArea1.Name = "ChartArea1";
            this.chart.ChartAreas.Add(chartArea1);
            legend1.Name = "Legend1";
            this.chart.Legends.Add(legend1);
            this.chart.Location = new Point(0, 0);
            this.chart.Name = "chart1";
            series1.ChartArea = "ChartArea1";
            series1.Legend = "Legend1";
            series1.Name = "Limit Line 1";
            this.chart.Series.Add(series1);
            series2.ChartArea = "ChartArea1";
            series2.Legend = "Legend1";
            series2.Name = "Limit Line 2";
            this.chart.Series.Add(series2);
            series3.ChartArea = "ChartArea1";
            series3.Legend = "Legend1";
            series3.Name = "Series3";
            this.chart.Series.Add(series3);
            series4.ChartArea = "ChartArea1";
            series4.Legend = "Legend1";
            series4.Name = "Series4";
            this.chart.Series.Add(series4);
            series5.ChartArea = "ChartArea1";
            series5.Legend = "Legend1";
            series5.Name = "Series5";
            this.chart.Series.Add(series5);
            this.chart.TabIndex = 0;
            this.chart.Text = "chart";
            this.chart.Dock = DockStyle.Fill;

            this.Name = "RealTimeChart";
            this.Size = new Size(425, 425);
            this.MinimumSize = new Size(525, 425);
            this.MaximumSize = new Size(825, 725);
            this.SizeChanged += ControlSizeChanged;
            this.Controls.Add(this.chart);
            this.ResumeLayout(false);
        }

    }
}
