/*
 * Checks how a DisplayEntry turns a raw register value into text and how it turns typed text back
 * into a value to write. Each case builds a fresh entry from a ViewField with the given data name,
 * type, scale and enumeration, attached to a plain control, on a shared XMLTabPage that supplies
 * the Modes enumeration. A data name of the form name@mask selects a bit field. Refused input
 * brings up a message that the test has HostApp close.
 */
using Calvoro.CB.SDT.GUI.BaseTabPage;
using Calvoro.CB.SDT.Utils;

namespace Calvoro.Tests
{
    /// <summary>DisplayEntry: how a register value is shown (type, scale, mask, enumeration) and how input is parsed for Set.</summary>
    public sealed class DisplayEntryTests : IDisposable
    {
        private readonly XMLTabPage _page = new XMLTabPage();

        public DisplayEntryTests()
        {
            // Enumeration keys are value strings and may be hex, so 0xA stands for 10.
            _page.Enumerations["Modes"] = new Dictionary<string, string> { ["0"] = "Off", ["1"] = "Slow", ["0xA"] = "Ten" };
        }

        public void Dispose() => _page.Dispose();

        private DisplayEntry Entry(string data, string type = null, string scale = null, string enumeration = null, Control control = null)
        {
            var entry = new DisplayEntry("P", new ViewField { Data = data, Type = type, Scale = scale, Enumeration = enumeration }, _page);
            entry.Control = control ?? new Label();
            return entry;
        }

        private string Show(ulong value, string type = null, string scale = null, string data = "P", string enumeration = null)
        {
            var entry = Entry(data, type, scale, enumeration);
            entry.Update(value);
            // The control's text is expected to mirror the formatted value.
            Assert.Equal(entry.Value, entry.Control.Text);
            return entry.Value;
        }

        [Fact]
        public void Update_FormatsByTypeScaleAndMask()
        {
            Assert.Equal("7", Show(7));
            Assert.Equal("3.5", Show(7, "Uint", "0.5"));
            Assert.Equal("70", Show(7, "Uint", "10"));
            Assert.Equal("-1", Show(0xFFFF, "Int16"));
            // 0xFFF6 read as Int16 is -10, which scale 2 makes -20.
            Assert.Equal("-20", Show(0xFFF6, "Int16", "2"));
            Assert.Equal("-1", Show(0xFFFFFFFF, "Int32"));
            Assert.Equal("2.5", Show(5, "Float", "0.5"));
            Assert.Equal("FF", Show(255, "Hex"));
            Assert.Equal("AB", Show(0x4142, "Ascii"));
            Assert.Equal("Unknown", Show(0x141, "Ascii"));
            Assert.Equal("Slow", Show(1, enumeration: "Modes"));
            Assert.Equal("Ten", Show(10, enumeration: "Modes"));
            Assert.Equal("Unknown", Show(3, enumeration: "Modes"));
            // An unknown enumeration name keeps the declared type.
            Assert.Equal("3", Show(3, "Uint", enumeration: "Nope"));
            // The mask picks the field and shifts it down: (0xABC & 0x0F0) >> 4.
            Assert.Equal("11", Show(0xABC, "Uint", data: "P@0x0F0"));
        }

        [Fact]
        public void Update_WideValuesAndErrors()
        {
            var hex = Entry("P", "Hex");
            hex.Update(new ulong[] { 1, 2 });
            // Words are read low first: {1, 2} is 2 × 2^64 + 1, printed as 2 followed by
            // 0000000000000001.
            Assert.Equal("20000000000000001", hex.Value);
            var plain = Entry("P");
            plain.Update(new ulong[] { 5 });
            Assert.Equal("5", plain.Value);
            var masked = Entry("P@0xFF00", "Uint");
            masked.Update(new ulong[] { 0x1234, 0 });
            // The mask applies to the first word: (0x1234 & 0xFF00) >> 8 is 0x12, which is 18.
            Assert.Equal("18", masked.Value);

            var entry = Entry("P", control: new TextBox());
            entry.UpdateWithError("NotAuthorized");
            Assert.Equal("N/A", entry.Control.Text);
            entry.Update(4);
            // A later value replaces the N/A shown for an error.
            Assert.Equal("4", entry.Control.Text);
        }

        private bool Prepare(string input, out DataEntry data, string data0 = "P", string type = null, string scale = null, string enumeration = null, ulong current = 0)
        {
            var entry = Entry(data0, type, scale, enumeration, new TextBox { Text = input });
            data = new DataEntry { Value = current };
            return entry.PrepareSet(data);
        }

        [Fact]
        public void PrepareSet_ParsesInputByType()
        {
            Assert.True(Prepare("42", out var d));
            // Without a type the input is passed on as text in SetBigValue, hex prefix and all.
            Assert.Equal("42", d.SetBigValue);
            Assert.True(Prepare("0x2A", out d));
            Assert.Equal("0x2A", d.SetBigValue);
            Assert.True(Prepare("10", out d, type: "Uint", scale: "0.5"));
            // Input is divided by the scale before sending: 10 / 0.5 gives 20.
            Assert.Equal(20u, d.SetValue);
            Assert.True(Prepare("300", out d, type: "Int16"));
            Assert.Equal(300u, d.SetValue);
            // Negative input of a signed type is sent in two's complement.
            Assert.True(Prepare("-5", out d, type: "Int16"));
            // -5 becomes 0x10000 - 5, which is 0xFFFB.
            Assert.Equal(0xFFFBu, d.SetValue);
            Assert.True(Prepare("-1", out d, type: "Int32"));
            Assert.Equal(0xFFFFFFFFu, d.SetValue);
            Assert.True(Prepare("1.5", out d, type: "Float", scale: "0.5"));
            Assert.Equal(3u, d.SetValue);
            Assert.True(Prepare("ff", out d, type: "Hex"));
            Assert.Equal(255u, d.SetValue);
            Assert.True(Prepare("123456789ABCDEF", out d, type: "Hex"));
            // Fifteen hex digits go to SetBigValue with 0x added, not to SetValue.
            Assert.Equal("0x123456789ABCDEF", d.SetBigValue);
            Assert.True(Prepare("AB", out d, type: "Ascii"));
            // Each character becomes its ASCII code: A is 0x41 and B is 0x42.
            Assert.Equal("0x4142", d.SetBigValue);
            Assert.True(Prepare("Slow", out d, enumeration: "Modes"));
            Assert.Equal(1u, d.SetValue);
            Assert.True(Prepare("Ten", out d, enumeration: "Modes"));
            // An enumeration name maps back to its key, here 0xA, which is parsed to 10.
            Assert.Equal(10u, d.SetValue);
            // A masked field is merged into the register's other bits: mask 0x0F0, 3 into 0xABC gives 0xA3C.
            Assert.True(Prepare("3", out d, "P@0x0F0", "Uint", current: 0xABC));
            // (0xABC & ~0x0F0) | (3 << 4) is 0xA0C | 0x030, which is 0xA3C.
            Assert.Equal(0xA3Cu, d.SetValue);
            // A disabled input is left out.
            var disabled = Entry("P", "Uint", control: new TextBox { Text = "x", Enabled = false });
            var none = new DataEntry();
            Assert.True(disabled.PrepareSet(none));
            // PrepareSet still reports success, yet writes nothing into the entry.
            Assert.Equal(0u, none.SetValue);
        }

        [Fact]
        public void PrepareSet_RefusesBadInput_WithAMessage()
        {
            // abc is no number, 16 does not fit the four-bit field 0x0F0, zz is no hex, and x1 is
            // refused even without a type.
            foreach (var (input, data, type) in new[] { ("abc", "P", "Uint"), ("16", "P@0x0F0", "Uint"), ("zz", "P", "Hex"), ("x1", "P", null) })
            {
                // Armed again for each input, since each refusal is expected to show a message
                // titled Wrong Input.
                HostApp.CloseWhenShown("Wrong Input");
                Assert.False(Prepare(input, out _, data, type));
            }
        }
    }
}
