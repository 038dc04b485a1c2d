/*
 * Paints menus and tool strips in the GlobalUI palette. The tool strip calls each override while
 * it paints. Item backgrounds switch between the hover and normal menu colors, separators become a
 * thin line, and strip backgrounds are filled flat. Every strip except msMain also gets an extra
 * outline around its border.
 */
using GlobalUI;

namespace Calvoro.CB.SDT.GUI.UserControls
{
    internal class CustomMenuRenderer : ToolStripRenderer
    {
        protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
        {
            if (e.Item.Selected)
            {
                e.Graphics.FillRectangle(new SolidBrush(ControlConstants.MenuItemHoverColor), e.Item.ContentRectangle);
                // The text color changes along with the background, so the label stays readable
                // against the hover fill.
                e.Item.ForeColor = ControlConstants.ActiveCaption;
            }
            else
            {
                using SolidBrush brush = new(ControlConstants.MenuColor);
                e.Graphics.FillRectangle(brush, e.Item.ContentRectangle);
                e.Item.ForeColor = ControlConstants.MenuTextColor;
            }
        }

        protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
        {
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            Rectangle rect = new(Point.Empty, e.Item.Size);
            Color c = ControlConstants.MenuTextColor;
            // The line is drawn at half height and inset 6 px at each end; for a 100 x 9 separator
            // it runs from (6,4) to (94,4).
            var Margin = 6;
            var middle = rect.Height / 2;
            using (var pen = new Pen(c))
            {
                e.Graphics.DrawLine(pen, rect.Left + Margin, middle, rect.Right - Margin, middle);
            }
        }

        protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
        {
            using SolidBrush brush = new(ControlConstants.MenuColor);
            e.Graphics.FillRectangle(brush, e.AffectedBounds);
        }

        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
            base.OnRenderToolStripBorder(e);

            if (e.ToolStrip.Name != "msMain")
            {
                ControlPaint.DrawFocusRectangle(e.Graphics, e.AffectedBounds, ControlConstants.MenuItemHoverColor, ControlConstants.MenuItemHoverColor);
            }
        }
    }
}
