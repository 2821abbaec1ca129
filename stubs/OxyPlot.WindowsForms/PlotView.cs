// Stand-in for the OxyPlot.WindowsForms library, which is not served here: the WinForms control
// that shows an OxyPlot PlotModel (OxyPlot.Core is the served package). It is a plain stand-in for
// a renderer: it attaches the model and keeps it updated (data, axis ranges) when the plot is
// invalidated, but draws nothing and offers no mouse interaction, tracker or zoom rectangle.
using System.ComponentModel;
using System.Windows.Forms;
using OxyPlot;

namespace OxyPlot.WindowsForms
{
    public class PlotView : Control, IPlotView
    {
        private PlotModel model;

        /// <summary>The shown model. A model belongs to one view at a time.</summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public PlotModel Model
        {
            get => model;
            set
            {
                if (model == value) return;
                ((IPlotModel)model)?.AttachPlotView(null);
                model = value;
                ((IPlotModel)model)?.AttachPlotView(this);
                InvalidatePlot(true);
            }
        }

        public PlotModel ActualModel => model;

        Model IView.ActualModel => model;

        public IPlotController ActualController { get; } = new PlotController();

        IController IView.ActualController => ActualController;

        public OxyRect ClientArea => new OxyRect(0, 0, Width, Height);

        /// <summary>Updates the model (its series data too when updateData is true).</summary>
        public void InvalidatePlot(bool updateData = true)
        {
            if (model == null) return;
            lock (model.SyncRoot)
            {
                ((IPlotModel)model).Update(updateData);
            }
        }

        // Nothing is drawn, so there is no cursor, tracker or zoom rectangle to show.
        public void SetCursorType(CursorType cursorType) { }

        public void ShowTracker(TrackerHitResult trackerHitResult) { }

        public void HideTracker() { }

        public void ShowZoomRectangle(OxyRect rectangle) { }

        public void HideZoomRectangle() { }

        public void SetClipboardText(string text) => Clipboard.SetText(text);
    }
}
