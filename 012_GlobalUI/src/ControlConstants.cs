/*
 * Holds shared layout measurements, one pattern string and the UI colour palette as static members
 * of one class. The readonly fields are fixed when the type is initialised. The Color fields and
 * VersionNumber are plain static fields, so any code can reassign them at run time, and every
 * later reader sees the new value.
 */
using System.Drawing;

namespace GlobalUI
{
    public class ControlConstants
    {
        public static readonly int LeftControlsGap = 25;
        public static readonly int GapBetweenControls = 15;
        public static readonly int TopFirstControls = 70;
        /// <summary>
        /// Width 660 and height 560.
        /// </summary>
        public static readonly Size MinTabPanelSize = new Size(660, 560);
        /// <summary>
        /// Verbatim string, so the backslash reaches the regex engine unchanged. Group 1 captures
        /// CO, then X or a digit, then X or 1. Example: in abcCO51def group 1 is CO51. Because the
        /// leading \w* is greedy, a word holding two such tokens yields the last one.
        /// </summary>
        public static readonly string CoVersionRegex = @"\w*(CO[X\d][X1])\w*";

        public static Color WindowColor = SystemColors.Window;
        public static Color WindowTextColor = SystemColors.WindowText;
        /// <summary>
        /// The three-argument FromArgb gives a fully opaque colour (alpha 255).
        /// </summary>
        public static Color ButtonBarColor = Color.FromArgb(249, 249, 249);
        public static Color ActiveCaption = Color.White;
        public static Color LabelTextColor = Color.Black;
        public static Color LabelDisabledTextColor = Color.FromArgb(170, 170, 170);

        public static Color ButtonTextColor = Color.White;
        public static Color UnSelectedButtonTextColor = Color.Black;
        //The top menu:
        public static Color MenuColor = Color.FromArgb(30, 34, 38);
        public static Color MenuItemHoverColor = Color.FromArgb(75, 79, 82);
        public static Color MenuTextColor = Color.Gainsboro;

        //The Main content:
        public static Color PanelsColor = Color.FromArgb(30, 34, 38);
        public static Color BorderColor = Color.FromArgb(10, 14, 18);
        public static Color ButtonColor = Color.FromArgb(30, 34, 38);
        public static Color ButtonPressedColor = Color.FromArgb(65, 69, 72);
        public static Color ButtonMouseOverColor = Color.FromArgb(85, 89, 92);
        public static Color ButtonDisabledColor = Color.FromArgb(175, 179, 182);
        public static Color TabButtonSelectedColor = Color.FromArgb(30, 34, 38);
        public static Color TabButtonMouseOverColor = Color.FromArgb(105, 109, 112);
        public static Color TabButtonUnselectedColor = Color.FromArgb(155, 159, 162);

        //Other:
        public static Color FullBatteryColor = Color.FromArgb(27, 177, 55);
        /// <summary>
        /// The four battery colours run from full to low; choosing among them is left to the code
        /// that reads them.
        /// </summary>
        public static Color AlmostFullBatteryColor = Color.Yellow;
        public static Color MediumBatteryColor = Color.Orange;
        public static Color LowBatteryColor = Color.Red;


        /// <summary>
        /// Not readonly, so it can be overwritten at run time.
        /// </summary>
        public static string VersionNumber = "1.0";
    }
}
