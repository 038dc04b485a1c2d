/*
 * Binds one configured parameter field to a WinForms control and converts values both ways between
 * raw register bits and display text. The constructors read a ViewField or ViewTableRowCell,
 * resolve display type, enumeration, scale and bit mask, and register any compare or default
 * parameter names in the static BaseTabPage.RequiredParameters table with a "0" placeholder. On
 * read, the Update overloads extract the field's bits from a 64-bit or multi-word value, then
 * apply scale and format per display type into Control.Text. On write, PrepareSet parses
 * Control.Text, validates it, divides by scale, merges it into the masked bits of the DataEntry's
 * current value and stores SetValue or SetBigValue. The constructors leave Control null, so the
 * caller must assign it before any Update or PrepareSet call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using GlobalCommunication;
using GlobalUI;
using Calvoro.CB.SDT.Utils;
using PribeVel;

namespace Calvoro.CB.SDT.GUI.BaseTabPage
{
    public class DisplayEntry
    {
        /// <summary>
        /// 64-bit form of StrMask, used to extract bits in Update(ulong) and to merge bits in
        /// PrepareSet.
        /// </summary>
        public ulong ViewMask;
        /// <summary>
        /// Assigned only when StrMask is non-null; used by Update(ulong[]) for values wider than 64
        /// bits.
        /// </summary>
        public BigInteger BigViewMask;
        /// <summary>
        /// Null means the entry has no mask and the whole value is shown.
        /// </summary>
        public string StrMask;
        public Control Control;
        public DisplayTypes DisplayType;
        /// <summary>
        /// Last text written to or read from the control; PrepareSet overwrites it with the
        /// control's text even when validation then fails.
        /// </summary>
        public string Value;
        public string EnumerationKey;
        /// <summary>
        /// True when the mask text, after removing "0x", has any character other than 'F', e.g.
        /// "0x00F0" gives "00F0" and so true. PrepareSet then range-checks the input against the
        /// field width and merges it into the existing value.
        /// </summary>
        public bool MaskedSet;
        /// <summary>
        /// Display multiplies raw values by this, and PrepareSet divides input by it; 1 means no
        /// scaling.
        /// </summary>
        public float Scale = 1;
        public string ParameterKey;
        public string CompareParameterName;
        /// <summary>
        /// Enumeration tables by name; each maps a raw-value key string (decimal or 0x-prefixed
        /// hex) to its display text.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> Enums;
        /// <summary>
        /// Created on first UpdateWithError and disposed by the next successful update.
        /// </summary>
        private ToolTip ErrorToolTip;

        /// <summary>
        /// Leaves every field at its default: Scale 1, no mask, no enumeration table and no
        /// control.
        /// </summary>
        public DisplayEntry()
        {
        }

        /// <summary>
        /// Field type names are parsed case-insensitively; Enum.Parse throws when the text names no
        /// DisplayTypes member.
        /// </summary>
        public DisplayEntry(string parameterName, ViewField field, BaseTabPage page)
        {
            Enums = page.Enumerations;

            ParameterKey = parameterName;
            if (!string.IsNullOrEmpty(field.Type))
            {
                DisplayType = (DisplayTypes)Enum.Parse(typeof(DisplayTypes), field.Type, true);
            }
            else
            {
                DisplayType = DisplayTypes.NotDefined;
            }

            // An enumeration overrides the declared type only when the page defines it; an unknown
            // name leaves the declared type in place.
            if (!string.IsNullOrEmpty(field.Enumeration))
            {
                if (page.Enumerations.ContainsKey(field.Enumeration))
                {
                    DisplayType = DisplayTypes.Enum;
                    EnumerationKey = field.Enumeration;
                }
            }

            // Registering the name makes it part of the page's required parameters; the
            // ContainsKey check is needed because Dictionary.Add throws on a duplicate key.
            if (!string.IsNullOrEmpty(field.CompareParameter))
            {
                if (!BaseTabPage.RequiredParameters.ContainsKey(field.CompareParameter))
                {
                    BaseTabPage.RequiredParameters.Add(field.CompareParameter, "0");
                }

                CompareParameterName = field.CompareParameter;
            }

            // A default parameter takes precedence over fixed text; Value is copied only when that
            // parameter is already present in BaseTabPage.Parameters, and otherwise stays null.
            if (!string.IsNullOrEmpty(field.DefaultParameter))
            {
                if (!BaseTabPage.RequiredParameters.ContainsKey(field.DefaultParameter))
                {
                    BaseTabPage.RequiredParameters.Add(field.DefaultParameter, "0");
                }

                if (BaseTabPage.Parameters.ContainsKey(field.DefaultParameter))
                {
                    Value = BaseTabPage.Parameters[field.DefaultParameter];
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(field.Text))
                {
                    Value = field.Text;
                }
            }

            if (!string.IsNullOrEmpty(field.Scale))
            {
                // Only a decimal point is allowed, so "0.5" gives 0.5 but a sign or exponent such
                // as "-2" fails and falls back to 1.
                if (!float.TryParse(field.Scale, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out Scale))
                {
                    Scale = 1;
                }
            }
            else
            {
                Scale = 1;
            }

            // ViewMask is computed even when StrMask is null, while BigViewMask and MaskedSet are
            // set only for a non-null mask.
            StrMask = MaskHandler.GetMask(field.Data);
            ViewMask = MaskHandler.ConvertToUlong(StrMask);
            if (StrMask != null)
            {
                BigViewMask = MaskHandler.ConvertToBigInteger(StrMask);
                if (!StrMask.Replace("0x", "").All(c => c == 'F'))
                {
                    MaskedSet = true;
                }
            }

            Control = null;
        }

        /// <summary>
        /// Same steps as the ViewField constructor, for table cells; a change to one must be
        /// mirrored in the other.
        /// </summary>
        public DisplayEntry(string parameterName, ViewTableRowCell field, BaseTabPage page)
        {
            Enums = page.Enumerations;

            ParameterKey = parameterName;
            if (!string.IsNullOrEmpty(field.Type))
            {
                DisplayType = (DisplayTypes)Enum.Parse(typeof(DisplayTypes), field.Type, true);
            }
            else
            {
                DisplayType = DisplayTypes.NotDefined;
            }

            if (!string.IsNullOrEmpty(field.Enumeration))
            {
                if (page.Enumerations.ContainsKey(field.Enumeration))
                {
                    DisplayType = DisplayTypes.Enum;
                    EnumerationKey = field.Enumeration;
                }
            }

            if (!string.IsNullOrEmpty(field.CompareParameter))
            {
                if (!BaseTabPage.RequiredParameters.ContainsKey(field.CompareParameter))
                {
                    BaseTabPage.RequiredParameters.Add(field.CompareParameter, "0");
                }

                CompareParameterName = field.CompareParameter;
            }

            if (!string.IsNullOrEmpty(field.DefaultParameter))
            {
                if (!BaseTabPage.RequiredParameters.ContainsKey(field.DefaultParameter))
                {
                    BaseTabPage.RequiredParameters.Add(field.DefaultParameter, "0");
                }

                if (BaseTabPage.Parameters.ContainsKey(field.DefaultParameter))
                {
                    Value = BaseTabPage.Parameters[field.DefaultParameter];
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(field.Text))
                {
                    Value = field.Text;
                }
            }

            if (!string.IsNullOrEmpty(field.Scale))
            {
                if (!float.TryParse(field.Scale, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out Scale))
                {
                    Scale = 1;
                }
            }
            else
            {
                Scale = 1;
            }

            StrMask = MaskHandler.GetMask(field.Data);
            ViewMask = MaskHandler.ConvertToUlong(StrMask);
            if (StrMask != null)
            {
                BigViewMask = MaskHandler.ConvertToBigInteger(StrMask);
                if (!StrMask.Replace("0x", "").All(c => c == 'F'))
                {
                    MaskedSet = true;
                }
            }

            Control = null;
        }

        /// <summary>
        /// Returns true when the input was accepted or the control is disabled, and false after
        /// showing an error box. Every branch leaves setVal at 0 unless it parses a number, so
        /// SetValue can be written as 0 alongside a SetBigValue string.
        /// </summary>
        public bool PrepareSet(DataEntry data)
        {
            bool errorCheck = false;
            if (Control.Enabled)
            {
                string error = "";
                Value = Control.Text;
                uint setVal = 0;
                switch (DisplayType)
                {
                    // SetBigValue gets the raw text before validation runs, so it is set even for
                    // rejected input; accepted forms are plain decimal digits or a lowercase "0x"
                    // followed by hex digits.
                    case DisplayTypes.NotDefined:
                        data.SetBigValue = Value;
                        errorCheck = false;
                        error = "Input must be either decimal or hexadecimal value prefixed with '0x'";
                        if (Regex.IsMatch(Value, @"^[0-9]+$"))
                        {
                            errorCheck = true;
                        }
                        else if (Value.StartsWith("0x") && Regex.IsMatch(Value, @"^(0x)[0-9A-Fa-f]+$"))
                        {
                            errorCheck = true;
                        }
                        break;
                    case DisplayTypes.Uint:
                        {
                            // On a failed parse the value is 0 and errorCheck stays false.
                            // Example: Scale 0.5 and input "10" give setVal 20. Convert.ToUInt32
                            // throws OverflowException when value/Scale falls outside the uint
                            // range.
                            errorCheck = uint.TryParse(Value, out uint value);
                            error = $"Input should be between {uint.MinValue} and {uint.MaxValue}";
                            setVal = Convert.ToUInt32(Math.Round(value / Scale));
                            break;
                        }
                    case DisplayTypes.Int16:
                        {
                            // The range is checked on the unscaled input; a negative result keeps
                            // its two's-complement low 16 bits, so -1 becomes 0xFFFF.
                            errorCheck = int.TryParse(Value, out int value) && value >= short.MinValue && value <= short.MaxValue;
                            error = $"Input should be between {short.MinValue} and {short.MaxValue}";
                            if (errorCheck)
                            {
                                setVal = unchecked((ushort)Convert.ToInt16(Math.Round(value / Scale)));
                            }
                            break;
                        }
                    case DisplayTypes.Int32:
                        {
                            errorCheck = int.TryParse(Value, out int value);
                            error = $"Input should be between {int.MinValue} and {int.MaxValue}";
                            // A negative result is reinterpreted as unsigned, so -1 becomes
                            // 0xFFFFFFFF.
                            setVal = unchecked((uint)Convert.ToInt32(Math.Round(value / Scale)));
                            break;
                        }
                    case DisplayTypes.Float:
                        {
                            // Without AllowLeadingSign a negative input fails to parse, and the
                            // upper bound is checked after dividing by Scale.
                            errorCheck = float.TryParse(Value, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out float value) && Math.Round(value / Scale) <= uint.MaxValue;
                            error = $"Input should be between {uint.MinValue} and {uint.MaxValue}";
                            if (errorCheck)
                            {
                                setVal = Convert.ToUInt32(Math.Round(value / Scale));
                            }
                            break;
                        }
                    // NumberStyles.HexNumber rejects a "0x" prefix and values over 32 bits, so
                    // "0x1F" or a long hex string throws here and is handled in the catch as a
                    // SetBigValue string.
                    case DisplayTypes.Hex:
                        try
                        {
                            // The message bounds are written in unprefixed lowercase hex, "0" and
                            // "ffffffff".
                            error = $"Input should be between {Convert.ToString(0, 16)} and {Convert.ToString(uint.MaxValue, 16)}";
                            uint value = uint.Parse(Value, NumberStyles.HexNumber);
                            errorCheck = true;
                            setVal = Convert.ToUInt32(Math.Round(value / Scale));
                        }
                        catch
                        {
                            // Valid hex is stored with a "0x" prefix added if it is missing, and
                            // setVal stays 0.
                            if (Regex.IsMatch(Value, @"^(0x)?[0-9A-Fa-f]+$"))
                            {
                                if (!Value.StartsWith("0x"))
                                {
                                    Value = "0x" + Value;
                                }
                                data.SetBigValue = Value;
                                errorCheck = true;
                            }
                            else
                            {
                                error = "Input must be a hexadecimal value";
                                errorCheck = false;
                            }
                        }
                        break;
                    // The text is sent as its ASCII bytes in hex, e.g. "AB" becomes "0x4142";
                    // Encoding.ASCII turns non-ASCII characters into '?'.
                    case DisplayTypes.Ascii:
                        errorCheck = false;
                        try
                        {
                            data.SetBigValue = AsciiToBytes(Value);
                            errorCheck = true;
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                        break;
                    // Reverse lookup from display text to key. If several keys share the text, the
                    // last one iterated wins. A key with a 0x/0X prefix is parsed as hex, any
                    // other as decimal, and a key that will not parse throws out of this method.
                    case DisplayTypes.Enum:
                        try
                        {
                            errorCheck = false;
                            if (Enums.ContainsKey(EnumerationKey))
                            {
                                if (Enums[EnumerationKey].ContainsValue(Value))
                                {
                                    errorCheck = true;
                                    foreach (KeyValuePair<string, string> pair in Enums[EnumerationKey])
                                    {
                                        if (pair.Value == Value)
                                        {
                                            setVal = pair.Key.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                                                ? uint.Parse(pair.Key.Substring(2), NumberStyles.HexNumber)
                                                : uint.Parse(pair.Key);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                        break;
                    default:
                        errorCheck = false;
                        break;
                }

                // Example, if NumberOfRightShifts gives 4 for mask 0xF0: the maximum is 0xF, and
                // with data.Value 0x1234 and setVal 5 the result is 0x1204 | 0x50 = 0x1254. Bits
                // outside the mask keep their current value, and the result is truncated to 32
                // bits.
                if (errorCheck && MaskedSet)
                {
                    try
                    {
                        if (setVal > (ViewMask >> MaskHandler.NumberOfRightShifts(ViewMask)))
                        {
                            errorCheck = false;
                            error = $"Value is larger that the maximum for this field max value is {ViewMask >> MaskHandler.NumberOfRightShifts(ViewMask)}";
                        }

                        if (errorCheck)
                        {
                            setVal = (uint)(data.Value & ~ViewMask) | (uint)((setVal << MaskHandler.NumberOfRightShifts(ViewMask)) & ViewMask);
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }

                // SetValue is written only on success; a failed input leaves SetValue unchanged,
                // though SetBigValue may already have been set above.
                if (!errorCheck)
                {
                    MessageBox.Show(error, "Wrong Input", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    data.SetValue = setVal;
                }
            }
            else
            {
                // A disabled control skips parsing and validation and counts as accepted.
                errorCheck = true;
            }

            return errorCheck;
        }

        /// <summary>
        /// Does nothing when the control is null or hidden; otherwise shows "N/A" and puts the
        /// error text in a tooltip that is reused across calls.
        /// </summary>
        public void UpdateWithError(string error)
        {
            if (Control != null && Control.Visible)
            {
                if (ErrorToolTip == null)
                {
                    ErrorToolTip = new ToolTip
                    {
                        AutoPopDelay = 5000,
                        InitialDelay = 1000,
                        ReshowDelay = 500,
                        ShowAlways = true
                    };
                }
                ErrorToolTip.SetToolTip(Control, error);
                Control.Text = "N/A";
            }

        }

        /// <summary>
        /// Isolates the field's bits and shifts them down. For example, with mask 0xF0 and a shift
        /// of 4, 0x1234 &amp; 0xF0 gives 0x30, then 3.
        /// </summary>
        public void Update(ulong updateVal)
        {
            ulong tmpMaskVal = 0;

            if (StrMask != null)
            {
                tmpMaskVal = (updateVal & ViewMask) >> (int)MaskHandler.NumberOfRightShifts(StrMask);
            }
            else
            {
                tmpMaskVal = updateVal;
            }

            UpdateMaskedValue(tmpMaskVal);
        }

        /// <summary>
        /// Control must be non-null, because Visible is read before the null check further down.
        /// Each call resets the background colour and removes any error tooltip left by
        /// UpdateWithError.
        /// </summary>
        private void UpdateMaskedValue(ulong maskedVal)
        {
            if (Control.Visible)
            {
                Control.BackColor = ControlConstants.WindowColor;
                if (ErrorToolTip != null)
                {
                    ErrorToolTip.Dispose();
                    ErrorToolTip = null;
                }

                try
                {
                    switch (DisplayType)
                    {
                        case DisplayTypes.NotDefined:
                        case DisplayTypes.Uint:
                            {
                                ulong temp = maskedVal;
                                // A fractional scale produces float text in the current culture,
                                // e.g. Scale 0.1 and raw 25 give about 2.5. A whole scale
                                // multiplies and truncates to 32 bits, e.g. Scale 2 and raw 25
                                // give 50.
                                if (Math.Floor(Scale) != Scale)
                                {
                                    float t = Scale * temp;
                                    Value = t.ToString();
                                }
                                else
                                {
                                    if (Scale != 1)
                                    {
                                        temp = (uint)(Scale * temp);
                                    }

                                    Value = temp.ToString();
                                }
                            }
                            break;
                        case DisplayTypes.Int16:
                            {
                                // Keeps the low 16 bits as signed, so a raw 0xFFFF is shown as -1.
                                short temp = (short)maskedVal;
                                if (Math.Floor(Scale) != Scale)
                                {
                                    float t = Scale * temp;
                                    Value = t.ToString();
                                }
                                else
                                {
                                    if (Scale != 1)
                                    {
                                        temp = (short)(Scale * temp);
                                    }

                                    Value = temp.ToString();
                                }
                            }
                            break;
                        case DisplayTypes.Int32:
                            {
                                // Keeps the low 32 bits as signed, so a raw 0xFFFFFFFF is shown as
                                // -1.
                                int temp = (int)maskedVal;
                                if (Math.Floor(Scale) != Scale)
                                {
                                    float t = Scale * temp;
                                    Value = t.ToString();
                                }
                                else
                                {
                                    if (Scale != 1)
                                    {
                                        temp = (int)(Scale * temp);
                                    }

                                    Value = temp.ToString();
                                }
                            }
                            break;
                        case DisplayTypes.Float:
                            {
                                // The raw integer is converted numerically, not reinterpreted as
                                // IEEE bits, and invariant culture keeps the '.' that PrepareSet
                                // parses.
                                float tempFloat = maskedVal;
                                if (Scale != 1)
                                {
                                    tempFloat = Scale * tempFloat;
                                }

                                Value = tempFloat.ToString(CultureInfo.InvariantCulture);
                            }
                            break;
                        case DisplayTypes.Hex:
                            {
                                ulong temp = maskedVal;
                                if (Scale != 1)
                                {
                                    temp = (ulong)(Scale * temp);
                                }

                                // Uppercase hex with no prefix, e.g. 255 gives "FF", which
                                // PrepareSet's Hex branch parses back.
                                Value = temp.ToString("X");
                            }
                            break;
                        case DisplayTypes.Ascii:
                            {
                                ulong temp = maskedVal;
                                if (Scale != 1)
                                {
                                    temp = (ulong)(Scale * temp);
                                }

                                // HexStringToAscii throws on an odd digit count, which the catch
                                // turns into "Unknown". For example, 0x4142 gives "AB", but 0x141
                                // gives "141" and so "Unknown".
                                Value = HexStringToAscii(temp.ToString("X"));
                            }
                            break;
                        // Keys are tried as decimal, then "0x" and "0X" with uppercase hex digits;
                        // raw 10 tries "10", "0xA" and "0XA", so a key written as "0xa" is not
                        // matched.
                        case DisplayTypes.Enum:
                            {
                                Value = "Unknown";
                                if (Enums.ContainsKey(EnumerationKey))
                                {
                                    if (Enums[EnumerationKey].ContainsKey(maskedVal.ToString()))
                                    {
                                        Value = Enums[EnumerationKey][maskedVal.ToString()];
                                    }
                                    else if (Enums[EnumerationKey].ContainsKey("0x" + maskedVal.ToString("X")))
                                    {
                                        Value = Enums[EnumerationKey]["0x" + maskedVal.ToString("X")];
                                    }
                                    else if (Enums[EnumerationKey].ContainsKey("0X" + maskedVal.ToString("X")))
                                    {
                                        Value = Enums[EnumerationKey]["0X" + maskedVal.ToString("X")];
                                    }
                                }
                            }
                            break;
                        default:
                            Value = "Unknown";
                            break;
                    }
                }
                catch (Exception)
                {
                    // Any formatting failure, such as an odd hex digit count in Ascii, shows
                    // "Unknown" rather than propagating.
                    Value = "Unknown";
                }

                if (Control != null)
                {
                    Control.Text = Value;
                    // Adds top padding (5 px for a label, 3 px for a check box) when the text's
                    // preferred width exceeds the control's width, and removes it otherwise.
                    if (Control is Label l)
                    {
                        l.Padding = l.PreferredWidth > l.Width ? new Padding(0, 5, 0, 0) : new Padding(0, 0, 0, 0);
                    }

                    if (Control is CheckBox c)
                    {
                        c.Padding = c.PreferredSize.Width > c.Width ? new Padding(0, 3, 0, 0) : new Padding(0, 0, 0, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Words arrive least significant first; reversing lets each shift by 64 move earlier words
        /// up, so {0x1, 0x2} gives 0x2 &lt;&lt; 64 | 0x1. The reassignment does not change the
        /// caller's array, and an empty array gives 0.
        /// </summary>
        public void Update(ulong[] updateVal)
        {
            if (Control.Visible)
            {
                BigInteger tempBigVal = 0;
                updateVal = updateVal.Reverse().ToArray();
                foreach (var variable in updateVal)
                {
                    tempBigVal <<= 64;
                    tempBigVal |= variable;
                }

                if (StrMask != null)
                {
                    BigInteger tmpMaskVal = (tempBigVal & BigViewMask) >> (int)MaskHandler.NumberOfRightShifts(StrMask);

                    // A masked result that fits in 64 bits takes the normal path with scale and
                    // enumeration; a larger one is formatted without them.
                    if (tmpMaskVal <= ulong.MaxValue)
                    {
                        UpdateMaskedValue((ulong)tmpMaskVal);
                    }
                    else
                    {
                        UpdateBigValue(tmpMaskVal);
                    }
                }
                else
                {
                    // With no mask, any multi-word array takes the big path even when its value
                    // would fit in 64 bits.
                    if (updateVal.Length > 1)
                    {
                        UpdateBigValue(tempBigVal);
                    }
                    else
                    {
                        UpdateMaskedValue((ulong)tempBigVal);

                    }
                }
            }
        }

        /// <summary>
        /// Formats values wider than 64 bits and ignores Scale and enumerations. Failures are only
        /// logged, so on an exception the control keeps its previous text.
        /// </summary>
        private void UpdateBigValue(BigInteger bigValue)
        {
            if (Control.Visible)
            {
                Control.BackColor = ControlConstants.WindowColor;
                if (ErrorToolTip != null)
                {
                    ErrorToolTip.Dispose();
                    ErrorToolTip = null;
                }

                try
                {
                    switch (DisplayType)
                    {
                        case DisplayTypes.Hex:
                            // BigInteger's "X" format may add a leading 0 to mark the value as
                            // positive, e.g. 0xF0 gives "0F0"; trimming gives "F0", and a zero
                            // value becomes empty text.
                            Value = bigValue.ToString("X").TrimStart('0');
                            break;
                        case DisplayTypes.Ascii:
                            // After trimming, an odd digit count makes HexStringToAscii throw,
                            // which is logged in the catch below.
                            string HexVal = bigValue.ToString("X").TrimStart('0');
                            Value = HexStringToAscii(HexVal);
                            break;
                        default:
                            Value = bigValue.ToString();
                            break;
                    }

                    if (Control != null)
                    {
                        Control.Text = Value;
                        if (Control is Label l)
                        {
                            l.Padding = l.PreferredWidth > l.Width ? new Padding(0, 5, 0, 0) : new Padding(0, 0, 0, 0);
                        }

                        if (Control is CheckBox c)
                        {
                            c.Padding = c.PreferredSize.Width > c.Width ? new Padding(0, 3, 0, 0) : new Padding(0, 0, 0, 0);
                        }
                    }
                }
                catch (Exception e)
                {
                    SDTLoggerBase.Debug("UpdateBigValue error: " + e.Message);
                }
            }
        }


        /// <summary>
        /// Turns each pair of hex digits into one char by its code, e.g. "4869" gives "Hi"; an odd
        /// length throws ArgumentException. The bytes array is used only for its length.
        /// </summary>
        private static string HexStringToAscii(string hex)
        {
            if (hex.Length % 2 != 0)
            {
                throw new ArgumentException("Hex string must have an even length");
            }

            StringBuilder sb = new();
            byte[] bytes = new byte[hex.Length / 2];

            for (int i = 0; i < bytes.Length; i++)
            {
                byte b = Convert.ToByte(hex.Substring(i * 2, 2), 16);
                sb.Append((char)b);  // Convert byte to ASCII character
            }

            return sb.ToString();
        }

        /// <summary>
        /// Encodes the string as ASCII and returns it as prefixed uppercase hex, e.g. "Hi" gives
        /// "0x4869" and an empty string gives "0x".
        /// </summary>
        private static string AsciiToBytes(string str)
        {
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(str);
            return "0x" + BitConverter.ToString(bytes).Replace("-", "");
        }

        /// <summary>
        /// Maps each byte to the char with the same code through a decimal string round trip, e.g.
        /// {0x48, 0x69} gives "Hi".
        /// </summary>
        private static string BytesToAscii(byte[] data)
        {
            StringBuilder sb = new();

            for (var i = 0; i < data.Length; i++)
            {
                var value = Convert.ToInt32(data[i].ToString());
                sb.Append((char)value);
            }

            return sb.ToString();
        }
    }
}
