/*
 * Turns a grid of text boxes, buttons and check boxes inside a TableLayoutPanel into device
 * parameter writes and fetch selections. Button handlers find their panel, collect numeric text
 * boxes along the button's row or column by position in the panel's Controls collection, and send
 * them keyed by DeviceName plus each box's Tag. Check box handlers enable or disable cells and,
 * unless the subscription mode is Continuously, increment a shared counter. A timer started in the
 * constructor reads and clears that counter and, when it was above zero, stops and restarts the
 * subscription.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using Calvoro.CBIB.Public;
using CustomControls;
using GlobalCommunication;
using System.Threading;
using System.Threading.Tasks;

namespace Calvoro.CB.SDT.GUI.BaseTabPage
{
    public class TableTabPage : DataLinkedTabPage
    {
        /// <summary>
        /// Pending restart requests. UI handlers increment it and the timer tick swaps it back to
        /// zero, so both sides use Interlocked.
        /// </summary>
        int _restartRequested = 0;
        /// <summary>
        /// Held by a tick for the whole stop-and-start sequence.
        /// </summary>
        private readonly object _restartLock = new object();
        private System.ComponentModel.IContainer components;

        public TableTabPage()
        {
            InitializeComponent();

            ParameterDataType = DataType.PARAMETER;
            SubscriptionMode = default(SubscribtionMode?);
            DeviceName = string.Empty;
            // A due time of 0 fires the first tick at once, and the timer keeps running until
            // Dispose.
            _restartTimer = new System.Threading.Timer(RestartTimer_Tick, null , 0, 3000);
        }

        public void SetColumnParameters(object sender, EventArgs e)
        {
            CustomButton? button = sender as CustomButton;
            if (button == null)
                return;

            Control parent = (Control)sender;
            // Climbs at least one level and stops at the first TableLayoutPanel or at a control
            // with no parent. In the second case the cast below gives null unless that top control
            // is itself a panel.
            do
            {
                parent = parent.Parent;
            } while (parent.Parent != null && parent.GetType() != typeof(TableLayoutPanel));

            TableLayoutPanel? tableLayoutPanel = parent as TableLayoutPanel;
            if (tableLayoutPanel == null)
                return;

            Dictionary<String, uint> getterParameterNameValuePairs = new Dictionary<string, uint>();
            // Visits earlier entries of the Controls collection at strides of ColumnCount. With
            // ColumnCount 4 and the button at index 14, it reads 10, 6 and 2.
            for (int i = tableLayoutPanel.Controls.IndexOf(button) - tableLayoutPanel.ColumnCount; i >= 0; i -= tableLayoutPanel.ColumnCount)
            {
                TextBox? textBox = tableLayoutPanel.Controls[i] as TextBox;
                if (textBox == null)
                    continue;

                if (textBox.Text.Length == 0)
                    continue;

                uint n;
                // None accepts digits only, so a sign, spaces, separators or a value above
                // uint.MaxValue all fail.
                const NumberStyles parseStyle = NumberStyles.None;
                if(!uint.TryParse(textBox.Text, parseStyle, null, out n))
                {
                    MessageBox.Show("Value must be a number greater than or equal to zero and not bigger than " + uint.MaxValue, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // A bad box only shows the error and is skipped, and the valid boxes are still
                    // sent.
                    continue;
                }

                // Add throws if two boxes produce the same key.
                getterParameterNameValuePairs.Add(DeviceName + "." + textBox.Tag.ToString(), n);
            }

            // Called even when every box was empty or invalid, in which case the dictionary is
            // empty.
            CalvoroAsyncDataInterface.SetParameters(ParameterDataType, getterParameterNameValuePairs);
        }

        public void SetRowParameters(object sender, EventArgs e)
        {
            CustomButton? button = sender as CustomButton;
            if (button == null)
                return;

            Control parent = (Control)sender;
            do
            {
                parent = parent.Parent;
            } while (parent.Parent != null && parent.GetType() != typeof(TableLayoutPanel));

            TableLayoutPanel? tableLayoutPanel = parent as TableLayoutPanel;
            if (tableLayoutPanel == null)
                return;

            Dictionary<String, uint> getterParameterNameValuePairs = new Dictionary<string, uint>();
            // Reads the ColumnCount - 1 entries just before the button. With ColumnCount 4 and the
            // button at index 11, it reads 10, 9 and 8.
            for (int i = tableLayoutPanel.Controls.IndexOf(button) - 1; i > tableLayoutPanel.Controls.IndexOf(button) - tableLayoutPanel.ColumnCount; i--)
            {
                TextBox? textBox = tableLayoutPanel.Controls[i] as TextBox;
                if (textBox == null)
                    continue;

                if (textBox.Text.Length == 0)
                    continue;

                uint n;
                const NumberStyles parseStyle = NumberStyles.None;
                if (!uint.TryParse(textBox.Text, parseStyle, null, out n))
                {
                    MessageBox.Show("Value must be a number greater than or equal to zero and not bigger than " + uint.MaxValue, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    continue;
                }

                getterParameterNameValuePairs.Add(DeviceName + "." + textBox.Tag.ToString(), n);
            }

            CalvoroAsyncDataInterface.SetParameters(ParameterDataType, getterParameterNameValuePairs);
        }

        public void ToggleFetchField(object sender, EventArgs e)
        {
            CheckBox? checkBox = sender as CheckBox;
            if (checkBox == null)
                return;

            // Uses the same DeviceName.Tag key form that the parameter setters build.
            TabControls[DeviceName + "." + checkBox.Tag.ToString()].Enabled = checkBox.Checked;
            // In Continuously mode only the control's enabled state changes and no restart is
            // requested.
            if (SubscriptionMode.Value == SubscribtionMode.Continuously)
                return;
            Interlocked.Increment(ref _restartRequested);
        }

        System.Threading.Timer _restartTimer = null;
        /// <summary>
        /// Runs on a thread-pool thread every 3000 ms and starts at once. Any number of toggles
        /// within one period cause a single restart. The counter is reset before the restart
        /// begins, and a tick that finds a restart still running does nothing.
        /// </summary>
        private void RestartTimer_Tick(object? state)
        {
            if (!Monitor.TryEnter(_restartLock))
                return;
            try
            {
                // Exchange reads and clears in one step, so a toggle that arrives during a restart
                // leaves a count for the next tick.
                if (Interlocked.Exchange(ref _restartRequested, 0) > 0)
                {
                    RestartSubscription();
                }
            }
            finally
            {
                Monitor.Exit(_restartLock);
            }
        }

        private void RestartSubscription()
        {
            // Each call runs on a pool thread and is waited on synchronously. As a result,
            // stopping completes before starting begins, and the tick holds the lock throughout.
            Task.Run(() => { StopSubscribtion(); }).GetAwaiter().GetResult();
            Task.Run(() => { StartSubscription(this, EventArgs.Empty); }).GetAwaiter().GetResult();
        }

        public void ToggleFetchColumn(object sender, EventArgs e)
        {
            CheckBox? checkBox = sender as CheckBox;
            if (checkBox == null)
                return;

            Control parent = (Control)sender;
            do
            {
                parent = parent.Parent;
            } while (parent.Parent != null && parent.GetType() != typeof(TableLayoutPanel));

            TableLayoutPanel? tableLayoutPanel = parent as TableLayoutPanel;
            if (tableLayoutPanel == null)
                return;

            // Sets the entries after the check box at strides of ColumnCount, up to the end of the
            // collection. The check box itself is left unchanged.
            for (int i = tableLayoutPanel.Controls.IndexOf(checkBox) + tableLayoutPanel.ColumnCount; i < tableLayoutPanel.Controls.Count; i += tableLayoutPanel.ColumnCount)
                tableLayoutPanel.Controls[i].Enabled = checkBox.Checked;

            // The enabled states above apply in every mode. In Continuously mode only the refresh
            // and the restart request are skipped.
            if (SubscriptionMode.Value == SubscribtionMode.Continuously)
                return;
            UpdateControls();
            Interlocked.Increment(ref _restartRequested);
        }

        public void ToggleFetchRow(object sender, EventArgs e)
        {
            CheckBox? checkBox = sender as CheckBox;
            if (checkBox == null)
                return;

            Control parent = (Control)sender;
            do
            {
                parent = parent.Parent;
            } while (parent.Parent != null && parent.GetType() != typeof(TableLayoutPanel));

            TableLayoutPanel? tableLayoutPanel = parent as TableLayoutPanel;
            if (tableLayoutPanel == null)
                return;

            // Covers the ColumnCount - 1 entries after the check box. With ColumnCount 5 and the
            // box at index 10, that is indices 11 to 14.
            for (int i = tableLayoutPanel.Controls.IndexOf(checkBox) + 1; i < tableLayoutPanel.Controls.IndexOf(checkBox) + tableLayoutPanel.ColumnCount; i++)
                tableLayoutPanel.Controls[i].Enabled = checkBox.Checked;

            if (SubscriptionMode.Value == SubscribtionMode.Continuously)
                return;
            UpdateControls();
            Interlocked.Increment(ref _restartRequested);
        }

        protected override void Dispose(bool disposing)
        {
            // The timer is disposed whether or not disposing is true, before the components and
            // the base class.
            _restartTimer?.Dispose();
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
}
