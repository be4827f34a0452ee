/*
 * Pen input on this canvas is drawn as live geometry into a shared DrawingGroup instead of being
 * kept as ink strokes. The canvas installs its CustomDynamicRenderer at construction. While the
 * pen moves, the renderer's OnDraw appends each geometry piece to that group, moving the work to
 * the application dispatcher when called off the UI thread. Collected strokes are emptied at once,
 * and a mouse-up wipes both the strokes and the drawing group. FilterPlugin hooks stylus down,
 * move and up.
 */
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Input.StylusPlugIns;
using System.Windows.Media;

namespace DesignDoll
{
    class CustomInkCanvas : InkCanvas
    {
        /// <summary>
        /// Public so other code can reach its drawingGroup; the constructor hands this same
        /// instance to DynamicRenderer.
        /// </summary>
        public CustomDynamicRenderer customRenderer = new CustomDynamicRenderer();

        public CustomInkCanvas()
        {
            DynamicRenderer = customRenderer;
        }

        protected override void OnStrokeCollected(InkCanvasStrokeCollectedEventArgs e)
        {
            base.OnStrokeCollected(e);
            // Runs after the base handler has stored the new stroke, so a finished stroke does not
            // stay on screen as ink.
            InkPresenter.Strokes.Clear();
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            // Each mouse-up discards everything drawn during the press, before the base handling
            // runs.
            ClearDrawingGroup();
            base.OnMouseUp(e);
        }

        public void ClearDrawingGroup()
        {
            Strokes.Clear();
            // Clearing Strokes alone would leave the geometry added by OnDraw in place, so the
            // renderer's group is emptied too.
            customRenderer.drawingGroup.Children.Clear();
        }
    }

    /// <summary>
    /// Records instead of painting: OnDraw ignores the given DrawingContext and adds the pen's
    /// geometry and brush to drawingGroup as a GeometryDrawing with no outline pen.
    /// </summary>
    class CustomDynamicRenderer : DynamicRenderer
    {
        public DrawingGroup drawingGroup;
        delegate void DrawAction(Brush fillBrush, Geometry geometry);

        static DrawAction drawActiom;


        public CustomDynamicRenderer()
        {
            drawingGroup = new DrawingGroup();
            drawActiom = new DrawAction(draw);
        }
        private void draw(Brush fillBrush, Geometry geometry)
        {
            drawingGroup.Children.Add(
                new GeometryDrawing(fillBrush, null, geometry));
        }

        protected override void OnDraw(DrawingContext drawingContext, StylusPointCollection stylusPoints, Geometry geometry, Brush fillBrush)
        {
            var dispatcher = System.Windows.Application.Current.Dispatcher;
            // drawingGroup belongs to the UI thread, so from any other thread the add is queued
            // with BeginInvoke and runs later rather than inline.
            if (dispatcher.CheckAccess())
            {
                drawActiom(fillBrush, geometry);
            }
            else
            {
                dispatcher.BeginInvoke(drawActiom, fillBrush, geometry);
            }
        }
    }

    /// <summary>
    /// Stylus plug-in that, for each down, move and up batch, runs the base handler first and then
    /// sets the point collection back on the input.
    /// </summary>
    class FilterPlugin : StylusPlugIn
    {
        protected override void OnStylusDown(RawStylusInput rawStylusInput)
        {
            base.OnStylusDown(rawStylusInput);
            this.Filter(rawStylusInput);
        }

        protected override void OnStylusMove(RawStylusInput rawStylusInput)
        {
            base.OnStylusMove(rawStylusInput);
            this.Filter(rawStylusInput);
        }

        protected override void OnStylusUp(RawStylusInput rawStylusInput)
        {
            base.OnStylusUp(rawStylusInput);
            this.Filter(rawStylusInput);
        }

        private void Filter(RawStylusInput rawStylusInput)
        {
            StylusPointCollection collection = rawStylusInput.GetStylusPoints();
            for (int i = 0; i < collection.Count; i++)
            {
                StylusPoint stylusPoint = collection[i];
                collection[i] = stylusPoint;
            }
            rawStylusInput.SetStylusPoints(collection);
        }
    }
}
