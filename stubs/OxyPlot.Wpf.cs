// Stand-in for OxyPlot.Wpf's PlotView, which no registry serves here: only the Model and Controller
// properties the views bind. It draws its Model through OxyPlot.SkiaSharp's PngExporter at the
// control's size, again whenever Model changes or the control is resized; it takes no input.
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace OxyPlot.Wpf
{
    public class PlotView : Control
    {
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register(nameof(Model), typeof(PlotModel), typeof(PlotView),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ControllerProperty =
            DependencyProperty.Register(nameof(Controller), typeof(IPlotController), typeof(PlotView));

        public PlotModel Model
        {
            get => (PlotModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }

        public IPlotController Controller
        {
            get => (IPlotController)GetValue(ControllerProperty);
            set => SetValue(ControllerProperty, value);
        }

        // WPF calls OnRender again when the render size changes, so a resize redraws too.
        protected override void OnRender(DrawingContext drawingContext)
        {
            int width = (int)ActualWidth, height = (int)ActualHeight;
            if (Model is null || width < 1 || height < 1) return;
            using var stream = new MemoryStream();
            new OxyPlot.SkiaSharp.PngExporter { Width = width, Height = height }.Export(Model, stream);
            stream.Position = 0;
            var bitmap = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            drawingContext.DrawImage(bitmap, new Rect(0, 0, width, height));
        }
    }
}
