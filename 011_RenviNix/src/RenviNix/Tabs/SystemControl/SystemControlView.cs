/*
 * Shows a version title above the SDK's SystemIBControl and re-raises that control's events with
 * the view as sender. ParamsUpdated becomes UpdateSystemControl, and the stop event drops its
 * arguments in favour of EventArgs.Empty. SystemContolPresenter subscribes to these three events.
 */
using Calvoro.CB.SDT.SDK;
using Calvoro.CB.SDT.SDK.Controls;
using Calvoro.CB.SDT.SDK.MVP;
using GlobalUI;
using LCICommunicationInterface;

namespace RenviNix.Tabs.SystemControl
{
    /// <summary>
    /// System control tab: the SDK's SystemIBControl, where the user picks I and B codes, the power
    /// request flags and the number of repeats and starts or stops sending them to the box.
    /// </summary>
    public class SystemControlView : SDTView
    {
        private readonly SystemIBControl _systemControl;
        private readonly Label _titleLabel;

        /// <summary>
        /// Each event stays null until the presenter subscribes, and ?.Invoke makes raising it
        /// without a subscriber a no-op.
        /// </summary>
        public event EventHandler<CustomEventArgs<IBControlParameter>> SendSystemControl;
        public event EventHandler<CustomEventArgs<IBControlParameter>> UpdateSystemControl;
        public event EventHandler StopSystemControl;

        public SystemControlView()
        {
            // Layout is suspended while the controls are added and runs once at the end.
            SuspendLayout();
            AutoScroll = true;

            _titleLabel = new Label();
            _titleLabel.AutoSize = true;
            _titleLabel.Font = FontsManager.LatoBold18;
            _titleLabel.UseCompatibleTextRendering = true;
            _titleLabel.Location = new Point(22, 17);
            // The title shows the SDTGlobal version values.
            _titleLabel.Text = $"System Control v{SDTGlobal.VersionMajor}.{SDTGlobal.VersionMinor}";
            Controls.Add(_titleLabel);

            _systemControl = new SystemIBControl();
            _systemControl.Location = new Point(ControlConstants.LeftControlsGap, ControlConstants.TopFirstControls);
            _systemControl.SendSystemControl += (sender, e) => SendSystemControl?.Invoke(this, e);
            _systemControl.ParamsUpdated += (sender, e) => UpdateSystemControl?.Invoke(this, e);
            _systemControl.StopSystemControl += (sender, e) => StopSystemControl?.Invoke(this, EventArgs.Empty);
            Controls.Add(_systemControl);

            Name = "SystemControlView";
            Size = new Size(645, 400);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
