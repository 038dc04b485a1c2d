extern alias qlci2;
using qlci2::QLCI2SDKView.Tabs.CenterOfMass;
using qlci2::QLCI2SDKView.Tabs.WeightsView;

namespace Calvoro.Tests
{
    /// <summary>
    /// The QLCI2SDKView page on the simulated QLCI2 scale, through the presenters and views that
    /// QLCI2Configuration pairs and the conversions it registers: the scale validates and both tabs show; Weights with
    /// interface version below 5 and from 5 on, in kg with 3 decimals; the Center of mass point follows the scale's
    /// position (X high byte, Y low byte, each signed).
    /// </summary>
    public sealed class QLCI2PageTests
    {
        private const string Weights = "QLCI2SDKView.Tabs.WeightsView.WeightsView";
        private const string CenterOfMass = "QLCI2SDKView.Tabs.CenterOfMass.CenterOfMassView";

        public QLCI2PageTests()
        {
            QLCI2View.Load();
        }

        private static string Kg(double kg) => string.Format("{0:0.000}", kg);

        [Fact]
        public void Validation_AcceptsTheScale_AndBothTabsShow()
        {
            using (var page = new QLCI2Page("Version5.values"))
            {
                Assert.True(page.WaitForValidation());
                Assert.Equal(new[] { typeof(WeightsView).FullName, typeof(CenterOfMassView).FullName }, page.Views.Keys.Cast<string>().ToArray());
                Assert.Equal(new[] { Weights, CenterOfMass }, page.VisibleTabButtons);

                Control weights = page.ShowTab(Weights);
                Assert.True(weights.Visible && weights.Parent != null);
                Assert.Contains(QLCI2Page.All(weights).OfType<Label>(), l => l.Text.StartsWith("SCALE VERIFICATION"));
                Control centerOfMass = page.ShowTab(CenterOfMass);
                Assert.True(centerOfMass.Visible && centerOfMass.Parent != null);
                Assert.Null(weights.Parent);
                Assert.Contains(QLCI2Page.All(centerOfMass), c => c is CenterOfMassBed);
            }
        }

        [Fact]
        public void Weights_BelowVersion5_ReferenceWeightsCurrentAutoAndZeroingGrams()
        {
            using (var page = new QLCI2Page("Version4.values"))
            {
                Assert.True(page.WaitForValidation());
                page.ShowTab(Weights);
                // Correction 100 + 20 + 30 g. Destination: 75000 * 981 / 980 - 150 = 74926.53 g; production:
                // 75000 - 150 * 980 / 981 = 74850.15 g.
                Assert.True(HostApp.Pump(() => page.Weight("destinationWeightControl") != null && page.Weight("productionWeightControl") != null, 20000));
                Assert.Equal(Kg(74.92653), page.Weight("destinationWeightControl"));
                Assert.Equal(Kg(74.85015), page.Weight("productionWeightControl"));
            }
        }

        [Fact]
        public void Weights_Version5_DestinationWeightAndGravityRatio()
        {
            using (var page = new QLCI2Page("Version5.values"))
            {
                Assert.True(page.WaitForValidation());
                page.ShowTab(Weights);
                // Destination 75000 g (14 + 9 bits); production 75000 * 981 / 980 = 75076.53 g (gravities 980665000e-6
                // and 981234e-3, truncated).
                Assert.True(HostApp.Pump(() => page.Weight("destinationWeightControl") != null && page.Weight("productionWeightControl") != null, 20000));
                Assert.Equal(Kg(75.0), page.Weight("destinationWeightControl"));
                Assert.Equal(Kg(75.07653), page.Weight("productionWeightControl"));
            }
        }

        [Fact]
        public void CenterOfMass_PointFollowsTheScalePosition()
        {
            using (var page = new QLCI2Page("Version5.values"))
            {
                Assert.True(page.WaitForValidation());
                page.ShowTab(CenterOfMass);
                // 0x05FB: X 5, Y -5.
                Assert.True(HostApp.Pump(() => page.CenterOfMassPoint == new Point(5, -5), 20000), "point " + page.CenterOfMassPoint);

                // The load moves: 0xC43C is X -60, Y 60.
                page.Write("CenterOfMassPosition", 0xC43C);
                Assert.True(HostApp.Pump(() => page.CenterOfMassPoint == new Point(-60, 60), 20000), "point " + page.CenterOfMassPoint);
                page.Write("CenterOfMassPosition", 0x7F80);
                Assert.True(HostApp.Pump(() => page.CenterOfMassPoint == new Point(127, -128), 20000), "point " + page.CenterOfMassPoint);
            }
        }
    }
}
