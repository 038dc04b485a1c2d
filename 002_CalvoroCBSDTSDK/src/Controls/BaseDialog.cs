using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GlobalUI;

namespace Calvoro.CB.SDT.SDK.Controls
{
    /// <summary>
    /// Borderless modal dialog of the SDK: a message at the top, an optional additional message
    /// under it and a row of buttons at the bottom. ProgressDialog, SaveReportDialog and
    /// SaveDataDialog build on it; views use it directly for short questions and notes.
    /// </summary>
    public class BaseDialog : Form
    {
        private const int DialogMargin = 15;
        private const int GapBetweenButtons = 15;

        private readonly List<RoundedButton> _buttons = new List<RoundedButton>();
        private Label _messageLabel;
        private Label _additionalMessageLabel;

        public BaseDialog()
        {
            SuspendLayout();
            BackColor = ControlConstants.WindowColor;
            ClientSize = new Size(350, 150);
            FormBorderStyle = FormBorderStyle.None;
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ResumeLayout(false);
        }

        /// <summary>
        /// Sets the message at the top of the dialog.
        /// </summary>
        public void InitMessage(string text)
        {
            if (_messageLabel == null)
            {
                _messageLabel = CreateLabel(FontsManager.Lato11);
            }
            _messageLabel.Text = text;
            LayoutDialog();
        }

        /// <summary>
        /// Sets a second, smaller message under the main one.
        /// </summary>
        public void InitAdditionalMessage(string text)
        {
            if (_additionalMessageLabel == null)
            {
                _additionalMessageLabel = CreateLabel(FontsManager.Lato9);
            }
            _additionalMessageLabel.Text = text;
            LayoutDialog();
        }

        /// <summary>
        /// Changes the message text; may be called from any thread.
        /// </summary>
        public void UpdateMessage(string text)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => UpdateMessage(text)));
                return;
            }
            InitMessage(text);
            _messageLabel.Refresh();
        }

        /// <summary>
        /// Adds a button to the row at the bottom; a click closes the dialog with the given result.
        /// The default button also answers the Enter key.
        /// </summary>
        public void InitButton(string text, DialogResult result, bool isDefault = false)
        {
            RoundedButton button = new RoundedButton(text, FontsManager.Lato11);
            button.DialogResult = result;
            button.Click += (sender, e) => DialogResult = result;
            _buttons.Add(button);
            Controls.Add(button);
            if (isDefault)
            {
                AcceptButton = button;
            }
            LayoutDialog();
        }

        /// <summary>
        /// Sets the size and places the message and the buttons again.
        /// </summary>
        public void ResizeDialog(int width, int height)
        {
            Size = new Size(width, height);
            LayoutDialog();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            LayoutDialog();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (Pen pen = new Pen(ControlConstants.BorderColor))
            {
                e.Graphics.DrawRectangle(pen, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
            }
        }

        private Label CreateLabel(Font font)
        {
            Label label = new Label();
            label.Font = font;
            label.ForeColor = ControlConstants.LabelTextColor;
            label.BackColor = Color.Transparent;
            label.TextAlign = ContentAlignment.MiddleCenter;
            Controls.Add(label);
            return label;
        }

        private void LayoutDialog()
        {
            int width = ClientSize.Width - 2 * DialogMargin;
            int top = DialogMargin;
            if (_messageLabel != null)
            {
                Size size = TextRenderer.MeasureText(_messageLabel.Text, _messageLabel.Font, new Size(width, 0), TextFormatFlags.WordBreak);
                _messageLabel.Bounds = new Rectangle(DialogMargin, top, width, size.Height + 4);
                top = _messageLabel.Bottom + 5;
            }
            if (_additionalMessageLabel != null)
            {
                Size size = TextRenderer.MeasureText(_additionalMessageLabel.Text, _additionalMessageLabel.Font, new Size(width, 0), TextFormatFlags.WordBreak);
                _additionalMessageLabel.Bounds = new Rectangle(DialogMargin, top, width, size.Height + 4);
            }

            int rowWidth = 0;
            foreach (RoundedButton button in _buttons)
            {
                rowWidth += button.Width + GapBetweenButtons;
            }
            int x = (ClientSize.Width - rowWidth + GapBetweenButtons) / 2;
            foreach (RoundedButton button in _buttons)
            {
                button.Location = new Point(x, ClientSize.Height - button.Height - DialogMargin);
                x += button.Width + GapBetweenButtons;
            }
        }
    }
}
