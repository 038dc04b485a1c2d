/*
 * A group box that switches between active and inactive on each click and, while inactive, covers
 * its inner area with the disabled texture. It starts out inactive because the flag defaults to
 * false, and every change repaints it at once through Invalidate and Update.
 */
using System;
using System.Windows.Forms;

using System.Drawing;

using GlobalUI;

namespace CustomControls
{
    public class ClickableGroupBox : GroupBox
    {
        // Группа заблокирована, по умолчанию - выключена
        private bool isActive_;
        public bool IsActive
        {
            get
            {
                return isActive_;
            }
            set
            {
                isActive_ = value;
                Invalidate();
                Update();
            }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            IsActive = !IsActive;
            Invalidate();
            Update();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            if (!IsActive)
            {
                // Нарисовать закрытый для текстур прямоугольник
                Rectangle rect = ClientRectangle;
                // The texture is inset 5 pixels at the left, right and bottom and 15 at the top,
                // so the caption stays visible. A 200×100 client area gives the rectangle (5, 15,
                // 190, 80).
                rect.X = rect.X + 5;
                rect.Y = rect.Y + 15;           // смещение названия группы элементов
                rect.Width = rect.Width - 10;
                rect.Height = rect.Height - 20;

                TextureBrush brush = new TextureBrush(ActuatorControlResources.disabled_texture);
                g.FillRectangle(brush, rect);
            }
        }
    }
}
