/*
 * Links a tab page's tagged Label and TextBox controls to device parameters and keeps them in sync
 * over a subscription. HandleLoad or UpdateControls scans the control tree into TabControls, keyed
 * as "DeviceName.Tag". SubscriptionParameters builds its list from those keys and caches it, and
 * StartSubscription hands that list to the configured communication channel. Incoming values
 * arrive in handleDataReady, which writes each one to the control with the matching key, or to
 * masked sub-fields, translated through Translations and Enumerations. The scan must run before
 * subscribing, because the parameter list is built only from TabControls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using CustomControls;
using GlobalCommunication;
using Calvoro.CB.SDT.Utils;
using Calvoro.CBIB.Public;
using Calvoro.CBIB.Public.Enums;

namespace Calvoro.CB.SDT.GUI.BaseTabPage;

public partial class DataLinkedTabPage : BaseTabPage
{
    /// <summary>
    /// Key suffix for a control that shows the local time of the latest update; it is left out of
    /// the subscription list and filled in by handleDataReady.
    /// </summary>
    public const string CurrentTimestampFieldTag = "BaseTabPage.CurrentTimestamp";
    /// <summary>
    /// WM_SETREDRAW, sent through SendMessage to suspend and resume painting while many controls
    /// are updated.
    /// </summary>
    private const int WmSetRedraw = 11; // 0x000B

    /// <summary>
    /// Cached subscription list; null or empty makes the getter rebuild it from TabControls.
    /// </summary>
    private string[] subscriptionParameters;

    /// <summary>
    /// Maps a key with its device prefix removed to the name of an Enumerations table that
    /// Translate uses for display text.
    /// </summary>
    public readonly Dictionary<string, string> Translations = new Dictionary<string, string>();

    private bool autoUpdate = true;
    /// <summary>
    /// Filled by GetControls; keys are DeviceName, a dot, and the control's Tag text, so tags must
    /// be unique among enabled controls.
    /// </summary>
    public readonly Dictionary<string, Control> TabControls = new Dictionary<string, Control>();

    public DataLinkedTabPage()
    {
        InitializeComponent();
    }

    public string[] SubscriptionParameters
    {
        get
        {
            if (subscriptionParameters == null || subscriptionParameters.Length == 0)
            {
                // Controls disabled after the scan are skipped here even though they stay in
                // TabControls.
                var returnList = TabControls.Where(kvp => kvp.Value.Enabled).Select(kvp => kvp.Key).ToList<string>();
                if (returnList.Count != 0)
                {
                    // Remove on a missing key does nothing, so pages without a timestamp control
                    // are unaffected.
                    returnList.Remove(DeviceName + "." + CurrentTimestampFieldTag);

                    // Keys containing "@0x" or a comma address part of a parameter; each is
                    // replaced by MaskHandler.GetKey's key, added only once, so several masked
                    // controls on one parameter yield a single subscription entry.
                    foreach (var key in
                             returnList
                                 .Where(key => key.IndexOf("@0x", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                               key.IndexOf(",", StringComparison.OrdinalIgnoreCase) >= 0)
                                 .ToList())
                    {
                        var maskKey = MaskHandler.GetKey(key);
                        if (!returnList.Contains(maskKey)) returnList.Add(maskKey);
                        returnList.Remove(key);
                    }

                    // Each rebuild returns a copy, separate from the cached array that later calls
                    // return.
                    subscriptionParameters = returnList.ToArray();
                    return returnList.ToArray();
                }
            }

            // Reached when the cache is set or when no enabled controls exist, so the result may
            // be null or empty.
            return subscriptionParameters;
        }
        // Setting a non-empty array overrides the automatic list until UpdateControls clears it.
        set { subscriptionParameters = value; }
    }

    public bool AutoUpdate
    {
        get
        {
            // Debug property...
            return autoUpdate;
        }
        set { autoUpdate = value; }
    }

    private void TextBoxKeyPress(object sender, KeyPressEventArgs e)
    {
        // Forwards the key to the page's own KeyPress handlers before filtering.
        OnKeyPress(e);

        // Only digits and backspace (char 8) reach the text box; every other key is marked handled
        // and dropped.
        if (char.IsDigit(e.KeyChar) || e.KeyChar == 8) return;

        e.Handled = true;
        return;
    }


    protected override void StartSubscription(object sender, EventArgs e)
    {
        // Returns without calling the base when there is no mode, the data type is string, or
        // there is nothing to subscribe to.
        if (!SubscriptionMode.HasValue || ParameterDataType == DataType.DatatypeString || SubscriptionParameters == null ||
            SubscriptionParameters.Length == 0)
        {
            return;
        }

        base.StartSubscription(sender, e);


        switch (CommunicationType)
        {
            case CommunicationTypeEnum.USB:
                // Start subscription 
                if (CalvoroAsyncDataInterface.StartSubscribtion(SubscriptionMode.Value, ParameterDataType,
                        SubscriptionParameters) == ParameterResult.ParameterResultOk)
                    return;
                break;
            case CommunicationTypeEnum.Calvoro:
                // Start subscription 
                if (LCICommunicationInterface.LCIConnectionInterface.StartSubscribtion(
                        SubscriptionMode.Value,
                        ParameterDataType, SubscriptionParameters) == ParameterResult.ParameterResultOk)
                    return;
                break;
            case CommunicationTypeEnum.BLE:
                // Start subscription 
                if (LCICommunicationInterface.BLEConnectionInterface.StartSubscribtion(
                        SubscriptionMode.Value,
                        ParameterDataType, SubscriptionParameters) == ParameterResult.ParameterResultOk)
                    return;
                break;
            case CommunicationTypeEnum.RemoteAccess:
                // Start subscription 
                if (RemoteAcceessCommunication.RemoteAccessInterface.StartSubscribtion(
                        SubscriptionMode.Value,
                        ParameterDataType, SubscriptionParameters) == ParameterResult.ParameterResultOk)
                    return;
                break;
        }

        // Reached on a non-OK result or on a communication type not listed above, undoing the base
        // start.
        StopSubscribtion();
    }

    public void UpdateControls()
    {
        // Cleared first because GetControls uses Dictionary.Add, which throws on a key already
        // present.
        TabControls.Clear();
        GetControls(this);

        // Reset the subscription parameters
        subscriptionParameters = null;
    }

    /// <summary>
    /// Recurses depth-first and matches the exact runtime type name, so subclasses of Label or
    /// TextBox under another name are not tracked.
    /// </summary>
    private void GetControls(Control control)
    {
        if (control.Controls.Count == 0)
        {
            return;
        }

        foreach (Control childControl in control.Controls)
        {
            GetControls(childControl);
            switch (childControl.GetType().Name)
            {
                case "Label":
                    var lC = childControl as Label;
                    // Untagged or disabled controls are not linked.
                    if (lC.Tag == null || !lC.Enabled) break;
                    var lT = DeviceName + "." + lC.Tag.ToString();
                    TabControls.Add(lT, lC);
                    // The tooltip shows the device address resolved for the full key.
                    toolTipGlobal.SetToolTip(lC, CalvoroAsyncDataInterface.GetAddressStringFromParam(ParameterDataType, lT));
                    break;
                case "TextBox":
                    var tC = childControl as TextBox;
                    if (tC.Tag == null || !tC.Enabled) break;
                    var tT = DeviceName + "." + tC.Tag.ToString();
                    TabControls.Add(tT, tC);

                    // Event handler for key pass
                    tC.KeyPress += TextBoxKeyPress;
                    toolTipGlobal.SetToolTip(tC, CalvoroAsyncDataInterface.GetAddressStringFromParam(ParameterDataType, tT));
                    break;
            }
        }
    }

    /// <summary>
    /// Returns specified <see cref="Control"/> from Tabpage controls dictionary or NULL 
    /// </summary>
    /// <param name="tag">Key of the <see cref="Control"/></param>
    public Control GetTabControl(string tag)
    {
        // Callers pass the bare tag; the device prefix is added here.
        var key = DeviceName + "." + tag;
        if (!TabControls.ContainsKey(key))
        {
            return null;
        }

        return TabControls[key];
    }

    protected override void HandleLoad(object sender, EventArgs e)
    {
        base.HandleLoad(sender, e);

        // Runs after the base load logic; it adds to TabControls without clearing it.
        GetControls(this);
    }

    private string Translate(string key, string value)
    {
        // Drops everything up to the first dot; "Dev.Mode" becomes "Mode", and a key with no dot
        // stays whole.
        key = key.Substring(key.IndexOf('.') + 1);
        if (Translations.ContainsKey(key))
        {
            // With Translations["Mode"] = "ModeEnum" and Enumerations["ModeEnum"]["2"] = "Run",
            // value "2" becomes "Run".
            if (Enumerations.ContainsKey(Translations[key]) &&
                Enumerations[Translations[key]].ContainsKey(value))
            {
                value = Enumerations[Translations[key]][value];
            }
            else
            {
                // A registered translation without a matching entry shows "Unknown"; keys without
                // a translation keep the raw value.
                value = "Unknown";
            }
        }

        return value;
    }


    public void SetParameter(object sender, EventArgs e)
    {
        var btn = sender as CustomButton;
        if (btn == null) return;
        // The button's Tag must name a tracked control; the indexer throws KeyNotFoundException
        // otherwise.
        var tc = TabControls[DeviceName + "." + btn.Tag.ToString()];
        if (tc.Text.Length == 0) return;

        // Only DatatypeUInt is handled; other data types leave the value unsent.
        switch (ParameterDataType)
        {
            // Set the DatatypeUInt value
            case DataType.DatatypeUInt:
                // NumberStyles.None accepts only plain digits: "42" parses, while " 42", "-1",
                // "4,2" and "4294967296" fail and show the error.
                if (uint.TryParse(tc.Text, NumberStyles.None, null, out var uiVal))
                {
                    SetParameter(DeviceName + "." + btn.Tag.ToString(), uiVal);
                }
                else
                {
                    var errStr = "Value must be a number greater than or equal to zero and not bigger than " +
                                 uint.MaxValue;
                    // A failure to show the error is traced instead of propagating out of the
                    // click handler.
                    try
                    {
                        errorProviderDataLinked.SetError(tc, errStr);
                    }
                    catch (Exception exp)
                    {
                        Trace.WriteException(string.Format("Failed to log error:{0} exception:{1} stackTrace:{2}",
                            errStr, exp.Message, exp.StackTrace));
                    }
                }

                break;
        }
    }


    protected override void handleDataReady(Dictionary<string, ulong> datamap)
    {
        base.handleDataReady(datamap);

        // ActiveView is the flag that indicates whether the tab is visible or not
        // if the tab is visible - we add the result to the control
        // if it isn't visible there is no need to update the result
        if (SubscribtionActive && ActiveView)
        {
            base.handleDataReady(datamap);

            // No more updating the screen
            SendMessage(Handle, WmSetRedraw, false, 0);

            // Update controls
            foreach (var key in datamap.Keys)
            {
                // With AutoUpdate off, values are ignored, but the timestamp below is still
                // refreshed.
                if (autoUpdate)
                {
                    if (TabControls.ContainsKey(key))
                    {
                        // An exact key match shows the whole value.
                        TabControls[key].Text = Translate(key, datamap[key].ToString());
                    }
                    else
                    {
                        // Handle mask or multiple position parameters
                        var lKey = key;
                        // Otherwise every control whose key extends the received key with "@" or
                        // "," shows its masked part of the value.
                        foreach (var tabKey in TabControls.Keys.Where(k => k.StartsWith(lKey + "@") || k.StartsWith(lKey + ",")).ToList())
                        {
                            if (TabControls.ContainsKey(tabKey))
                            {
                                try
                                {
                                    var mask = MaskHandler.GetMask(tabKey);
                                    var maskValue = MaskHandler.ConvertToUlong(mask);

                                    if (mask != null)
                                    {
                                        MaskHandler.ConvertToBigInteger(mask);
                                    }


                                    // The 16-bit field is read as signed and shown in tenths: a
                                    // field of 0x0019 gives 2.5 and 0xFFF6 gives -1. The text uses
                                    // the current culture's decimal separator, and comparison
                                    // coloring is skipped.
                                    if (tabKey.Contains("Position@0x0000FFFF"))
                                    {
                                        var val = (short)((datamap[key] & maskValue) >>
                                                          MaskHandler.NumberOfRightShifts(maskValue));
                                        float tmpValCal = val;
                                        TabControls[tabKey].Text = Translate(tabKey, (tmpValCal / 10).ToString());
                                        continue;
                                    }

                                    // Other masked fields are shown unsigned, masked then shifted
                                    // right by MaskHandler's shift count.
                                    TabControls[tabKey].Text = Translate(tabKey,
                                        ((datamap[key] & maskValue) >> MaskHandler.NumberOfRightShifts(maskValue))
                                        .ToString());

                                    var comp = MaskHandler.GetComparison(tabKey);

                                    // A non-empty comparison text marks the control red when the
                                    // shown value differs from it, and restores the default color
                                    // when it matches again.
                                    if (comp != string.Empty)
                                    {
                                        if (TabControls[tabKey].Text != comp.ToString())
                                            TabControls[tabKey].ForeColor = System.Drawing.Color.Red;
                                        else
                                            TabControls[tabKey].ResetForeColor();
                                    }
                                }
                                catch
                                {
                                    // Any failure in mask handling blanks that control and moves
                                    // on to the next key.
                                    TabControls[tabKey].Text = string.Empty;
                                }
                            }
                        }
                    }
                }


                // Current subscription timestamp
                if (TabControls.ContainsKey(DeviceName + "." + CurrentTimestampFieldTag))
                {
                    // Written once per received key, with the local time in long format.
                    TabControls[DeviceName + "." + CurrentTimestampFieldTag].Text = DateTime.Now.ToLongTimeString();
                }
            }

            // If LatestHistoricData stop subscription
            switch (SubscriptionMode)
            {
                // Latest historic data is a one-shot request, so the subscription stops after its
                // first delivery.
                case SubscribtionMode.LatestHistoricData:
                    StopSubscribtion();
                    break;
            }

            // Tell live data has been delivered
            HasData = true;

            // Resumes painting and invalidates the page and its children; without this the page
            // would stay frozen.
            SendMessage(Handle, WmSetRedraw, true, 0);
            Invalidate(true);
        }
    }
}
