// Stand-in for the OxyPlot.Wpf package (not served by any registry here): a plain WPF control that
// draws an OxyPlot.Core PlotModel, with the members the program calls. No mouse interaction or tracker.
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace OxyPlot.Wpf
{
    /// <summary>
    /// Shows its Model and redraws when the model is invalidated.
    /// </summary>
    public class Plot : FrameworkElement, IPlotView
    {
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register("Model", typeof(PlotModel), typeof(Plot), new PropertyMetadata(null, OnModelChanged));

        public PlotModel Model
        {
            get { return (PlotModel)this.GetValue(ModelProperty); }
            set { this.SetValue(ModelProperty, value); }
        }

        PlotModel IPlotView.ActualModel
        {
            get { return this.Model; }
        }

        Model IView.ActualModel
        {
            get { return this.Model; }
        }

        IController IView.ActualController
        {
            get { return null; }
        }

        OxyRect IView.ClientArea
        {
            get { return new OxyRect(0, 0, this.ActualWidth, this.ActualHeight); }
        }

        /// <summary>
        /// Zooms every axis about its centre; a factor above 1 zooms in.
        /// </summary>
        public void ZoomAllAxes(double factor)
        {
            if (this.Model == null) return;
            foreach (var axis in this.Model.Axes)
            {
                axis.ZoomAtCenter(factor);
            }

            this.InvalidatePlot(false);
        }

        public void ResetAllAxes()
        {
            if (this.Model == null) return;
            this.Model.ResetAllAxes();
            this.InvalidatePlot(false);
        }

        /// <summary>
        /// Writes the model as a PNG of the given size, on a white background where the model has none.
        /// </summary>
        public void SaveBitmap(string fileName, int width, int height)
        {
            var visual = new DrawingVisual();
            using (var dc = visual.RenderOpen())
            {
                dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, width, height));
                this.RenderModel(dc, width, height);
            }

            var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = File.Create(fileName))
            {
                encoder.Save(stream);
            }
        }

        public void InvalidatePlot(bool updateData = true)
        {
            if (!this.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new System.Action(() => this.InvalidatePlot(updateData)));
                return;
            }

            var model = (IPlotModel)this.Model;
            if (model != null)
            {
                lock (this.Model.SyncRoot)
                {
                    model.Update(updateData);
                }
            }

            this.InvalidateVisual();
        }

        void IPlotView.HideTracker()
        {
        }

        void IPlotView.ShowTracker(TrackerHitResult trackerHitResult)
        {
        }

        void IPlotView.SetClipboardText(string text)
        {
            Clipboard.SetText(text);
        }

        void IView.SetCursorType(CursorType cursorType)
        {
        }

        void IView.HideZoomRectangle()
        {
        }

        void IView.ShowZoomRectangle(OxyRect rectangle)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // A transparent background lets the whole area take the right click for the context menu.
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, this.ActualWidth, this.ActualHeight));
            this.RenderModel(drawingContext, this.ActualWidth, this.ActualHeight);
        }

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var plot = (Plot)d;
            var oldModel = e.OldValue as IPlotModel;
            if (oldModel != null) oldModel.AttachPlotView(null);
            var newModel = e.NewValue as IPlotModel;
            if (newModel != null) newModel.AttachPlotView(plot);
            plot.InvalidatePlot(true);
        }

        private void RenderModel(DrawingContext drawingContext, double width, double height)
        {
            var model = (IPlotModel)this.Model;
            if (model == null || width <= 0 || height <= 0) return;
            lock (this.Model.SyncRoot)
            {
                var context = new DrawingRenderContext(drawingContext);
                model.Render(context, new OxyRect(0, 0, width, height));
                context.CleanUp();
            }
        }
    }
}
