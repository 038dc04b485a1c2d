extern alias renvinix;
using System.Reflection;
using System.Threading;
using GlobalCommunication;
using LCICommunicationInterface;
using renvinix::Calvoro.CB.SDT.SDK;
using renvinix::Calvoro.CB.SDT.SDK.Controls;

namespace Calvoro.Tests
{
    /// <summary>One RenviNix page on the simulated box for all tab tests: validation and scans run once.</summary>
    public class RenviNixPageFixture : IDisposable
    {
        internal readonly RenviNixPage Page;
        internal readonly bool Valid;
        private readonly IDisposable _answers;

        public RenviNixPageFixture() : this(CommunicationTypeEnum.Cable) { }

        protected RenviNixPageFixture(CommunicationTypeEnum link)
        {
            RenviNixView.Load();
            Page = new RenviNixPage(link);
            try
            {
                Valid = Page.WaitForValidation();
            }
            catch
            {
                Page.Dispose();
                throw;
            }
            // The tabs' confirmations and notes (some open after a timer) are answered as a user confirming.
            _answers = RenviNixPage.AnswerDialogs();
        }

        public void Dispose()
        {
            _answers?.Dispose();
            Page.Dispose();
        }
    }

    /// <summary>
    /// The RenviNix page on the simulated MELVALIN box over the LCI cable, each tab's presenter and
    /// the SDK services as the configuration joins them: what each tab reads from the box, and what it sends.
    /// Controls analog's power request over the cable, the statistics table's actuator columns under Mono.
    /// </summary>
    public sealed class RenviNixTabTests : IClassFixture<RenviNixPageFixture>
    {
        private const string Tabs = "RenviNix.Tabs.";
        private readonly RenviNixPage _page;
        private readonly bool _valid;

        public RenviNixTabTests(RenviNixPageFixture fixture)
        {
            _page = fixture.Page;
            _valid = fixture.Valid;
        }

        private string[] ShowAndWaitFor(string tab, params string[] parts) => ShowAndWaitFor(_page, tab, parts);

        /// <summary>Shows a tab and waits until its texts contain all the given parts.</summary>
        internal static string[] ShowAndWaitFor(RenviNixPage page, string tab, params string[] parts)
        {
            Control view = page.ShowTab(Tabs + tab);
            string[] texts = null;
            HostApp.Pump(() => parts.All(p => (texts = RenviNixPage.Texts(view)).Any(t => t != null && t.Contains(p))), 30000);
            return texts;
        }

        /// <summary>Once the box keeps back the answer to the held register's read, shows a tab; then lets the answer go.</summary>
        internal static void ShowTabWhileHeld(RenviNixPage page, ManualResetEventSlim held, string tab)
        {
            try
            {
                Assert.True(HostApp.Pump(() => held.IsSet, 30000), "the held register was not read");
                page.ShowTab(Tabs + tab);
                HostApp.Pump(() => false, 300);
            }
            finally
            {
                page.Box.Release();
            }
        }

        /// <summary>A late battery answer has come and gone: 3 s on, WeAssist's AC SW no. is still its own, 21086 nowhere.</summary>
        internal static void AssertWeAssistKeepsItsSoftwareNumber(RenviNixPage page)
        {
            HostApp.Pump(() => false, 3000);
            string[] texts = RenviNixPage.Texts((Control)page.Views[Tabs + "WeAssist.WeAssist"]);
            Assert.Equal("3456", texts[Array.IndexOf(texts, "AC SW no.") + 1]);
            Assert.DoesNotContain(texts, t => t != null && t.Contains("21086"));
        }

        internal static void AssertShows(string[] texts, params string[] parts)
        {
            foreach (string part in parts)
                Assert.True(texts.Any(t => t != null && t.Contains(part)), $"\"{part}\" not shown in: {string.Join(" | ", texts.Where(t => !string.IsNullOrEmpty(t)))}");
        }

        [Fact]
        public void BoxValidates_AndTheTabsItSupportsShow()
        {
            Assert.True(_valid, "the box was not accepted");
            Assert.Equal((ulong)0x1A2B, SDTGlobal.DeviceId);
            string[] tabs = _page.VisibleTabButtons;
            foreach (string tab in new[] { "SummaryView.SummaryView", "Actuators.ActuatorsView", "Controls.ControlsView", "Controls.ControlsAnalogView",
                "Report.ReportView", "AdvancedSettings.AdvSettingsView", "TroubleShooting.TroubleShootingView", "SystemControl.SystemControlView",
                "Battery.BatteryView" })
            {
                Assert.Contains(Tabs + tab, tabs);
            }
            // Channel 5 answers with the LA42 software number, channel 7 with another one (a PJ2 box).
            Assert.True(SDTGlobal.LA42Defined);
            Assert.True(SDTGlobal.PJ2SecondDefined);
            Assert.Contains(Tabs + "LA42.LA42View", tabs);
            Assert.Contains(Tabs + "PJ2.Pj2View", tabs);
            // The device scan finds the WeAssist device on NAD 13.
            Assert.Equal(13u, SDTGlobal.ConnectedDevices["WeAssist"]);
            Assert.Contains(Tabs + "WeAssist.WeAssist", tabs);
        }

        [Fact]
        public void Summary_ShowsPowerBatteryAndEachActuator()
        {
            Assert.True(_valid);
            string[] texts = ShowAndWaitFor("SummaryView.SummaryView", "80 %", "ACT 7", "80 mm");
            // Mains and smart battery at 80 %; actuators 1, 2 and the external 5 and 7 with position and direction.
            AssertShows(texts, "80 %", "On Mains", "ACT 1", "ACT 2", "80 mm", "ACT 5", "ACT 7", "IDLE");
        }

        [Fact]
        public void Actuators_ShowStatistics_AndReplaceSendsTheCommand()
        {
            Assert.True(_valid);
            Control view = _page.ShowTab(Tabs + "Actuators.ActuatorsView");
            string[] texts = ShowAndWaitFor("Actuators.ActuatorsView", "2550", "1850", "11000");
            // Work (in + out), acc. duration and activations of actuator 1; work of the external actuator 5.
            AssertShows(texts, "ACTUATOR 1", "2550", "11000", "310", "ACTUATOR 5", "1850");

            // Replace actuator 2 (ReplaceActuator, Commands.xml 0x0100, mask 2): the box clears its counters and counts the replacement.
            Invoke(_page.Presenter(view), "View_ReplaceButtonClicked", view, NewCustomEventArgs(2));
            HostApp.Pump(() => false, 2000);
            Assert.Equal(0UL, _page.Read("Actuator2.WorkIn"));
            Assert.Equal(0UL, _page.Read("Actuator2.ActivationsOut"));
            Assert.Equal(1UL, _page.Read("Actuator2.Replacements"));
        }

        [Fact]
        public void Controls_ShowFramesAndIbCodes()
        {
            Assert.True(_valid);
            AssertShows(ShowAndWaitFor("Controls.ControlsView", "H31"), "H-Frame", "A-Frame", "H31", "Power request");
            AssertShows(ShowAndWaitFor("Controls.ControlsAnalogView", "H7"), "H-Frame", "H7");
        }

        [Fact]
        public void ControlsAnalog_ShowsThePowerRequestOverTheCable()
        {
            Assert.True(_valid);
            Control view = _page.ShowTab(Tabs + "Controls.ControlsAnalogView");
            object panel = view.GetType().GetField("openBusPanel1", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(view);
            var led = (LedControl)panel.GetType().GetField("powerRequestLed", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(panel);
            // The tab reads Frame.HB and PowerRequestBLE as registers, in turn: the power request that the page sends (as
            // Summary does) shows, and goes off again.
            Invoke(_page.Page, "SetPowerRequest", true);
            try
            {
                Assert.True(HostApp.Pump(() => led.Status == LedStatus.On, 15000), "the power request is not shown");
            }
            finally
            {
                Invoke(_page.Page, "SetPowerRequest", false);
            }
            Assert.True(HostApp.Pump(() => led.Status == LedStatus.Normal, 15000), "the power request stays shown");
        }

        [Fact]
        public void Report_ShowsServiceAndSystemData_AndSavesServiceNotes()
        {
            Assert.True(_valid);
            Control view = _page.ShowTab(Tabs + "Report.ReportView");
            string[] texts = ShowAndWaitFor("Report.ReportView", "123456 v1.4", "2550");
            AssertShows(texts, "Control box software: 123456 v1.4", "Hardware identifier: 3", "2550");

            uint code = 0x0B03;   // notes 3 (handset replaced) and 11 (actuator 1 replaced)
            Invoke(_page.Presenter(view), "View_SaveServices", view, NewCustomListEventArgs(new List<string> { "3:Handset replaced", "11:Actuator 1 replaced" }));
            HostApp.Pump(() => false, 4000);
            // The ServiceCode1 command (Commands.xml 0x0102) stores the packed note codes on the box.
            Assert.Equal((ulong)code, _page.Read("ServiceCode1"));
        }

        [Fact]
        public void Report_SavesToAFile_WithTheBatteryData()
        {
            Assert.True(_valid);
            Control view = _page.ShowTab(Tabs + "Report.ReportView");
            ShowAndWaitFor("Report.ReportView", "123456 v1.4", "2550");
            object tabs = view.GetType().GetField("tabControl", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(view);
            // Save report is enabled once the system table is built for the active channels (the button's Enabled also
            // reads the form's, which Mono leaves false after a modal dialog).
            FieldInfo needTable = view.GetType().GetField("needInitSystemDataPanel", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.True(HostApp.Pump(() => !(bool)needTable.GetValue(view), 30000), "Save report stays disabled");
            var data = (List<ReportData>)tabs.GetType().GetMethod("GetDataList", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tabs, null);
            string file = Path.Combine(Path.GetTempPath(), "cbreport-" + Guid.NewGuid().ToString("N") + ".csv");
            try
            {
                // What Save report hands on for a CSV file once the user picked it; the presenter reads the battery first.
                Action save = () => FileHelper.CreateCSVReportFile(file, "Report", data);
                Invoke(tabs, "OnSaveReport", data, save);
                Assert.True(HostApp.Pump(() => File.Exists(file), 30000), "no report file");
                HostApp.Pump(() => false, 500);
                string text = File.ReadAllText(file);
                Assert.Contains("Control box software number; 123456", text);
                Assert.Contains("Actuator 1: Work; 2550", text);
                Assert.Contains("Battery: SW number; 21086", text);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void AdvancedSettings_SaveDataWritesTheChangedStatistic()
        {
            Assert.True(_valid);
            Control view = _page.ShowTab(Tabs + "AdvancedSettings.AdvSettingsView");
            ShowAndWaitFor("AdvancedSettings.AdvSettingsView", "1350", "1200");
            TextBox[] boxes = RenviNixPage.All(view).OfType<TextBox>().ToArray();
            // Work in and out change, their sum (shown by the other tabs) stays 2550.
            boxes.Single(t => t.Name == "WorkInAct1").Text = "1300";
            boxes.Single(t => t.Name == "WorkOutAct1").Text = "1250";
            Invoke(_page.Presenter(view), "SaveData");
            HostApp.Pump(() => false, 5000);
            // "Write CH1WorkIn" and "Write CH1WorkOut" (Commands.xml 0x0200, 0x0201) set the statistics on the box.
            Assert.Equal(1300UL, _page.Read("Actuator1.WorkIn"));
            Assert.Equal(1250UL, _page.Read("Actuator1.WorkOut"));
        }

        [Fact]
        public void AdvancedSettings_ActuatorColumnsHoldEveryRow()
        {
            Assert.True(_valid);
            ShowAndWaitFor("AdvancedSettings.AdvSettingsView", "1350");
            Control view = (Control)_page.Views[Tabs + "AdvancedSettings.AdvSettingsView"];
            // The actuator columns are a scrolled panel spanning the table's rows: as Mono lays it out, it shows every row.
            Control panel = RenviNixPage.All(view).OfType<TextBox>().Single(t => t.Name == "WorkInAct1").Parent;
            foreach (TextBox box in panel.Controls.OfType<TextBox>())
                Assert.True(panel.ClientRectangle.Contains(box.Bounds), $"{box.Name} at {box.Bounds} outside the actuator panel {panel.ClientRectangle}");
        }

        [Fact]
        public void Troubleshooting_ShowsCounters_AndSavesAllRegistersZipped()
        {
            Assert.True(_valid);
            Control view = _page.ShowTab(Tabs + "TroubleShooting.TroubleShootingView");
            string[] texts = ShowAndWaitFor("TroubleShooting.TroubleShootingView", "Duty cycle guard", "2550");
            AssertShows(texts, "Control box error", "Duty cycle guard", "2550");

            string log = Path.Combine(RenviNixView.Folder, "registers.log");
            string zip = Path.Combine(RenviNixView.Folder, "Troubleshooting_log.zip");
            File.Delete(log);
            File.Delete(zip);
            try
            {
                Invoke(_page.Presenter(view), "View_SaveButtonClick", view, EventArgs.Empty);
                HostApp.Pump(() => File.Exists(zip), 60000);
                HostApp.Pump(() => false, 2000);
                // The mail client is an outside program; without one the files stay beside the view DLL.
                Assert.True(File.Exists(zip), "no Troubleshooting_log.zip");
                string registers = File.ReadAllText(log);
                Assert.Contains("Actuator1.WorkIn", registers);
                Assert.Contains("Status.CBStatusFlags", registers);
            }
            finally
            {
                File.Delete(log);
                File.Delete(zip);
            }
        }

        [Fact]
        public void Battery_ShowsChargeHealthAndDetails()
        {
            Assert.True(_valid);
            string[] texts = ShowAndWaitFor("Battery.BatteryView", "21086 / 1.2", "97 %");
            AssertShows(texts, "21086 / 1.2", "97 %", "12/2024");
            Assert.Equal(ConnectedBatteryType.BA21, SDTGlobal.InteligentBatteryConnected);
            // The box reports batteries ID1 and ID2; choosing ID2 shows the battery on NUD 2.
            Control view = (Control)_page.Views[Tabs + "Battery.BatteryView"];
            RenviNixPage.All(view).Single(c => c.Name == "batteryCombobox").Text = "Battery ID2";
            AssertShows(ShowAndWaitFor("Battery.BatteryView", "21086 / 3.4", "88 %"), "21086 / 3.4", "88 %");
            // The Report button shows only for a @calvoro.com user; behind that check, the report is of the battery shown.
            Assert.Contains("Battery health; 88 %", SaveReportAsCsv(view));
        }

        [Fact]
        public void LA42AndPj2_ShowTheirIdentification()
        {
            Assert.True(_valid);
            AssertShows(ShowAndWaitFor("LA42.LA42View", "999536", "V2-3"), "999536", "V2-3", "12/2024", "123456-3");
            AssertShows(ShowAndWaitFor("PJ2.Pj2View", "666428"), "666428", "12/2024", "123456-3");
        }

        /// <summary>
        /// A tab's report button, once its save and file dialogs chose a CSV file: the report is read while the progress
        /// dialog shows, then written. Returns the file's text.
        /// </summary>
        internal static string SaveReportAsCsv(Control view)
        {
            string file = Path.Combine(Path.GetTempPath(), "cbreport-" + Guid.NewGuid().ToString("N") + ".csv");
            try
            {
                view.GetType().GetField("_saveType", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(view, SaveType.CSVFile);
                ((SaveFileDialog)view.GetType().GetField("saveFileDialog", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(view)).FileName = file;
                Invoke(view, "RaiseReadReportEvent");
                Assert.True(HostApp.Pump(() => File.Exists(file), 30000), "no report file");
                HostApp.Pump(() => false, 500);
                return File.ReadAllText(file);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void SystemControl_SendsUpdatesAndStopsIbCodes()
        {
            Assert.True(_valid);
            Control view = _page.ShowTab(Tabs + "SystemControl.SystemControlView");
            object presenter = _page.Presenter(view);
            ulong before = _page.Read("Actuator1.Position_mm_x10");
            // I code 1 (actuator 1), B code 1 (out), as the Send button hands them over.
            var parameter = new IBControlParameter(1, 1, 200, false, false);
            Invoke(presenter, "View_SendSystemControl", view, NewCustomEventArgs(parameter));
            HostApp.Pump(() => false, 1500);
            ulong moved = _page.Read("Actuator1.Position_mm_x10");
            Assert.True(moved > before, $"actuator 1 did not move out ({before} -> {moved})");
            Invoke(presenter, "View_StopSystemControl", view, EventArgs.Empty);
            HostApp.Pump(() => false, 1500);
            ulong stopped = _page.Read("Actuator1.Position_mm_x10");
            HostApp.Pump(() => false, 1000);
            Assert.Equal(stopped, _page.Read("Actuator1.Position_mm_x10"));
        }

        private static object NewCustomEventArgs(IBControlParameter parameter) => new CustomEventArgs<IBControlParameter>(parameter);

        private static object NewCustomEventArgs(int actuator) => new CustomEventArgs<int>(actuator);

        private static object NewCustomListEventArgs(List<string> notes) => new CustomListEventArgs<string>(notes);

        /// <summary>
        /// A user's action on the page, on the window's thread with the WinForms synchronization context that the program's
        /// window thread has (xunit gives each test its own), so that a BackgroundWorker's completion (Replace actuator,
        /// Save data) closes its progress dialog on the window's thread, as in the program.
        /// </summary>
        internal static void Invoke(object target, string method, params object[] args)
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, args);
        }
    }

    /// <summary>
    /// WeAssist on a page of its own. Under Mono the WeAssist report's progress dialog, hidden once the report is
    /// written, returns Cancel; its cancel path joins the reader while the reader waits for the window's thread to show
    /// the report's note, the join gives up after 10 s and the reader goes on in two threads. On the shared page, a later
    /// battery read of the Report tab was then still running when the page closed.
    /// </summary>
    public sealed class RenviNixWeAssistTests : IClassFixture<RenviNixPageFixture>
    {
        private readonly RenviNixPageFixture _fixture;

        public RenviNixWeAssistTests(RenviNixPageFixture fixture) => _fixture = fixture;

        [Fact]
        public void WeAssist_ShowsStaticAndDynamicValues()
        {
            Assert.True(_fixture.Valid);
            string[] texts = RenviNixTabTests.ShowAndWaitFor(_fixture.Page, "WeAssist.WeAssist", "3456", "1.500");
            RenviNixTabTests.AssertShows(texts, "3456", "1.500");

            // The row being read blinks; its colours change on the window's thread only, never on the reader's.
            int offThread = 0;
            foreach (Control control in RenviNixPage.All((Control)_fixture.Page.Views["RenviNix.Tabs.WeAssist.WeAssist"]))
                control.ForeColorChanged += (sender, e) => { if (((Control)sender).InvokeRequired) Interlocked.Increment(ref offThread); };
            HostApp.Pump(() => false, 3000);
            Assert.Equal(0, offThread);

            // The report reads ReportInput.json's registers.
            Assert.Contains("AC SW no.", RenviNixTabTests.SaveReportAsCsv((Control)_fixture.Page.Views["RenviNix.Tabs.WeAssist.WeAssist"]));
        }
    }

    /// <summary>
    /// On a page of its own (WeAssist not shown before): the user leaves Battery while its pass waits for the
    /// box status (the box keeps the answer back); the paused subscription service lets the request go, and the battery
    /// presenter leaves the shared reader to WeAssist, which reads its own registers.
    /// </summary>
    public sealed class RenviNixBatteryLeftTests : IClassFixture<RenviNixPageFixture>
    {
        private readonly RenviNixPageFixture _fixture;

        public RenviNixBatteryLeftTests(RenviNixPageFixture fixture) => _fixture = fixture;

        [Fact]
        public void Battery_LeftWhileItsStatusRequestWaits_WeAssistReadsItsOwnRegisters()
        {
            Assert.True(_fixture.Valid);
            RenviNixPage page = _fixture.Page;
            RenviNixTabTests.ShowAndWaitFor(page, "Battery.BatteryView", "97 %");
            RenviNixTabTests.ShowTabWhileHeld(page, page.Box.Hold("Status.CBStatusFlags"), "WeAssist.WeAssist");
            RenviNixTabTests.AssertShows(RenviNixTabTests.ShowAndWaitFor(page, "WeAssist.WeAssist", "3456", "1.500"), "3456", "1.500");
            // The late status answer does not hand the reader back to the battery: AC SW no. stays the WeAssist's.
            RenviNixTabTests.AssertWeAssistKeepsItsSoftwareNumber(page);
        }
    }

    /// <summary>
    /// On a page of its own: WeAssist was shown, then Battery is left while the battery's software number
    /// (register 35 of NAD 1, WeAssist's is NAD 13) is read; the late answer comes to the shared reader while WeAssist
    /// shows, and WeAssist takes only values read from its own NAD.
    /// </summary>
    public sealed class RenviNixWeAssistAfterBatteryTests : IClassFixture<RenviNixPageFixture>
    {
        private readonly RenviNixPageFixture _fixture;

        public RenviNixWeAssistAfterBatteryTests(RenviNixPageFixture fixture) => _fixture = fixture;

        [Fact]
        public void WeAssist_AfterBatteryLeftDuringItsSoftwareNumberRead_ShowsItsOwnNumber()
        {
            Assert.True(_fixture.Valid);
            RenviNixPage page = _fixture.Page;
            RenviNixTabTests.ShowAndWaitFor(page, "WeAssist.WeAssist", "3456", "1.500");
            ManualResetEventSlim held = page.Box.Hold("NID#34.NAD#1.ParamId#35");
            page.ShowTab("RenviNix.Tabs.Battery.BatteryView");
            RenviNixTabTests.ShowTabWhileHeld(page, held, "WeAssist.WeAssist");
            RenviNixTabTests.AssertWeAssistKeepsItsSoftwareNumber(page);
        }
    }

    /// <summary>The RenviNix page over Bluetooth LE (the simulated box's radio).</summary>
    public sealed class RenviNixBlePageFixture : RenviNixPageFixture
    {
        public RenviNixBlePageFixture() : base(CommunicationTypeEnum.BLE) { }
    }

    /// <summary>
    /// Over Bluetooth LE the SDK's readers and writer take the LCI path, as over the cable: the same box gives
    /// the same tabs (LA42 and WeAssist found by the scans), the Port Junction Box reads without flooding the window, and
    /// Advanced settings writes.
    /// </summary>
    public sealed class RenviNixBleTests : IClassFixture<RenviNixBlePageFixture>
    {
        private readonly RenviNixBlePageFixture _fixture;

        public RenviNixBleTests(RenviNixBlePageFixture fixture) => _fixture = fixture;

        [Fact]
        public void OverBle_ScansFindTheBoxes_PortJunctionBoxAndWeAssistRead()
        {
            Assert.True(_fixture.Valid, "the box was not accepted");
            Assert.Equal(new[] { true, false, true, false, false, false, false, false }, SDTGlobal.ExternalChannelDefined);
            Assert.Contains("RenviNix.Tabs.LA42.LA42View", _fixture.Page.VisibleTabButtons);
            Assert.Contains("RenviNix.Tabs.WeAssist.WeAssist", _fixture.Page.VisibleTabButtons);
            RenviNixTabTests.AssertShows(RenviNixTabTests.ShowAndWaitFor(_fixture.Page, "PJ2.Pj2View", "666428", "123456-3"), "666428", "123456-3");
            // The window still answers: the next tab reads its values.
            RenviNixTabTests.AssertShows(RenviNixTabTests.ShowAndWaitFor(_fixture.Page, "WeAssist.WeAssist", "3456", "1.500"), "3456", "1.500");
        }

        [Fact]
        public void OverBle_AdvancedSettings_SaveDataWritesTheChangedStatistic()
        {
            Assert.True(_fixture.Valid, "the box was not accepted");
            RenviNixPage page = _fixture.Page;
            Control view = page.ShowTab("RenviNix.Tabs.AdvancedSettings.AdvSettingsView");
            RenviNixTabTests.ShowAndWaitFor(page, "AdvancedSettings.AdvSettingsView", "1350");
            RenviNixPage.All(view).OfType<TextBox>().Single(t => t.Name == "WorkInAct1").Text = "1400";
            RenviNixTabTests.Invoke(page.Presenter(view), "SaveData");
            HostApp.Pump(() => false, 5000);
            Assert.Equal(1400UL, page.Read("Actuator1.WorkIn"));
        }
    }

    /// <summary>
    /// Over the IB box (IB30): the SDK's command protocol writes its registers through the IB link and waits for
    /// the box's answer. Advanced settings stops at the first command not answered Done, so both statistics reach the box
    /// only when the first command's answer came back.
    /// </summary>
    public sealed class RenviNixIbTests
    {
        public RenviNixIbTests() => RenviNixView.Load();

        [Fact]
        public void AdvancedSettings_OverTheIbBox_EachCommandIsAnsweredDone()
        {
            using var page = new RenviNixPage(CommunicationTypeEnum.OpenBus);
            using var answers = RenviNixPage.AnswerDialogs();
            Assert.True(page.WaitForValidation(), "the box was not accepted");
            Control view = page.ShowTab("RenviNix.Tabs.AdvancedSettings.AdvSettingsView");
            TextBox[] boxes = RenviNixPage.All(view).OfType<TextBox>().ToArray();
            TextBox workIn = boxes.Single(t => t.Name == "WorkInAct2"), workOut = boxes.Single(t => t.Name == "WorkOutAct2");
            Assert.True(HostApp.Pump(() => workIn.Text == "800" && workOut.Text == "950", 30000), "actuator 2 not read");
            workIn.Text = "810";
            workOut.Text = "960";
            RenviNixTabTests.Invoke(page.Presenter(view), "SaveData");
            HostApp.Pump(() => false, 8000);
            Assert.Equal(810UL, page.Read("Actuator2.WorkIn"));
            Assert.Equal(960UL, page.Read("Actuator2.WorkOut"));
        }
    }

    /// <summary>
    /// Over the IB box (IB30): "Prevent power down" (shown on the IB box only) sets and clears the
    /// keep-alive bit of Frame.DATA. A class of its own: a second page in the same process meets the first one's services
    /// on the static IB link.
    /// </summary>
    public sealed class RenviNixIbSummaryTests
    {
        public RenviNixIbSummaryTests() => RenviNixView.Load();

        [Fact]
        public void Summary_PreventPowerDown_SetsAndClearsTheKeepAliveBit()
        {
            // The Summary tab shows first and asks for the frame before the box is validated; polling resumes once it is,
            // so that read is not answered. Leaving the tab drops it.
            using var page = new RenviNixPage(CommunicationTypeEnum.OpenBus);
            Assert.True(page.WaitForValidation(), "the box was not accepted");
            page.ShowTab("RenviNix.Tabs.Actuators.ActuatorsView");
            Control view = page.ShowTab("RenviNix.Tabs.SummaryView.SummaryView");
            CheckBox preventPowerDown = RenviNixPage.All(view).OfType<CheckBox>().Single(c => c.Text == "Prevent power down");
            // The frame read on showing the tab again enables the box; a clear bit is set right away.
            Assert.True(HostApp.Pump(() => preventPowerDown.Enabled, 15000), "the frame was not read");
            Assert.True(preventPowerDown.Checked);
            Assert.Equal(0x1000UL, page.Read("Frame.DATA", DataType.Openbus) & 0x1000);
            preventPowerDown.Checked = false;
            Assert.Equal(0UL, page.Read("Frame.DATA", DataType.Openbus) & 0x1000);
        }
    }
}
