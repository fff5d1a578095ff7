using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using System.Linq;

namespace ECOPES.Model.Extension.ChartHelper
{
    public static class PlotHelper
    {
        private static readonly OxyThickness ZERO_THICKNESS = new OxyThickness(0);

        /// <summary>
        /// Converts an array of doubles to a BarSeries.
        /// </summary>
        /// <param name="values">The array of doubles.</param>
        /// <param name="colour">The color of the bars.</param>
        /// <returns>The generated BarSeries.</returns>
        public static BarSeries AsBarSeries(this double[] values, int colour)
        {
            // One bar per value in array order, which sets the category order along the category
            // axis.
            BarItem[] items = values.Select(v => new BarItem(v)).ToArray();
            OxyColor color = colour.AsColor();
            BarSeries barSeries = new BarSeries
            {
                StrokeThickness = 0,
                StrokeColor = color,
                FillColor = color,
                XAxisKey = "level",
                YAxisKey = "skill"
            };
            barSeries.Items.AddRange(items);
            return barSeries;
        }

        /// <summary>
        /// Converts an integer color value to an OxyColor.
        /// </summary>
        /// <param name="colour">The color value as an integer.</param>
        /// <returns>The converted OxyColor.</returns>
        public static OxyColor AsColor(this int colour)
        {
            // Forces full opacity: 0x3366CC becomes 0xFF3366CC. Any bits already in the top byte
            // of colour are OR-ed into the alpha.
            return OxyColor.FromUInt32((uint)((0xff << 24) | colour));
        }

        /// <summary>
        /// Creates a vertical bar chart plot model using the provided bar series.
        /// </summary>
        /// <param name="barSerieses">The array of bar series.</param>
        /// <param name="min">The minimum value of the plot.</param>
        /// <param name="max">The maximum value of the plot.</param>
        /// <param name="step">The step value of the plot.</param>
        /// <returns>The generated plot model.</returns>
        public static PlotModel BarChartVertical(this BarSeries[] barSerieses, double min, double max, double step)
        {
            // Zero margins and padding let the bars fill the whole control with no room for axis
            // labels.
            var model = new PlotModel
            {
                PlotAreaBorderThickness = ZERO_THICKNESS,
                PlotMargins = ZERO_THICKNESS,
                Padding = ZERO_THICKNESS,
                Background = OxyColors.Transparent,
                IsLegendVisible = false,
            };

            // All series share one category axis, so series with the same item index are drawn
            // side by side in one category.
            System.Array.ForEach(barSerieses, b => model.Series.Add(b));

            // Value axis on the left, so the bars stand vertically; its range and grid step
            // come straight from the arguments.
            var barAxis = new LinearAxis
            {
                Position = AxisPosition.Left,
                Minimum = min - 0,
                Maximum = max + 0,
                MajorStep = step,
                TickStyle = TickStyle.None,
                Key = "level",
                MajorGridlineStyle = LineStyle.Solid,
                MajorGridlineColor = OxyColors.Gray,
            };

            // Hidden category axis; GapWidth 0.4 leaves a gap of 40 percent of a bar's width
            // between categories.
            var catAxis = new CategoryAxis
            {
                Position = AxisPosition.Bottom,
                GapWidth = 0.4,
                Key = "skill",
                TickStyle = TickStyle.None,
                IsAxisVisible = false,
                MajorGridlineStyle = LineStyle.None,
            };

            model.Axes.Add(catAxis);
            model.Axes.Add(barAxis);

            return model;
        }

        /// <summary>
        /// Converts an array of double values to a ScatterSeries.
        /// </summary>
        /// <param name="values">The array of double values.</param>
        /// <returns>A ScatterSeries representing the points.</returns>
        public static ScatterSeries AsScatterSeries(this double[] values)
        {
            // X positions start at 1, so values {3, 5} plot at (1,3) and (2,5).
            var points = values
                .Select((v, i) => new ScatterPoint(i + 1, v))
                .ToArray();

            var scatterSeries = new ScatterSeries
            {
                MarkerType = MarkerType.Circle,
                MarkerStroke = OxyColor.FromUInt32(0xFF4472C4),
                MarkerFill = OxyColor.FromUInt32(0xFF70AD47),
                MarkerSize = 4,
                MarkerStrokeThickness = 1,
            };

            scatterSeries.Points.AddRange(points);

            return scatterSeries;
        }

        /// <summary>
        /// Converts a ScatterSeries into a PlotModel.
        /// </summary>
        /// <param name="scatterSeries">The ScatterSeries to convert.</param>
        /// <param name="min">The minimum value for the y-axis.</param>
        /// <param name="max">The maximum value for the y-axis.</param>
        /// <param name="step">The step value for the minor tick marks on the y-axis.</param>
        /// <returns>A PlotModel representing the ScatterSeries.</returns>
        public static PlotModel Scatter(this ScatterSeries scatterSeries, double min, double max, double step)
        {
            var model = new PlotModel
            {
                PlotAreaBorderThickness = ZERO_THICKNESS,
                PlotMargins = ZERO_THICKNESS,
                Padding = new OxyThickness(20, 10, 20, 20),
                Background = OxyColors.Transparent,
                IsLegendVisible = false,
            };

            model.Series.Add(scatterSeries);

            // Relies on the points being added in increasing X order, so the last point gives the
            // largest X.
            var lastPoint = scatterSeries.Points.LastOrDefault();
            // Half a unit past the last point keeps end markers inside the plot; with no points
            // the axis runs 0.5 to 1.5.
            double maxX = (lastPoint == null ? 1 : lastPoint.X) + .5;

            var xAxis = new LinearAxis
            {
                Position = AxisPosition.Bottom,
                Minimum = 0.5,
                Maximum = maxX,
                MajorStep = 1,
                TickStyle = TickStyle.None,
                MajorGridlineStyle = LineStyle.None,
            };

            // Half a unit beyond min and max keeps markers on the limits from being clipped.
            var yAxis = new LinearAxis
            {
                Position = AxisPosition.Left,
                Minimum = min - .5,
                Maximum = max + .5d,
                MajorStep = max - min,
                MinorStep = step,
                TickStyle = TickStyle.Crossing,
                TicklineColor = OxyColor.FromUInt32(0xFF70AD47),
                MajorTickSize = 5,
                MinorTickSize = 5,
                MajorGridlineStyle = LineStyle.Solid,
                MajorGridlineColor = OxyColors.LightGray,
                MinorGridlineStyle = LineStyle.Solid,
                MinorGridlineColor = OxyColors.LightGray,
            };

            model.Axes.Add(xAxis);
            model.Axes.Add(yAxis);

            // Zero baseline across the whole x range; it only shows when 0 falls inside min - 0.5
            // to max + 0.5.
            var horizontalLine = new LineAnnotation
            {
                Type = LineAnnotationType.Horizontal,
                Y = 0,
                MinimumX = 0.5,
                MaximumX = maxX,
                Color = OxyColors.DarkGray,
                LineStyle = LineStyle.Solid,
            };

            // Line on the left edge of the x range that covers only min to max, not the padded
            // half units.
            var verticalLine = new LineAnnotation
            {
                Type = LineAnnotationType.Vertical,
                X = 0.5,
                MinimumY = min,
                MaximumY = max,
                Color = OxyColor.FromUInt32(0xFF70AD47),
                LineStyle = LineStyle.Solid,
            };

            model.Annotations.Add(horizontalLine);
            model.Annotations.Add(verticalLine);


            return model;
        }
    }
}
