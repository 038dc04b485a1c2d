/*
 * Tests the utility parsers. View and VitalSigns loading is checked against the schema, and device
 * ids are looked up by name. Mask strings of the form key@mask are split and read, even when wider
 * than 64 bits. The ExtOBConfigParser text format is read, and a SaveFile round trip is checked.
 */
using System.Numerics;
using Calvoro.CB.SDT.Utils;
using View = Calvoro.CB.SDT.Utils.View;

namespace Calvoro.Tests
{
    public class UtilsTests
    {
        /// <summary>
        /// The loaders take a file path, so each XML or config text is first written to its own
        /// temp file.
        /// </summary>
        private static string Temp(string text)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, text);
            return file;
        }

        [Fact]
        public void ViewAndVitalSignsAreValidatedAndLoaded()
        {
            View view = View.LoadFromXmlDocument(Temp(
                "<View DisplayName='Info' ViewIsGlobal='true'><Fields><Field Caption='Hours' Data='hours@0xFF00' CanDisable='false'/></Fields>" +
                "<Table><TopLeft Caption='x'/><Rows><Row Caption='r'><Cells><Cell Data='a'/></Cells></Row></Rows></Table></View>"));
            Assert.True(view.ViewIsGlobal);
            Assert.Equal("hours@0xFF00", view.Fields.Single().Data);
            Assert.Equal("a", view.Table.Single().Rows.Single().Cells.Single().Data);
            // Schema validation rejects an unknown element and a ViewIsGlobal value that is not a
            // boolean.
            Assert.ThrowsAny<System.Xml.Schema.XmlSchemaException>(() => View.LoadFromXmlDocument(Temp("<View><Unknown/></View>")));
            Assert.ThrowsAny<System.Xml.Schema.XmlSchemaException>(() => View.LoadFromXmlDocument(Temp("<View ViewIsGlobal='maybe'/>")));

            VitalSigns vitals = VitalSigns.LoadFromXmlDocument(Temp(
                "<VitalSigns Protocol='OpenBus'><VitalSign Caption='Box'><Params><Param Name='Serial'/></Params></VitalSign></VitalSigns>"));
            Assert.Equal("Serial", vitals.VitalSign.Single().Params.Single().Name);
            // A Param without its Name attribute fails validation.
            Assert.ThrowsAny<System.Xml.Schema.XmlSchemaException>(() => VitalSigns.LoadFromXmlDocument(Temp("<VitalSigns><VitalSign><Params><Param/></Params></VitalSign></VitalSigns>")));

            Assert.Equal("MELVALIN CB20", XmlHelper.GetDeviceName("0x1A"));
            Assert.Equal("QLCI2 scale", XmlHelper.GetDeviceName("0x2C"));
        }

        [Fact]
        public void MaskHandlerSplitsKeysAndReadsWideMasks()
        {
            Assert.Equal("speed", MaskHandler.GetKey("speed@0x0F00,1,2"));
            // The mask is the text between @ and the first comma, upper-cased.
            Assert.Equal("0X0F00", MaskHandler.GetMask("speed@0x0F00,1,2"));
            // The right shifts count the mask's trailing zero bits, and 0x0F00 has 8 of them.
            Assert.Equal(8, MaskHandler.NumberOfRightShifts("0x0F00"));
            // Seventeen hex zeros are 68 bits, more than a ulong holds, so the mask must be read
            // as a big integer.
            Assert.Equal(68, MaskHandler.NumberOfRightShifts("0x1" + new string('0', 17)));
            // 0x8 is 2^3, and seventeen hex zeros add 68 bits, giving 2^71.
            Assert.Equal(BigInteger.Pow(2, 71), MaskHandler.ConvertToBigInteger("0x8" + new string('0', 17)));
        }

        [Fact]
        public void ExtOBConfigParserReadsDevicesAndRegisters()
        {
            // The parser skips the header line, lets :D set the current device and reads :R as
            // register and value in hex or decimal. It ignores // comments and leading spaces, so
            // 0x10 becomes register 16 and 0x20 the value 32.
            var regs = ExtOBConfigParser.parseFile(Temp("Header text\n:D,3   //Device number\n:R,0x10, 5 // note\n :R,17,0x20\n"));
            Assert.Equal(new Dictionary<string, uint> { ["device#3.register#16"] = 5, ["device#3.register#17"] = 32 }, regs);

            // A saved file holding two devices reads back each register under its own device.
            string file = Path.GetTempFileName();
            var writer = new StreamWriter(file);
            // SaveFile writes through the writer it receives by ref.
            ExtOBConfigParser.SaveFile(new Queue<ExtOBConfigParser.DataMap>(new[] { new ExtOBConfigParser.DataMap("device#16.register#1", 4), new ExtOBConfigParser.DataMap("device#17.register#2", 9) }), ref writer);
            // Disposing the writer flushes it before the file is parsed again.
            writer.Dispose();
            Assert.Equal(new Dictionary<string, uint> { ["device#16.register#1"] = 4, ["device#17.register#2"] = 9 }, ExtOBConfigParser.parseFile(file));
        }
    }
}
