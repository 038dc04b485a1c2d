/*
 * Drawable element that is positioned, measured, reset, drawn and cleared on a Graphics, reading
 * its background colour through a callback.
 */
using System;
using System.Drawing;

namespace CustomControls
{
    internal interface ActuatorControlImage
    {
        Point Location { get; set; }
        Size GetImageSize();
        void Reset();
        void Draw(Graphics g);
        void Clear(Graphics g);

        Func<Color> BackColorFunc { get; set; }
    }
}
