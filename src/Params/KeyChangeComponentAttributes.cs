/*
 * Draws a component as a Grasshopper capsule with a grip for every input and output. Render lets
 * each input draw its incoming wires on the Wires channel, skips every channel except Objects, and
 * on Objects calls RenderComponentCapsule_LLO with all flags true. That method builds a capsule
 * from Bounds and the owner's implied palette and style, adds grips, and draws the body, the icon
 * or nickname, task dots, the obsolete overlay, parameter names and variable-parameter controls.
 * It disposes the capsule at the end.
 */
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using System;
using System.Drawing;

namespace Welredex.Data.Params
{
	public class KeyChangeComponentAttributes : GH_ComponentAttributes
	{
		public KeyChangeComponentAttributes(GH_Component owner) : base(owner)
		{
		}

		protected override void Layout()
		{
			base.Layout();
		}

		protected override void PrepareForRender(GH_Canvas canvas)
		{
			base.PrepareForRender(canvas);
		}

		protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
		{
			// On this pass wires are drawn only by the inputs' own attributes, and the early
			// return keeps the capsule out of the wire layer.
			if (channel == GH_CanvasChannel.Wires)
			{
				foreach (var input in Owner.Params.Input)
				{
					input.Attributes.RenderToCanvas(canvas, GH_CanvasChannel.Wires);
				}
				return;
			}
			if (channel != GH_CanvasChannel.Objects)
			{
				return;
			}

			RenderComponentCapsule_LLO(canvas, graphics, true, true, true, true, true, true);
		}

		public void RenderComponentCapsule_LLO(GH_Canvas canvas, Graphics graphics, bool drawComponentBaseBox, bool drawComponentNameBox, bool drawJaggedEdges, bool drawParameterGrips, bool drawParameterNames, bool drawZuiElements)
		{
			GH_Palette impliedPalette = GH_CapsuleRenderEngine.GetImpliedPalette(Owner);
			GH_Capsule capsule = GH_Capsule.CreateCapsule(Bounds, impliedPalette);
			GH_PaletteStyle impliedStyle = GH_CapsuleRenderEngine.GetImpliedStyle(impliedPalette, Selected, Owner.Locked, Owner.Hidden);
			if (drawParameterGrips)
			{
				foreach (IGH_Param input in Owner.Params.Input)
				{
					capsule.AddInputGrip(input.Attributes.InputGrip.Y);
				}
				foreach (IGH_Param output in Owner.Params.Output)
				{
					capsule.AddOutputGrip(output.Attributes.OutputGrip.Y);
				}
			}
			else
			{
				// Only the first input and the first output get grips here, so this branch needs
				// at least one of each or the index throws.
				capsule.AddInputGrip(Owner.Params.Input[0].Attributes.InputGrip.Y);
				capsule.AddOutputGrip(Owner.Params.Output[0].Attributes.OutputGrip.Y);
			}
			capsule.Render(graphics, impliedStyle);
			// In icon mode the 24x24 icon, or its locked version when the owner is locked, fills
			// the inner bounds. Otherwise a black text capsule shows the nickname and is disposed
			// straight after drawing.
			if (IsIconMode(Owner.IconDisplayMode))
			{
				if (drawComponentBaseBox)
				{
					capsule.Render(graphics, impliedStyle);
				}
				if (drawComponentNameBox && Owner.Icon_24x24 != null)
				{
					if (Owner.Locked)
					{
						capsule.RenderEngine.RenderIcon(graphics, Owner.Icon_24x24_Locked, base.m_innerBounds);
					}
					else
					{
						capsule.RenderEngine.RenderIcon(graphics, Owner.Icon_24x24, base.m_innerBounds);
					}
				}
			}
			else
			{
				if (drawComponentBaseBox)
				{
					capsule.Render(graphics, impliedStyle);
				}
				if (drawComponentNameBox)
				{
					GH_Capsule textCapsule = GH_Capsule.CreateTextCapsule(base.m_innerBounds, base.m_innerBounds, GH_Palette.Black, Owner.NickName, GH_FontServer.LargeAdjusted, GH_Orientation.vertical_center, 3, 6);
					textCapsule.Render(graphics, Selected, Owner.Locked, false);
					textCapsule.Dispose();
				}
			}
			if (drawComponentBaseBox)
			{
				// Only task-capable owners get boundary dots: two when UseTasks is on and one when
				// it is off.
				IGH_TaskCapableComponent taskComponent = Owner as IGH_TaskCapableComponent;
				if (taskComponent != null)
				{
					if (taskComponent.UseTasks)
					{
						capsule.RenderEngine.RenderBoundaryDots(graphics, 2, impliedStyle);
					}
					else
					{
						capsule.RenderEngine.RenderBoundaryDots(graphics, 1, impliedStyle);
					}
				}
			}
			// The obsolete overlay needs all four conditions: the name box is drawn, the owner is
			// obsolete, the global obsolete-tags setting is on, and the canvas is in Control mode.
			if (drawComponentNameBox && Owner.Obsolete && CentralSettings.CanvasObsoleteTags && canvas.DrawingMode == GH_CanvasMode.Control)
			{
				GH_GraphicsUtil.RenderObjectOverlay(graphics, Owner, base.m_innerBounds);
			}
			if (drawParameterNames)
			{
				RenderComponentParameters(canvas, graphics, Owner, impliedStyle);
			}
			if (drawZuiElements)
			{
				base.RenderVariableParameterUI(canvas, graphics);
			}
			capsule.Dispose();
		}
	}
}
