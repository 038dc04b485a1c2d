/*
 * A tab control that can let its pages cover the whole control, which hides the tab strip while
 * the pages and their controls stay in place.
 */
namespace Calvoro.CB.SDT.GUI.UserControls
{
    /// <summary>
    /// Enables you to hide tabs "behind" the menu, while still keeping the controls in the tabs
    /// </summary>
    public class CustomTabMenu : Dotnetrix.Controls.TabControl

    {
        private bool _hideTabs;
        private System.ComponentModel.IContainer components;

        [DefaultValue(false)]
        [RefreshProperties(RefreshProperties.All)]
        public bool HideTabs
        {
            get => _hideTabs;
            set
            {
                if (_hideTabs == value)
                {
                    return;
                }

                _hideTabs = value;
                UpdateStyles();
            }
        }

        /// <summary>
        /// With HideTabs set, the page area is the full control bounds instead of the base area, so
        /// the pages overlap the tab headers.
        /// </summary>
        public override Rectangle DisplayRectangle
            => HideTabs ? new Rectangle(0, 0, Width, Height) : base.DisplayRectangle;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
}
