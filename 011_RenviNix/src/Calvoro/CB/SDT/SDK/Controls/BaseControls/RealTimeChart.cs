/*
 * A Windows Forms user control that wraps a DataVisualization chart to plot values live along a
 * scrolling X axis. Initialize must run after construction: it styles the five series built by
 * InitializeComponent and sets both axes through UpdateMinMax. After that, DrawPoint appends to a
 * chain of numbered line series, and DrawCurrentPoint moves one marker while stretching and
 * scrolling the X axis as it nears an edge. The methods share _seriesIndex, _currentSeries and the
 * X range that UpdateMinMax records, which Clear and the scrolling logic fall back to.
 */
using GlobalUI;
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
        /// Number of the newest line series: Initialize sets it to 5, each new series in DrawPoint
        /// raises it by one, and Clear walks up to it.
        /// </summary>
        private int _seriesIndex;
        private string _currentSeries;
        /// <summary>
        /// X range from the last UpdateMinMax call. It is the floor that DrawCurrentPoint scrolls
        /// back to and the maximum that Clear restores.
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
        /// Series3 becomes the blue current-point marker, Series4 an invisible point series, and
        /// Series5 the first line that DrawPoint writes to. DrawPoint and DrawCurrentPoint depend
        /// on _currentSeries, which is first set at the end of this method.
        /// </summary>
        public void Initialize(int xMin, int yMin, int xMax, int yMax, string xTitle, string yTitle)
        {
            chart.Series["Limit Line 1"].IsVisibleInLegend = false;
            chart.Series["Limit Line 1"].ChartType = SeriesChartType.Line;
            chart.Series["Limit Line 1"].Color = Color.Red;
            chart.Series["Limit Line 1"].BorderWidth = 2;

            chart.Series["Limit Line 2"].IsVisibleInLegend = false;
            chart.Series["Limit Line 2"].ChartType = SeriesChartType.Line;
            chart.Series["Limit Line 2"].Color = Color.Red;
            chart.Series["Limit Line 2"].BorderWidth = 2;

            chart.Series["Series3"].IsVisibleInLegend = false;
            chart.Series["Series3"].ChartType = SeriesChartType.Point;
            chart.Series["Series3"].Color = Color.Blue;
            chart.Series["Series3"].BorderWidth = 0;

            chart.Series["Series4"].IsVisibleInLegend = false;
            chart.Series["Series4"].ChartType = SeriesChartType.Point;
            chart.Series["Series4"].Color = Color.Transparent;
            chart.Series["Series4"].BorderWidth = 0;

            chart.Series["Series5"].IsVisibleInLegend = false;
            chart.Series["Series5"].ChartType = SeriesChartType.Line;
            chart.Series["Series5"].Color = Color.Blue;
            chart.Series["Series5"].BorderWidth = 2;

            UpdateMinMax(xMin, yMin, xMax, yMax);
            UpdateXYTitle(xTitle, yTitle);

            // Numbering restarts here, so the next series that DrawPoint creates is Series6, then
            // Series7, and so on.
            _seriesIndex = 5;
            _currentSeries = "Series5";
        }

        /// <summary>
        /// Reuses the first title if one exists; otherwise it adds a styled title once.
        /// </summary>
        public void UpdateTitle(string titleText)
        {
            if (chart.Titles.Count > 0)
                chart.Titles[0].Text = titleText;
            else
            {
                var title = new Title(titleText);
                title.Alignment = ContentAlignment.TopLeft;
                title.Font = FontsManager.LatoBold12;
                title.ForeColor = Color.MidnightBlue;
                chart.Titles.Add(title);
            }
        }

        /// <summary>
        /// Each call adds three more corner points to Series4, (0,0), (0,yMax) and (xMax,0),
        /// because earlier points are not cleared first. The scroll view is then made exactly as
        /// wide as the X range, so the whole range shows and one small scroll moves a full width.
        /// </summary>
        public void UpdateMinMax(int xMin, int yMin, int xMax, int yMax)
        {
            var c = chart.ChartAreas[0];
            c.AxisX.Minimum = xMin;
            c.AxisY.Minimum = yMin;
            c.AxisX.Maximum = xMax;
            c.AxisY.Maximum = yMax;

            _initialXMaxValue = xMax;
            _initialXMinValue = xMin;

            // The grid interval depends only on each axis maximum, not on the span; xMax 250 gives
            // an X interval of 30.
            SetInterval(xMax, c.AxisX);
            SetInterval(yMax, c.AxisY);

            c.RecalculateAxesScale();
            chart.Series["Series4"].Points.AddXY(0, 0);
            chart.Series["Series4"].Points.AddXY(0, yMax);
            chart.Series["Series4"].Points.AddXY(xMax, 0);

            chart.ChartAreas[0].AxisX.ScrollBar.Size = 10;
            chart.ChartAreas[0].AxisX.ScrollBar.ButtonStyle = ScrollBarButtonStyles.SmallScroll;
            chart.ChartAreas[0].AxisX.ScrollBar.IsPositionedInside = true;
            chart.ChartAreas[0].AxisX.ScrollBar.Enabled = true;
            chart.ChartAreas[0].CursorX.IntervalType = DateTimeIntervalType.Seconds;
            chart.ChartAreas[0].CursorX.AutoScroll = false;
            chart.ChartAreas[0].CursorX.IsUserSelectionEnabled = false;
            chart.ChartAreas[0].AxisX.ScaleView.Zoomable = false;
            // With xMin 0 and xMax 100, the view is 100 wide and starts at 0.
            chart.ChartAreas[0].AxisX.ScaleView.MinSize = c.AxisX.Maximum - c.AxisX.Minimum;
            chart.ChartAreas[0].AxisX.ScaleView.Position = c.AxisX.Minimum;
            chart.ChartAreas[0].AxisX.ScaleView.SmallScrollSize = c.AxisX.Maximum - c.AxisX.Minimum;
            chart.ChartAreas[0].AxisX.ScaleView.Size = c.AxisX.Maximum - c.AxisX.Minimum;
        }

        /// <summary>
        /// The first threshold that max does not exceed picks the interval: 150 gives 20, 900 gives
        /// 80, and zero or negative values give 5.
        /// </summary>
        private void SetInterval(int max, Axis axis)
        {
            if (max <= 100)
                axis.Interval = 5;
            else if (max <= 120)
                axis.Interval = 10;
            else if (max <= 200)
                axis.Interval = 20;
            else if (max <= 300)
                axis.Interval = 30;
            else if (max <= 500)
                axis.Interval = 50;
            else if (max <= 800)
                axis.Interval = 70;
            else if (max <= 1000)
                axis.Interval = 80;
            else if (max <= 2000)
                axis.Interval = 150;
            else if (max <= 5000)
                axis.Interval = 300;
            else if (max <= 10000)
                axis.Interval = 500;
            else if (max <= 100000)
                axis.Interval = 10000;
            else if (max <= 1000000)
                axis.Interval = 100000;
            else if (max <= 10000000)
                axis.Interval = 1000000;
            else 
                axis.Interval = 10000000;
        }

        public void UpdateXYTitle(string xTitle, string yTitle)
        {
            var c = chart.ChartAreas[0];
            c.AxisX.Title = xTitle;
            c.AxisX.TitleForeColor = Color.SlateBlue;
            c.AxisX.TitleFont = FontsManager.Lato11;
            c.AxisY.Title = yTitle;
            c.AxisY.TitleForeColor = Color.SlateBlue;
            c.AxisY.TitleFont = FontsManager.Lato11;
        }

        /// <summary>
        /// lineColor is applied only when newSeries creates a series. Otherwise (x, y) joins the
        /// current series in whatever color it already has.
        /// </summary>
        public void DrawPoint(int x, int y, bool mark, Color markColor, bool drawLine, Color lineColor, int size, bool newSeries)
        {
            if (newSeries)
            {
                _seriesIndex++;
                _currentSeries = $"Series{_seriesIndex}";

                chart.Series.Add(new Series
                {
                    Name = _currentSeries,
                    ChartArea = "ChartArea1",
                    Legend = "Legend1",
                    ChartType = SeriesChartType.Line,
                    BorderWidth = 2,
                    IsVisibleInLegend = false
                });

                chart.Series[_currentSeries].Color = lineColor;
                // Only the previous series is hidden from the legend here; the new one is already
                // created hidden.
                chart.Series[$"Series{_seriesIndex - 1}"].IsVisibleInLegend = false;

                // The new series starts at the previous series' last point. If Series5 ended at
                // (10,20), Series6 begins at (10,20) before (x,y) is added, so the line stays
                // joined.
                var series = chart.Series[$"Series{_seriesIndex - 1}"].Points.LastOrDefault();
                if (series != null)
                    chart.Series[_currentSeries].Points.AddXY(series.XValue, series.YValues[0]);
            }

            chart.Series[_currentSeries].Points.AddXY(x, y);
            // ChartType applies to the whole series, so the drawLine value of the most recent call
            // decides how every point of the current series is drawn.
            chart.Series[_currentSeries].ChartType = drawLine ? SeriesChartType.Line : SeriesChartType.Point;

            // Only the point just added gets the marker; earlier points keep their own marker
            // settings.
            if (mark)
            {
                var lastPoint = chart.Series[_currentSeries].Points.Last();
                lastPoint.MarkerStyle = MarkerStyle.Circle;
                lastPoint.MarkerSize = size;
                lastPoint.MarkerBorderWidth = 0;
                lastPoint.MarkerColor = markColor;
            }
        }

        /// <summary>
        /// Series3 is cleared and refilled, so it always holds exactly this one point. The two
        /// branches below then stretch or shrink the X maximum and move the scroll view.
        /// </summary>
        public void DrawCurrentPoint(int x, int y, Color color, int size)
        {
            var prevMin = chart.ChartAreas[0].AxisX.Minimum;
            var prevMax = chart.ChartAreas[0].AxisX.Maximum;

            chart.Series["Series3"].Points.Clear();
            chart.Series["Series3"].Points.AddXY(x, y);

            var noZoomAreaSize = 1;

            // Runs when x comes within 3 of the current maximum and also passes the initial
            // maximum. For example, with an initial range of 0..100, a view size of 100 and x 150,
            // the maximum becomes 151 and the view position becomes 151 − 100 + 1 = 52.
            if (x + 3 > prevMax && x + 3 > _initialXMaxValue)
            {
                // An empty current series gets a seed point just left of x, at the same y.
                if (chart.Series[_currentSeries].Points.Count == 0)
                    chart.Series[_currentSeries].Points.AddXY(x - 1, y);

                chart.ChartAreas[0].AxisX.Maximum = x + noZoomAreaSize;
                chart.ChartAreas[0].AxisX.ScaleView.Position =
                    chart.ChartAreas[0].AxisX.Maximum -
                    chart.ChartAreas[0].AxisX.ScaleView.Size + noZoomAreaSize;
                // The minimum goes back to the initial value so that the earlier part of the axis
                // can still be scrolled to.
                chart.ChartAreas[0].AxisX.Minimum = _initialXMinValue;
            }
            // Runs only once the axis has been stretched past its initial maximum and x comes
            // within 3 of the view's left edge. This check reads the position that the branch
            // above may have just changed.
            if (x - 3 < chart.ChartAreas[0].AxisX.ScaleView.Position && prevMax > _initialXMaxValue)
            {
                chart.ChartAreas[0].AxisX.Maximum = x - noZoomAreaSize;

                // The maximum never drops below the initial maximum, so pulling back never shrinks
                // the axis under its first range.
                if (chart.ChartAreas[0].AxisX.Maximum < _initialXMaxValue)
                    chart.ChartAreas[0].AxisX.Maximum = _initialXMaxValue;

                chart.ChartAreas[0].AxisX.ScaleView.Position = 
                    chart.ChartAreas[0].AxisX.Maximum - chart.ChartAreas[0].AxisX.ScaleView.Size + noZoomAreaSize;
            }

            var point = chart.Series["Series3"].Points.Last();
            point.MarkerStyle = MarkerStyle.Circle;
            point.MarkerSize = size;
            point.MarkerBorderWidth = 0;
            point.MarkerColor = color;
        }

        /// <summary>
        /// Hides the marker but keeps the point, unlike RemoveLastPoint, which deletes it.
        /// </summary>
        public void RemoveLastPointMark()
        {
            if (chart.Series["Series3"].Points.Count > 0)
            {
                var pont = chart.Series["Series3"].Points.Last();
                pont.MarkerStyle = MarkerStyle.None;
            }
        }

        public void RemoveLastPoint()
        {
            if (chart.Series["Series3"].Points.Count > 0)
            {
                var pont = chart.Series["Series3"].Points.Last();
                chart.Series["Series3"].Points.Remove(pont);
            }
        }

        /// <summary>
        /// Replaces all points. An empty array leaves a single (0,0) point instead of an empty
        /// series.
        /// </summary>
        public void DrawLimitLine1(Point[] points)
        {
            chart.Series["Limit Line 1"].Points.Clear();
            for (int i = 0; i < points.Length; i++)
            {
                chart.Series["Limit Line 1"].Points.AddXY(points[i].X, points[i].Y);
            }
            if (points.Length == 0)
                chart.Series["Limit Line 1"].Points.AddXY(0, 0);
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
        /// Renders the chart as JPEG into a new stream that the caller owns.
        /// </summary>
        public MemoryStream GetImage()
        {
            var ms = new MemoryStream();
            chart.SaveImage(ms, ChartImageFormat.Jpeg);

            return ms;
        }

        /// <summary>
        /// Starts at 4, so the invisible Series4 corner points are emptied along with Series5 up to
        /// the newest series. Series3, the limit lines and the threshold lines keep their points.
        /// The series objects stay, so numbering carries on.
        /// </summary>
        public void Clear()
        {
            for (int i = 4; i <= _seriesIndex; i++)
            {
                chart.Series[$"Series{i}"].Points.Clear();
            }
            chart.ChartAreas[0].AxisX.Maximum = _initialXMaxValue;
            // The view goes back to position 0, not to the recorded minimum.
            chart.ChartAreas[0].AxisX.ScaleView.Position = 0;
        }

        /// <summary>
        /// Keeps the width 100 more than the height; a height of 425 gives 525 wide. MinimumSize
        /// and MaximumSize still clamp the result, so a height of 725 gives 825.
        /// </summary>
        private void ControlSizeChanged(object sender, System.EventArgs args)
        {
            Size = new Size(Size.Height + 100, Size.Height);
        }

        /// <summary>
        /// Creates the two dashed series once and redraws them at +yValue and −yValue from x 0 to
        /// 10000; yValue 40 gives lines at 40 and −40. Clear does not touch them.
        /// </summary>
        public void DrawThreshhold(int yValue, Color color)
        {
            if (!chart.Series.Any(series => series.Name == "threshold1"))
                chart.Series.Add("threshold1");
            chart.Series["threshold1"].Points.Clear();
            chart.Series["threshold1"].ChartType = SeriesChartType.Line;
            chart.Series["threshold1"].Color = color;
            chart.Series["threshold1"].Points.AddXY(0, yValue);
            chart.Series["threshold1"].Points.AddXY(10000, yValue);
            chart.Series["threshold1"].BorderDashStyle = ChartDashStyle.Dash;//more styles in ChartDashStyle enum
            chart.Series["threshold1"].BorderWidth = 2;

            if (!chart.Series.Any(series => series.Name == "threshold2"))
                chart.Series.Add("threshold2");
            chart.Series["threshold2"].Points.Clear();
            chart.Series["threshold2"].ChartType = SeriesChartType.Line;
            chart.Series["threshold2"].Color = color;
            chart.Series["threshold2"].Points.AddXY(0, -yValue);
            chart.Series["threshold2"].Points.AddXY(10000, -yValue);
            chart.Series["threshold2"].BorderDashStyle = ChartDashStyle.Dash;//more styles in ChartDashStyle enum
            chart.Series["threshold2"].BorderWidth = 2;

            // Forces a repaint so the moved lines show at once.
            chart.Invalidate();
        }

        #region Component Designer generated code

        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Detaches the resize handler that InitializeComponent attached.
            SizeChanged -= ControlSizeChanged;

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        ///     Required method for Designer support - do not modify
        ///     the contents of this method with the code editor.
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
            chart = new Chart();
            SuspendLayout();
            chartArea1.Name = "ChartArea1";
            chart.ChartAreas.Add(chartArea1);
            legend1.Name = "Legend1";
            chart.Legends.Add(legend1);
            chart.Location = new Point(0, 0);
            chart.Name = "chart1";
            series1.ChartArea = "ChartArea1";
            series1.Legend = "Legend1";
            series1.Name = "Limit Line 1";
            chart.Series.Add(series1);
            series2.ChartArea = "ChartArea1";
            series2.Legend = "Legend1";
            series2.Name = "Limit Line 2";
            chart.Series.Add(series2);
            series3.ChartArea = "ChartArea1";
            series3.Legend = "Legend1";
            series3.Name = "Series3";
            chart.Series.Add(series3);
            series4.ChartArea = "ChartArea1";
            series4.Legend = "Legend1";
            series4.Name = "Series4";
            chart.Series.Add(series4);
            series5.ChartArea = "ChartArea1";
            series5.Legend = "Legend1";
            series5.Name = "Series5";
            chart.Series.Add(series5);
            chart.TabIndex = 0;
            chart.Text = "chart";
            chart.Dock = DockStyle.Fill;
            Name = "RealTimeChart";
            Size = new Size(425, 425);
            MinimumSize = new Size(525, 425);
            MaximumSize = new Size(825, 725);
            SizeChanged += ControlSizeChanged;
            Controls.Add(chart);
            ResumeLayout(false);
        }
        #endregion
    }
}
