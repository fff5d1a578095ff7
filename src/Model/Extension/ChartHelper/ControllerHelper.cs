using OxyPlot;

namespace ECOPES.Model.Extension.ChartHelper
{
    /// <summary>
    /// Controller used to make charts display-only.
    /// </summary>
    public static class ControllerHelper
    {
        /// <summary>
        /// Gets a plot controller with all input bindings removed.
        /// </summary>
        /// <returns>A <see cref="PlotController"/> instance.</returns>
        public static PlotController GetPlotController()
        {
            PlotController controller = new PlotController();
            // Removing every binding means mouse, keyboard and touch input no longer pan, zoom or
            // show trackers.
            controller.UnbindAll();
            return controller;
        }
    }
}
