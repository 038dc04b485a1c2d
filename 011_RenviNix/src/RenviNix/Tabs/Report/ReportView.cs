/*
 * Hosts a report tab control with a Service Data and a System Data panel, and tracks which of up
 * to 12 channels are active. Callers feed channel activations and work values in; each change to
 * the active set marks the system table for rebuilding and disables saving until the rebuild runs.
 * The table is rebuilt only when an update arrives for the highest-numbered active channel. Saving
 * forwards the tab control's report event, then publishes and clears the service notes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RenviNix.Helpers;
using GlobalUI;
using Calvoro.CB.SDT.SDK;
using Calvoro.CB.SDT.SDK.Controls;
using Calvoro.CB.SDT.SDK.MVP;

namespace RenviNix.Tabs.Report
{
    public partial class ReportView : SDTView
    {
        /// <summary>
        /// Expected number of active channels. UpdateSystemPanelIfNeeded compares it with a running
        /// count to detect an update for the highest active channel.
        /// </summary>
        public uint ChannelsCount { get; set; }

        public const uint MaxChannelsCount = 12;

        bool needInitSystemDataPanel;

        /// <summary>
        /// The setter acts only on a real change, so the save button stays enabled exactly while no
        /// table rebuild is pending.
        /// </summary>
        bool NeedInitSystemDataPanel
        {
            get => needInitSystemDataPanel;
            set
            {
                if (needInitSystemDataPanel != value)
                {
                    needInitSystemDataPanel = value;
                    tabControl.UpdateSaveButton(!needInitSystemDataPanel);
                }
            }
        }

        private const string reportFileName = "Service_report";
        private const string emailReportSubject = "OneConnect™ for Microsoft Windows Service report";

        public event EventHandler<CustomEventArgsWith2Params<List<ReportData>, Action>> SaveReport;
        public event EventHandler<CustomListEventArgs<string>> SaveServices;

        /// <summary>
        /// Indexed by channel number minus one. AddActiveChannel takes a 0-based number, while
        /// UpdateWork and UpdateChannelState take 1-based ones.
        /// </summary>
        bool[] activeChanels = new bool[MaxChannelsCount];

        public ReportView()
        {
            InitializeComponent();
            SuspendLayout();
            titleLabel.Font = FontsManager.LatoBold18;
            titleLabel.UseCompatibleTextRendering = true;
            titleLabel.Text += $" v{SDTGlobal.VersionMajor}.{SDTGlobal.VersionMinor}";
            labelNote.Font = FontsManager.Lato9;
            labelNote.UseCompatibleTextRendering = true;

            tabControl = new ReportTabControl(emailReportSubject, reportFileName);
            // Read after the version suffix is appended, so the tab control's title includes the
            // version.
            tabControl.Title = titleLabel.Text;
            systemDataPanel = new SystemDataPanel();
            serviceDataPanel = new ServiceDataPanel();

            tabControl.AddTab("Service Data", serviceDataPanel);
            tabControl.AddTab("System Data", systemDataPanel);
            
            mainPanel.Controls.Add(tabControl);

            // Channels start hidden and a rebuild is marked pending, which disables saving until
            // the first table initialization.
            ClearChannelsState();
            NeedInitSystemDataPanel = true;

            tabControl.Dock = DockStyle.Fill;
            ResumeLayout();
            PerformLayout();

            // Unsubscribed in Dispose before the tab control is disposed.
            tabControl.SaveReport += OnSaveReport;
        }

        internal void UpdateServiceData(uint num, uint serviceCode1)
        {
            serviceDataPanel.UpdateData(ServiceNoteHelper.GetCodeList(serviceCode1));
        }

        internal void UpdateAppSoftwareNumber(Dictionary<MELVALINDataValueType, uint> values)
        {
            // Each lookup throws KeyNotFoundException if its key is missing. The hardware
            // identifier cast keeps only the low 8 bits.
            serviceDataPanel.UpdateSoftwareNumber(values[MELVALINDataValueType.AppSoftwareNumber], values[MELVALINDataValueType.AppVersionMajor], values[MELVALINDataValueType.AppVersionMinor]);
            serviceDataPanel.HardwareIdentifier = (byte)values[MELVALINDataValueType.HardwareIdentifier];
        }

        internal void AddActiveChannel(uint num)
        {
            // Only a newly activated channel marks the table for rebuilding; repeated calls for
            // the same channel change nothing.
            if (!activeChanels[num])
            {
                UpdateChannelState(num + 1, true);
                NeedInitSystemDataPanel = true;
            }

            UpdateSystemPanelIfNeeded(num + 1);
        }

        internal void UpdateWork(uint num, Dictionary<MELVALINDataValueType, double> values, bool oldVersion)
        {
            // Newer devices leave the active set unchanged here and only refresh data for channels
            // already active.
            if (!oldVersion)
            {
                if(activeChanels[num - 1])
                    systemDataPanel.UpdateData(num, values);
            }
            else
            {
                // Older devices activate a channel once its Work value is above zero and
                // deactivate it at zero or below.
                if (!activeChanels[num - 1])
                {
                    if (values[MELVALINDataValueType.Work] > 0)
                    {
                        UpdateChannelState(num, true);
                        NeedInitSystemDataPanel = true;
                    }
                }
                else
                {
                    if (values[MELVALINDataValueType.Work] <= 0)
                    {
                        UpdateChannelState(num, false);
                        NeedInitSystemDataPanel = true;
                    }
                    else
                    {
                        systemDataPanel.UpdateData(num, values);
                    }
                }
                // Recounted from the array, so ChannelsCount matches the new active set before the
                // rebuild check.
                ChannelsCount = (uint)activeChanels.Count(x => x);
                UpdateSystemPanelIfNeeded(num);
            }
        }

        internal void UpdateData(uint num, Dictionary<MELVALINDataValueType, double> values)
        {
            systemDataPanel.UpdateData(num, values);
        }

        private void ClearChannelsState()
        {
            for (uint i = 1; i <= 8; i++)
            {
                serviceDataPanel.SetVisibleChannel(i, false);
            }
        }

        private void UpdateSystemPanelIfNeeded(uint num)
        {
            int chan = GetActiveChannelNum(num);

            // Example: with channels 1, 3 and 5 active, ChannelsCount is 3. An update for channel
            // 3 counts 2 and waits, while one for channel 5 counts 3 and rebuilds.
            if (chan == ChannelsCount)
            {
                if (needInitSystemDataPanel)
                {
                    systemDataPanel.InitializeTable(activeChanels);
                    needInitSystemDataPanel = false;
                    tabControl.UpdateSaveButton(!needInitSystemDataPanel);
                }
            }
        }

        private int GetActiveChannelNum(uint actuatorNum)
        {
            int chan = 0;
            // Counts the active flags among the first actuatorNum entries, capped at the array
            // length.
            for (int i = 0; i < activeChanels.Length && i < actuatorNum; i++)
            {
                if (activeChanels[i])
                    chan++;
            }
            return chan;
        }

        void UpdateChannelState(uint num, bool activate)
        {
            serviceDataPanel.SetVisibleChannel(num, activate);
            activeChanels[num - 1] = activate;
        }

        private void OnSaveReport(object sender, CustomEventArgsWith2Params<List<ReportData>, Action> e)
        {
            SaveReport?.Invoke(this, e);
            // Notes are read before ClearNotes, so the published list holds the notes that were
            // current when saving.
            SaveServices?.Invoke(this, new CustomListEventArgs<string>(serviceDataPanel.GetServiceNotes()));
            serviceDataPanel.ClearNotes();
        }
    }
}
