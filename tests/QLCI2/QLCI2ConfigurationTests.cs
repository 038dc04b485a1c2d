/*
 * Checks how QLCI2Configuration's conversions decode raw register values. The QLCI2 view assembly
 * is referenced under the qlci2 extern alias, so its types are named apart from same-named types
 * in other referenced assemblies. The constructor loads the view and registers the configuration
 * into the DLL's static registries, and Dispose clears them again. Each test either reads the
 * request-to-register bindings or passes raw values through QLCI2View.Convert or
 * DataConverter.Convert and checks the decoded number.
 */
extern alias qlci2;
using qlci2::Calvoro.CB.SDT.SDK.Communication.Types;
using qlci2::QLCI2SDKView;

namespace Calvoro.Tests
{
    /// <summary>
    /// QLCI2Configuration's conversions as the SDK applies them to the values a read returns (the scheduler's
    /// DataConverter call): interface version bits, the signed X/Y bytes of the centre of mass, the 14 + 9 bit destination
    /// weight, gravity scaling and the gram registers.
    /// </summary>
    public sealed class QLCI2ConfigurationTests : IDisposable
    {
        public QLCI2ConfigurationTests()
        {
            QLCI2View.Load();
            QLCI2View.RegisterConfiguration();
        }

        /// <summary>The registries are the DLL's statics: left empty for the page tests, as a disposed page leaves them.</summary>
        public void Dispose() => QLCI2View.ClearRegistries();

        [Fact]
        public void Configuration_BindsEachRequestToTheRegistersTheTabsRead()
        {
            // The bindings registry is a singleton, filled by RegisterConfiguration in the
            // constructor.
            var bindings = BindingsRegistry<QLCI2UpdateType>.GetInstance();
            Assert.Equal(new[] { "NewQLCI2SoftwareNumber" }, bindings.GetBinding(QLCI2UpdateType.SWNumber));
            Assert.Equal(new[] { "OldDestinationWeight", "LocalWeight", "OffsetGrams" }, bindings.GetBinding(QLCI2UpdateType.OldStaticWeightData));
            Assert.Equal(new[] { "CurrentWeightGrams", "AutoGrams", "ZeroingGrams" }, bindings.GetBinding(QLCI2UpdateType.OldCurrentWeightData));
            Assert.Equal(new[] { "GravityDestination", "GravityLocal" }, bindings.GetBinding(QLCI2UpdateType.StaticWeightData));
            Assert.Equal(new[] { "DestinationWeight" }, bindings.GetBinding(QLCI2UpdateType.CurrentWeightData));
            Assert.Equal(new[] { "CenterOfMassPosition" }, bindings.GetBinding(QLCI2UpdateType.CenterOfMassPosition));

            // The validation reads the software number as it is (no conversion).
            var sw = DataConverter.Convert<QLCI2UpdateType, QLCI2DataValueType>(QLCI2UpdateType.SWNumber,
                new Dictionary<string, object> { ["NewQLCI2SoftwareNumber"] = 1002345UL });
            Assert.Equal(1002345u, sw.UintValues[QLCI2DataValueType.SWNumber]);
        }

        [Fact]
        public void InterfaceVersion_IsBits8To11()
        {
            // 0x0512 shifted right by 8 is 0x05, and its low nibble gives 5. For 0xF4FF, bits 8-11
            // give 4, and the F above them is dropped.
            Assert.Equal(5, QLCI2View.Convert(QLCI2UpdateType.InterfaceVersion, "ScaleInterfaceVersion", 0x0512, QLCI2DataValueType.ScaleInterfaceVersion));
            Assert.Equal(4, QLCI2View.Convert(QLCI2UpdateType.InterfaceVersion, "ScaleInterfaceVersion", 0xF4FF, QLCI2DataValueType.ScaleInterfaceVersion));
        }

        [Fact]
        public void CenterOfMass_KeepsTheLow16Bits_XHighByteAndYLowByteSigned()
        {
            // 0xC43C kept as a signed 16-bit value is -15300. Its high byte 0xC4 read as sbyte is
            // -60 (X), and its low byte 0x3C is 60 (Y).
            int raw = QLCI2View.Convert(QLCI2UpdateType.CenterOfMassPosition, "CenterOfMassPosition", 0xC43C, QLCI2DataValueType.CenterOfMassPosition);
            Assert.Equal(unchecked((short)0xC43C), raw);
            Assert.Equal(-60, (sbyte)((raw >> 8) & 0xFF));
            Assert.Equal(60, (sbyte)(raw & 0xFF));

            // The 1 above bit 15 in 0x105FB is dropped, leaving 0x05FB: X is 5, and the low byte
            // 0xFB read as sbyte is -5.
            raw = QLCI2View.Convert(QLCI2UpdateType.CenterOfMassPosition, "CenterOfMassPosition", 0x105FB, QLCI2DataValueType.CenterOfMassPosition);
            Assert.Equal(0x05FB, raw);
            Assert.Equal(5, (sbyte)((raw >> 8) & 0xFF));
            Assert.Equal(-5, (sbyte)(raw & 0xFF));
        }

        [Fact]
        public void DestinationWeight_Is14Plus9BitsMinus100000()
        {
            // High part 7 (bits 18-26), low part 0 (bits 2-15); bits 0, 1, 16 and 17 are dropped.
            Assert.Equal(14688, QLCI2View.Convert(QLCI2UpdateType.CurrentWeightData, "DestinationWeight", (7UL << 18) | 0x30003, QLCI2DataValueType.DestinationWeight));
            // 175000 = 10 << 14 | 11160.
            Assert.Equal(75000, QLCI2View.Convert(QLCI2UpdateType.CurrentWeightData, "DestinationWeight", (10UL << 18) | (11160UL << 2), QLCI2DataValueType.DestinationWeight));
            // A zero register decodes to -100000, the lowest value the formula gives.
            Assert.Equal(-100000, QLCI2View.Convert(QLCI2UpdateType.CurrentWeightData, "DestinationWeight", 0, QLCI2DataValueType.DestinationWeight));
        }

        [Fact]
        public void Gravity_IsScaledBy1e6And1e3_TruncatedTowardZero()
        {
            var args = DataConverter.Convert<QLCI2UpdateType, QLCI2DataValueType>(QLCI2UpdateType.StaticWeightData,
                new Dictionary<string, object> { ["GravityDestination"] = 980665000UL, ["GravityLocal"] = 981234UL });
            // 980665000 / 1e6 is 980.665, truncated to 980. 981234 / 1e3 is 981.234, truncated to
            // 981.
            Assert.Equal(980, args.IntValues[QLCI2DataValueType.GravityDestination]);
            Assert.Equal(981, args.IntValues[QLCI2DataValueType.GravityLocal]);
            // 999999 / 1e6 is 0.999999, which truncates to 0 rather than rounding to 1.
            Assert.Equal(0, QLCI2View.Convert(QLCI2UpdateType.StaticWeightData, "GravityDestination", 999999, QLCI2DataValueType.GravityDestination));
        }

        [Fact]
        public void GramRegisters_AreSigned32Bit()
        {
            // 0xFFFFFF9C read as a signed 32-bit value is -100; a positive value such as 75000
            // passes through unchanged.
            Assert.Equal(-100, QLCI2View.Convert(QLCI2UpdateType.OldStaticWeightData, "OffsetGrams", 0xFFFFFF9C, QLCI2DataValueType.OffsetGrams));
            Assert.Equal(75000, QLCI2View.Convert(QLCI2UpdateType.OldCurrentWeightData, "CurrentWeightGrams", 75000, QLCI2DataValueType.CurrentWeightGrams));
        }
    }
}
