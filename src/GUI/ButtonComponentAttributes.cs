/*
 * Extends a component's canvas box with a full-width button strip below it, draws that strip as a
 * black capsule showing btnText, and turns a left click inside it into mouseDownEvent. Layout has
 * to run before Render and RespondToMouseDown, because both read ButtonBounds and only Layout sets
 * it.
 */
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;

namespace Welredex.Data.GUI
{
    /// <summary>
    /// Component attributes with a button under the component. A left click on the button raises
    /// mouseDownEvent.
    /// </summary>
    public class ButtonComponentAttributes : GH_ComponentAttributes
    {
        public delegate void MouseDownEvent(object sender);
        public event MouseDownEvent mouseDownEvent;

        public string btnText = "";
        public RectangleF ButtonBounds { get; private set; }

        public ButtonComponentAttributes(GH_Component owner) : base(owner)
        {
        }

        protected override void Layout()
        {
            base.Layout();
            RectangleF rec = Bounds;
            // The button lies 2 units below the base box and 2 in from each side. The added 24
            // covers the 2-unit gap, the 20-unit button and a 2-unit margin, so a box at X 10,
            // bottom 50, width 100 gets a button of (12, 52, 96, 20) and a new bottom of 74.
            ButtonBounds = new RectangleF(rec.X + 2, rec.Bottom + 2, rec.Width - 4, 20);
            rec.Height += 24;
            Bounds = rec;
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);
            if (channel == GH_CanvasChannel.Objects)
            {
                GH_Capsule button = GH_Capsule.CreateTextCapsule(ButtonBounds, ButtonBounds, GH_Palette.Black, btnText, GH_FontServer.Standard, GH_Orientation.horizontal_center, 2, 0);
                // The capsule is drawn highlighted when the component is selected and drawn as
                // locked when the owner is locked. It is disposed right after drawing because a
                // new one is built on every render.
                button.Render(graphics, Selected, Owner.Locked, false);
                button.Dispose();
            }
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Only a left click inside the button is consumed; any other click falls through to
            // the base handling.
            if (e.Button == MouseButtons.Left && ButtonBounds.Contains(e.CanvasLocation))
            {
                mouseDownEvent?.Invoke(this);
                return GH_ObjectResponse.Handled;
            }
            return base.RespondToMouseDown(sender, e);
        }
    }
}
