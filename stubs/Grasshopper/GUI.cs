// Stand-in for Grasshopper's canvas and GUI (Grasshopper.GUI, Grasshopper.Kernel.Attributes):
// plain System.Drawing shapes for components, params, wires and capsules; context menu items.
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;

namespace Grasshopper.GUI
{
    /// <summary>A text box inside a context menu; each change of its text is handed on.</summary>
    public class GH_MenuTextBox : ToolStripTextBox
    {
        public delegate void KeyDownEventHandler(GH_MenuTextBox sender, KeyEventArgs e);
        public delegate void TextChangedEventHandler(GH_MenuTextBox sender, string newText);

        public GH_MenuTextBox(string text, KeyDownEventHandler keydown, TextChangedEventHandler textchanged)
        {
            Text = text;
            if (keydown != null) KeyDown += (s, e) => keydown(this, e);
            if (textchanged != null) TextChanged += (s, e) => textchanged(this, Text);
        }
    }

    public enum GH_ObjectResponse { Ignore, Capture, Release, Handled }

    public class GH_CanvasMouseEvent
    {
        public GH_CanvasMouseEvent(MouseButtons button, PointF canvasLocation) { Button = button; CanvasLocation = canvasLocation; }
        public MouseButtons Button { get; }
        public PointF CanvasLocation { get; }
    }
}

namespace Grasshopper.GUI.HTML
{
    public class GH_HtmlFormatter
    {
        readonly Kernel.IGH_InstanceDescription m_source;
        public GH_HtmlFormatter(Kernel.IGH_InstanceDescription source) { m_source = source; Title = source?.Name; Description = source?.Description; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string ContactURI { get; set; }

        public string HtmlFormat()
        {
            var sb = new StringBuilder("<html><body>");
            sb.Append("<h3>" + ReplaceSpecialCharCodes(Title) + "</h3>");
            sb.Append("<p>" + ReplaceSpecialCharCodes(Description) + "</p>");
            if (ContactURI != null) sb.Append("<p><a href=\"" + ContactURI + "\">" + ContactURI + "</a></p>");
            return sb.Append("</body></html>").ToString();
        }

        /// <summary>Writes characters outside ASCII as numeric character codes; markup passes as it is.</summary>
        public static string ReplaceSpecialCharCodes(string text) =>
            string.Concat((text ?? "").Select(c => c > 127 ? "&#" + (int)c + ";" : c.ToString()));
    }
}

namespace Grasshopper.GUI.Canvas
{
    public static class CentralSettings
    {
        public static bool CanvasObsoleteTags { get; set; } = true;
    }

    public enum GH_CanvasChannel { Groups, Wires, Objects, Overlay }
    public enum GH_CanvasMode { Control, Export }
    public enum GH_Palette { Normal, Black, White, Grey, Hidden, Locked, Warning, Error }
    public enum GH_Orientation { horizontal_center, vertical_center }

    /// <summary>The canvas: draws into the Graphics it is given.</summary>
    public class GH_Canvas
    {
        public GH_Canvas(Graphics graphics) { Graphics = graphics; }
        public Graphics Graphics { get; }
        public GH_CanvasMode DrawingMode { get; set; } = GH_CanvasMode.Control;
    }

    public class GH_PaletteStyle
    {
        public GH_PaletteStyle(Color fill, Color edge, Color text) { Fill = fill; Edge = edge; Text = text; }
        public Color Fill { get; }
        public Color Edge { get; }
        public Color Text { get; }
    }

    public static class GH_FontServer
    {
        public static Font Standard { get; } = new Font(FontFamily.GenericSansSerif, 8f);
        public static Font LargeAdjusted { get; } = new Font(FontFamily.GenericSansSerif, 10f);
    }

    public class GH_CapsuleRenderEngine
    {
        public static GH_Palette GetImpliedPalette(Kernel.GH_ActiveObject obj)
        {
            if (obj.Locked) return GH_Palette.Locked;
            switch (obj.RuntimeMessageLevel)
            {
                case Kernel.GH_RuntimeMessageLevel.Error: return GH_Palette.Error;
                case Kernel.GH_RuntimeMessageLevel.Warning: return GH_Palette.Warning;
                default: return GH_Palette.Normal;
            }
        }

        public static GH_PaletteStyle GetImpliedStyle(GH_Palette palette, bool selected, bool locked, bool hidden)
        {
            Color fill = palette == GH_Palette.Error ? Color.Tomato : palette == GH_Palette.Warning ? Color.Orange
                : palette == GH_Palette.Black ? Color.Black : locked ? Color.Silver : Color.LightGray;
            return new GH_PaletteStyle(selected ? Color.LightGreen : fill, Color.Black, palette == GH_Palette.Black ? Color.White : Color.Black);
        }

        public void RenderIcon(Graphics graphics, Image icon, RectangleF box) =>
            graphics.DrawImage(icon, box.X + (box.Width - 24) / 2, box.Y + (box.Height - 24) / 2, 24, 24);

        /// <summary>
        /// This stub draws nothing, whereas Grasshopper paints the dots along the capsule's
        /// boundary.
        /// </summary>
        public void RenderBoundaryDots(Graphics graphics, int count, GH_PaletteStyle style) { }
    }

    /// <summary>A rounded box with grips, drawn as plain shapes.</summary>
    public class GH_Capsule : IDisposable
    {
        readonly RectangleF m_box;
        readonly GH_Palette m_palette;
        readonly string m_text;
        readonly Font m_font;
        readonly System.Collections.Generic.List<float> m_inputs = new System.Collections.Generic.List<float>(), m_outputs = new System.Collections.Generic.List<float>();

        GH_Capsule(RectangleF box, GH_Palette palette, string text, Font font) { m_box = box; m_palette = palette; m_text = text; m_font = font; }
        public static GH_Capsule CreateCapsule(RectangleF box, GH_Palette palette) => new GH_Capsule(box, palette, null, null);
        /// <summary>
        /// This stub ignores textbox, orientation, radius and highlight: Render draws a plain
        /// square-cornered rectangle and centres the text in the whole box, whereas Grasshopper
        /// rounds the corners by radius and places the text in textbox.
        /// </summary>
        public static GH_Capsule CreateTextCapsule(RectangleF box, RectangleF textbox, GH_Palette palette, string text, Font font, GH_Orientation orientation, int radius, int highlight)
            => new GH_Capsule(box, palette, text, font);
        public GH_CapsuleRenderEngine RenderEngine { get; } = new GH_CapsuleRenderEngine();

        public void AddInputGrip(float y) => m_inputs.Add(y);
        public void AddOutputGrip(float y) => m_outputs.Add(y);

        public void Render(Graphics graphics, bool selected, bool locked, bool hidden) => Render(graphics, GH_CapsuleRenderEngine.GetImpliedStyle(m_palette, selected, locked, hidden));
        public void Render(Graphics graphics, GH_PaletteStyle style)
        {
            using (var fill = new SolidBrush(style.Fill)) graphics.FillRectangle(fill, m_box);
            using (var edge = new Pen(style.Edge)) graphics.DrawRectangle(edge, m_box.X, m_box.Y, m_box.Width, m_box.Height);
            foreach (var y in m_inputs) graphics.FillEllipse(Brushes.White, m_box.Left - 3, y - 3, 6, 6);
            foreach (var y in m_outputs) graphics.FillEllipse(Brushes.White, m_box.Right - 3, y - 3, 6, 6);
            if (m_text != null)
                using (var text = new SolidBrush(style.Text))
                    graphics.DrawString(m_text, m_font ?? GH_FontServer.Standard, text, m_box, new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center });
        }

        /// <summary>
        /// This stub does nothing here, whereas Grasshopper's capsule releases the outline paths it
        /// builds for drawing.
        /// </summary>
        public void Dispose() { }
    }

    public static class GH_GraphicsUtil
    {
        public static void RenderObjectOverlay(Graphics graphics, Kernel.IGH_DocumentObject owner, RectangleF box) =>
            graphics.DrawLine(Pens.Red, box.Left, box.Top, box.Right, box.Bottom);
    }
}

namespace Grasshopper.Kernel
{
    public interface IGH_Attributes
    {
        RectangleF Bounds { get; set; }
        PointF Pivot { get; set; }
        IGH_Attributes Parent { get; set; }
        bool Selected { get; set; }
        PointF InputGrip { get; }
        PointF OutputGrip { get; }
        void ExpireLayout();
        void PerformLayout();
        void RenderToCanvas(GH_Canvas canvas, GH_CanvasChannel channel);
        GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e);
    }

    public abstract class GH_Attributes<T> : IGH_Attributes where T : IGH_DocumentObject
    {
        bool m_layoutExpired = true;
        protected GH_Attributes(T owner) { Owner = owner; }
        public T Owner { get; }
        public RectangleF Bounds { get; set; }
        public PointF Pivot { get; set; } = new PointF(100, 100);
        public IGH_Attributes Parent { get; set; }
        public bool Selected { get; set; }
        public virtual PointF InputGrip => new PointF(Bounds.Left, Bounds.Top + Bounds.Height / 2);
        public virtual PointF OutputGrip => new PointF(Bounds.Right, Bounds.Top + Bounds.Height / 2);

        public void ExpireLayout() => m_layoutExpired = true;
        public void PerformLayout() { Layout(); m_layoutExpired = false; }
        protected virtual void Layout() { Bounds = new RectangleF(Pivot.X, Pivot.Y, 50, 20); }
        protected virtual void PrepareForRender(GH_Canvas canvas) { }
        protected virtual void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel) { }
        protected static bool IsIconMode(GH_IconDisplayMode mode) => mode == GH_IconDisplayMode.icon;

        public void RenderToCanvas(GH_Canvas canvas, GH_CanvasChannel channel)
        {
            if (m_layoutExpired) PerformLayout();
            PrepareForRender(canvas);
            Render(canvas, canvas.Graphics, channel);
        }

        public virtual GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
    }
}

namespace Grasshopper.Kernel.Attributes
{
    /// <summary>Attributes of a parameter: a box with grips; on the wires channel it draws its incoming wires.</summary>
    public class GH_LinkedParamAttributes : GH_Attributes<IGH_Param>
    {
        public GH_LinkedParamAttributes(IGH_Param param, IGH_Attributes parent) : base(param) { Parent = parent; }
        public virtual bool HasInputGrip => true;
        public virtual bool HasOutputGrip => true;
        protected override void Layout() { if (Parent == null) base.Layout(); }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel == GH_CanvasChannel.Wires)
                foreach (var source in Owner.Sources)
                    graphics.DrawLine(Pens.Black, source.Attributes.OutputGrip, InputGrip);
            else if (channel == GH_CanvasChannel.Objects && Parent == null)
                using (var capsule = GH_Capsule.CreateTextCapsule(Bounds, Bounds, GH_Palette.Normal, Owner.NickName, GH_FontServer.Standard, GH_Orientation.horizontal_center, 3, 0))
                    capsule.Render(graphics, Selected, false, false);
        }
    }

    /// <summary>Attributes of a component: name box in the middle, inputs left, outputs right.</summary>
    public class GH_ComponentAttributes : GH_Attributes<GH_Component>
    {
        const float Row = 20, Side = 40, Middle = 28;
        protected RectangleF m_innerBounds;

        public GH_ComponentAttributes(GH_Component owner) : base(owner) { }

        protected override void Layout()
        {
            int rows = Math.Max(1, Math.Max(Owner.Params.Input.Count, Owner.Params.Output.Count));
            Bounds = new RectangleF(Pivot.X, Pivot.Y, Side * 2 + Middle, rows * Row);
            m_innerBounds = new RectangleF(Pivot.X + Side, Pivot.Y, Middle, rows * Row);
            LayoutSide(Owner.Params.Input, Pivot.X, Owner.Params.Input.Count);
            LayoutSide(Owner.Params.Output, Pivot.X + Side + Middle, Owner.Params.Output.Count);
        }

        void LayoutSide(System.Collections.Generic.List<IGH_Param> side, float x, int count)
        {
            for (int i = 0; i < count; i++)
            {
                var param = side[i];
                if (param.Attributes == null || param.Attributes.Parent != this) param.Attributes = new GH_LinkedParamAttributes(param, this);
                param.Attributes.Bounds = new RectangleF(x, Bounds.Top + i * Bounds.Height / count, Side, Bounds.Height / count);
            }
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel == GH_CanvasChannel.Wires)
            {
                foreach (var input in Owner.Params.Input) input.Attributes.RenderToCanvas(canvas, GH_CanvasChannel.Wires);
                return;
            }
            if (channel != GH_CanvasChannel.Objects) return;
            var palette = GH_CapsuleRenderEngine.GetImpliedPalette(Owner);
            using (var capsule = GH_Capsule.CreateCapsule(Bounds, palette))
            {
                foreach (var p in Owner.Params.Input) capsule.AddInputGrip(p.Attributes.InputGrip.Y);
                foreach (var p in Owner.Params.Output) capsule.AddOutputGrip(p.Attributes.OutputGrip.Y);
                var style = GH_CapsuleRenderEngine.GetImpliedStyle(palette, Selected, Owner.Locked, Owner.Hidden);
                capsule.Render(graphics, style);
                capsule.RenderEngine.RenderIcon(graphics, Owner.Icon_24x24, m_innerBounds);
                RenderComponentParameters(canvas, graphics, Owner, style);
            }
        }

        public static void RenderComponentParameters(GH_Canvas canvas, Graphics graphics, IGH_DocumentObject owner, GH_PaletteStyle style)
        {
            var component = (GH_Component)owner;
            using (var brush = new SolidBrush(style.Text))
                foreach (var p in component.Params)
                    if (p.Attributes != null) graphics.DrawString(p.NickName ?? "", GH_FontServer.Standard, brush, p.Attributes.Bounds);
        }

        protected void RenderVariableParameterUI(GH_Canvas canvas, Graphics graphics)
        {
            if (Owner is IGH_VariableParameterComponent)
                graphics.DrawLine(Pens.Gray, Bounds.Left, Bounds.Bottom - 1, Bounds.Left + Side, Bounds.Bottom - 1);
        }
    }
}
