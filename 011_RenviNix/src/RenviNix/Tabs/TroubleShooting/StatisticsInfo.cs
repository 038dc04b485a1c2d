/*
 * Builds a panel of status LEDs with text labels from a caller-supplied map, optionally adding a
 * numeric counter label beside an entry, and later updates them. LEDs are found again by a name
 * built from each entry's state type, and counters through a dictionary keyed by that type, so
 * both updates rely on the names and keys set during construction.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GlobalUI;
using Calvoro.CB.SDT.SDK.Controls;
using Label = System.Windows.Forms.Label;

namespace RenviNix.Tabs.TroubleShooting;

public class StatisticsInfo : UserControl
{
    /// <summary>
    /// Holds only entries whose HasCount is true; a repeated StateType among them makes Add throw.
    /// </summary>
    private Dictionary<MELVALINDataValueType, Label> _dataCountList = new();

    private IContainer components = null;

    public StatisticsInfo(Dictionary<string, ErrorValueInfo> textList)
    {
        InitializeComponent();
        CreateLabelsAndLeds(textList);
        // Set after InitializeComponent, so it replaces the 229x150 size given there.
        this.Size = new System.Drawing.Size(540, 200);
    }

    public void CreateLabelsAndLeds(Dictionary<string, ErrorValueInfo> textList)
    {
        int i = 0;
        var x = 10;
        var y = 10;
        foreach (var item in textList)
        {
            LedControl led = new LedControl
            {
                ActiveOnly = false,
                Name = "Led" + item.Value.StateType,
                Size = new System.Drawing.Size(20, 20),
                Status = LedStatus.Normal,
                Location = new Point(x, y)
            };
            Label label = new Label
            {
                AutoSize = true,
                Name = "Label" + i,
                Text = item.Key,
                Font = GlobalUI.FontsManager.Lato11,
                Location = new Point(x+30, y),
            };
            Controls.Add(label);

            if (item.Value.HasCount)
            {
                Label labelCount = new Label
                {
                    AutoSize = true,
                    Name = "LabelNo" + i,
                    Text = "xx",
                    Font = GlobalUI.FontsManager.Lato11,
                    Location = new Point(x + 30 + 160, y),
                };
                Controls.Add(labelCount);
                _dataCountList.Add(item.Value.StateType, labelCount);
            }
           
            i++;
            // The first three entries stack in the left column at y 10, 34, 58; the fourth jumps
            // to x 260, y 10, and all later ones continue down that second column, since i is
            // never reset.
            if (i == 3)
            {
                x = 260;
                y = 10;
            }
            else
            {
                y += 24;
            }

            Controls.Add(led);
        }
    }

    public void UpdateCounters(Dictionary<MELVALINDataValueType, double> values)
    {
        if (_dataCountList == null || _dataCountList.Count == 0)
        {
            return;
        }
        foreach (var item in values)
        {
            // Types with no counter label are skipped silently.
            if (_dataCountList.TryGetValue(item.Key, out var label))
            {
                label.Text = item.Value.ToString();
            }
        }
    }

    public void UpdateState(MELVALINDataValueType type, bool state)
    {
        var ledName = "Led" + type;
        // Matches the "Led" plus type name set at creation; if none matches, nothing changes.
        var led = this.Controls.OfType<LedControl>().FirstOrDefault(c => c.Name == ledName);
        if (led != null)
        {
            led.Status = state ? LedStatus.Warning : LedStatus.Normal;
        }
    }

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
        this.SuspendLayout();
        this.Name = "StatisticsInfo";
        this.Size = new System.Drawing.Size(229, 150);
        this.ResumeLayout(false);
    }
}
