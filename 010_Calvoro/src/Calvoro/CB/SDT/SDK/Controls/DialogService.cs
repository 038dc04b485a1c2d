/*
 * Opens the app's modal dialogs against one owner window and runs the progress-dialog flow.
 * ShowProgressDialog blocks inside its modal loop, so UpdateProgress, CompleteSaveData and
 * CloseProgressWindow must be called by code that runs during that loop. Ending the progress keeps
 * the bar at 100 for 700 ms through a WinForms timer, which ticks on the UI thread. The tick
 * closes the dialog and may then show a result dialog. The operation name and the optional
 * completion text are kept in fields between these calls and feed the result dialogs.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GlobalUI;
using Timer = System.Windows.Forms.Timer;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public class DialogService : IDisposable
    {
        /// <summary>
        /// Every dialog is shown modally against this window.
        /// </summary>
        private readonly IWin32Window _owner;

        private ProgressDialog _progressDialog;
        private string _completeMsg;
        private string _operationName;

        private Timer _closeProgressTimer;
        private BaseDialog _waitWindow;

        private bool _showResultDialog;

        internal DialogService(IWin32Window owner)
        {
            _owner = owner;
        }

        public DialogResult ShowSaveDialog(SaveDataDialog.DialogType type)
        {
            var dialog = new SaveDataDialog(type);
            var result = dialog.ShowDialog(_owner);
            // Closing a modal form does not dispose it, so the dialog is disposed here once
            // ShowDialog returns.
            dialog.Dispose();
            return result;
        }

        public DialogResult ShowCustomDialog(string text, int width, int height)
        {
            var dialog = new SaveDataDialog(text, width, height);
            // Text stored by AddCompleteMessage is added under the main message. The failure path
            // clears it first, so the error dialog shows none.
            if (!string.IsNullOrEmpty(_completeMsg))
                dialog.SetAdditionalText(_completeMsg);
            var result = dialog.ShowDialog(_owner);
            dialog.Dispose();
            return result;
        }

        public DialogResult ShowWaitWindow(string text, int width, int height)
        {
            // Only one wait window can exist at a time. A second call returns None without showing
            // anything until CloseWaitWindow has cleared the field, even if the user already left
            // the first one with Cancel.
            if (_waitWindow != null)
                return DialogResult.None;
            _waitWindow = new BaseDialog();
            _waitWindow.Size = new Size(width, height);
            _waitWindow.InitMessage(text);
            _waitWindow.InitButton("Cancel", DialogResult.Cancel);
            _waitWindow.DialogResult = DialogResult.OK;
            return _waitWindow.ShowDialog(_owner);
        }

        public void CloseWaitWindow()
        {
            if (_waitWindow == null)
                return;
            // This is called while ShowWaitWindow is still blocked in ShowDialog. Closing ends
            // that call, and nulling the field allows the next wait window.
            _waitWindow.Close();
            _waitWindow.Dispose();
            _waitWindow = null;
        }

        public DialogResult ShowProgressDialog(string text, bool cancelAbility = false)
        {
            // The name is kept for the Complete or Error text built later.
            _operationName = text;
            _progressDialog = new ProgressDialog(text, cancelAbility);
            return _progressDialog.ShowDialog(_owner);
        }

        public void AddCompleteMessage(string messageOnComplete)
        {
            _completeMsg = messageOnComplete;
        }

        public void UpdateProgress(int persent)
        {
            // Does nothing before the first ShowProgressDialog call.
            _progressDialog?.UpdateProgress(persent);
        }

        public void CompleteSaveData(bool success)
        {
            if (_progressDialog == null)
                return;

            if (success)
            {
                _progressDialog.UpdateProgress(100);
                _progressDialog.Refresh();
                _showResultDialog = true;
                // Refresh repaints the full bar now, because the closing comes 700 ms later in the
                // tick handler.
                _closeProgressTimer = new Timer {Interval = 700};
                _closeProgressTimer.Tick += closeProgressTimer_Tick;
                _closeProgressTimer.Start();
            }
            else
            {
                // On failure the dialog closes at once with Abort, so ShowProgressDialog returns
                // Abort, and an error dialog follows.
                _progressDialog.DialogResult = DialogResult.Abort;
                _progressDialog.Close();
                _completeMsg = null;
                ShowCustomDialog(string.Format("{0} Error. Check Control Box and try one more time", _operationName),
                    250, 150);
            }
        }

        private void closeProgressTimer_Tick(object sender, EventArgs e)
        {
            _closeProgressTimer.Stop();
            _closeProgressTimer.Tick -= closeProgressTimer_Tick;
            _closeProgressTimer.Dispose();
            // Closed, not disposed: under Mono a modal dialog disposed inside its own loop never ends ShowDialog.
            _progressDialog.DialogResult = DialogResult.OK;
            _progressDialog.Close();
            // This is true after CompleteSaveData(true) and false after CloseProgressWindow, so
            // only the success path shows the Complete dialog.
            if (_showResultDialog)
                ShowCustomDialog(string.Format("{0} Complete", _operationName), 200, 130);
        }

        public void Dispose()
        {
            // Stops a pending timer so its tick cannot run against a disposed progress dialog.
            if (_closeProgressTimer != null)
            {
                _closeProgressTimer.Stop();
                _closeProgressTimer.Tick -= closeProgressTimer_Tick;
                _closeProgressTimer.Dispose();
            }

            if (_progressDialog != null)
                _progressDialog.Dispose();
        }

        /// <summary>
        /// Uses the same delayed close as a successful CompleteSaveData, but shows no result
        /// dialog.
        /// </summary>
        public void CloseProgressWindow()
        {
            if (_progressDialog != null)
            {
                _progressDialog.UpdateProgress(100);
                _progressDialog.Refresh();
                _showResultDialog = false;
                _closeProgressTimer = new Timer {Interval = 700};
                _closeProgressTimer.Tick += closeProgressTimer_Tick;
                _closeProgressTimer.Start();
            }
        }
    }
}
