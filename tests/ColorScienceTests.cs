using System;
using System.Drawing;
using System.Linq;
using Cal.CalIO;
using Cal.CalIO.ColorSpace;
using Xunit;

namespace CalMAN.Tests
{
    public class ColorScienceTests
    {
        [Fact]
        public void ChromaticityOfD65White()
        {
            double x, y, z, u, v;
            Formulas.xyz(95.047, 100.0, 108.883, out x, out y, out z);
            Assert.Equal(0.3127, x, 4);
            Assert.Equal(0.3290, y, 4);
            Formulas.xy_to_uv_prime(x, y, out u, out v);
            Assert.Equal(0.1978, u, 4);
            Assert.Equal(0.4683, v, 4);
        }

        [Theory]
        // Sharma, Wu and Dalal (2005), test pairs 1, 7 and 17.
        [InlineData(50, 2.6772, -79.7751, 50, 0, -82.7485, 2.0425)]
        [InlineData(50, 0, 0, 50, -1, 2, 2.3669)]
        [InlineData(50, 2.5, 0, 73, 25, -18, 27.1492)]
        public void CIEDE2000MatchesSharmaTable(double L1, double a1, double b1, double L2, double a2, double b2, double expected)
        {
            Assert.Equal(expected, Formulas.DeltaE2000(L1, a1, b1, L2, a2, b2), 4);
            Assert.Equal(expected, Formulas.DeltaE2000(L2, a2, b2, L1, a1, b1), 4);
        }

        [Fact]
        public void DeltaEsOfEqualColoursAreZeroAndOfLighterSampleSignedPositive()
        {
            var white = new GamutPoint(0.3127, 0.3290);
            var grey = new XnYnZn(0.3127 / 0.3290 * 0.2, 0.2, (1 - 0.3127 - 0.3290) / 0.3290 * 0.2);
            var same = new DeltaEs(grey, grey, white, 100);
            Assert.Equal(0, same.dE2000, 9);
            Assert.Equal(0, same.dEITP, 9);
            var lighter = new DeltaEs(grey, grey.Scale(1.2), white, 100);
            Assert.True(lighter.Signed_dE94_L > 0 && lighter.Signed_dE_JND > 0);
            Assert.Equal(lighter.dE76_Lab, lighter.dE94_L, 6);
            Assert.Equal(0, DeltaEs.LuminanceCompensated(grey, grey.Scale(1.2), white, 100).dE76_Lab, 6);
        }

        [Fact]
        public void CorrelatedColourTemperature()
        {
            Assert.InRange(Formulas.CCT(0.3127, 0.3290), 6503, 6505);
            Assert.InRange(Formulas.CCT(0.44757, 0.40745), 2853, 2859);
            Assert.True(double.IsNaN(Formulas.CCT(0.15, 0.06)));
        }

        [Fact]
        public void PerceptualQuantizerBothWays()
        {
            Assert.Equal(0.5081, Formulas.PQ_FromLuminance(100), 4);
            Assert.Equal(1.0, Formulas.PQ_FromLuminance(10000), 9);
            Assert.Equal(100, Formulas.PQ_ToLuminance(Formulas.PQ_FromLuminance(100)), 6);
        }

        [Fact]
        public void GrayscaleStandardDisplayFunctionRoundTrip()
        {
            Assert.Equal(0.05, Formulas.GSDF_Luminance(1), 3);
            Assert.Equal(3993.4, Formulas.GSDF_Luminance(1023), 0);
            foreach (double j in new[] { 10.0, 250.0, 700.0 })
                Assert.Equal(j, Formulas.GSDF_JND(Formulas.GSDF_Luminance(j)), 6);
        }

        [Fact]
        public void EqualEnergySpectrumIsAtOneThird()
        {
            var spectrum = Enumerable.Range(0, 95).Select(i => new WaveLengthData(360 + 5 * i, 0.01)).ToList();
            var xyz = SpectrumXYZ.CalculateXYZ(spectrum);
            Assert.Equal(1.0 / 3, xyz.x, 4);
            Assert.Equal(1.0 / 3, xyz.y, 4);
            Assert.Equal(683 * 0.01 * 5 * SpectrumXYZ.ObserverCurve.Sum(o => o.Y), xyz.Y, 6);
        }

        [Fact]
        public void GamutLuminanceAndTriangles()
        {
            var rec709 = new CalGamut("Rec709", false, false, null, false);
            Assert.Equal(0.2126, rec709.Red.Yn, 4);
            Assert.Equal(0.7152, rec709.Green.Yn, 4);
            Assert.Equal(0.0722, rec709.Blue.Yn, 4);
            var copy = new XML_CalGamut(rec709).ToCalGamut();
            Assert.Equal(rec709.Green.y, copy.Green.y);
            Assert.Equal(WhitePointTargets.D65, copy.White.WhitePointType);

            var a = new GamutTriangle(rec709);
            var b = new GamutTriangle(new PointD(0.70, 0.29), new PointD(0.20, 0.70), new PointD(0.16, 0.09));
            var common = GamutCondenser.CommonTriangle(a, b);
            Assert.True(common.Corners.All(p => a.Contains(p) && b.Contains(p)));
            Assert.True(common.VerifyContainsWhite(new PointD(0.3127, 0.3290)));
            Assert.False(b.VerifyContainsWhite(new PointD(0.6, 0.2)));
        }

        [Fact]
        public void PeakWhiteOfADisplayAtATargetWhite()
        {
            var display = new CalMAN_Workflow.WorkstationDisplayInfo("test");
            display.Red.x = 0.64; display.Red.y = 0.33;
            display.Green.x = 0.30; display.Green.y = 0.60;
            display.Blue.x = 0.15; display.Blue.y = 0.06;
            display.PeakReading = new XYZ(new PointD(0.3127, 0.3290), 100);
            double y;
            Assert.True(CalMAN_Workflow.GamutPeakWhiteCalculator.TryCalculateReferenceY(new PointD(0.3127, 0.3290), 1, display, out y));
            Assert.Equal(100, y, 6);
            Assert.True(CalMAN_Workflow.GamutPeakWhiteCalculator.TryCalculateReferenceY(new PointD(0.3457, 0.3585), 1, display, out y));
            Assert.InRange(y, 80, 99.9);
            Assert.False(CalMAN_Workflow.GamutPeakWhiteCalculator.TryCalculateReferenceY(new PointD(0.16, 0.02), 1, display, out y));
        }

        [Fact]
        public void GamutVolumesAndRings()
        {
            var gamma = new PowerGammaFormula(2.2);
            var rec709 = GamutVolume.AddGamutVolumesFromCalmanCalcs(new CalGamut("Rec709", false, false, null, false), gamma);
            var bt2020 = GamutVolume.Calculate(new CalGamut("BT2020", false, false, null, false), gamma);
            Assert.Same(rec709, GamutVolume.CalculatedGamutVolumes.First(v => v.IsMatch(new CalGamut("sRGB", false, false, null, false), gamma)));
            Assert.InRange(rec709.Volume, 7.5e5, 9.5e5);
            Assert.True(bt2020.Volume > 1.5 * rec709.Volume);
            // Ring 100 encloses volume / 100.
            var ring = rec709.Tesselation.gamutRings[100];
            double area = 0;
            for (int i = 0; i + 1 < ring.Count; i++)
                area += (ring[i].X * ring[i + 1].Y - ring[i + 1].X * ring[i].Y) / 2.0;
            Assert.InRange(area, rec709.Volume / 100 * 0.99, rec709.Volume / 100 * 1.01);
        }

        [Fact]
        public void BackgroundFillsTheSpectralLocus()
        {
            var gamut = new CalGamut("Rec709", false, false, null, false);
            using (var bmp = GamutBounds.GetCIEBackground(CIEtypes_3D.XY, 200, 0m, 0.8m, 0m, 0.8m, true, gamut, null).Result)
            {
                Color inside = bmp.GetPixel(60, 120), outside = bmp.GetPixel(190, 10);
                Assert.Equal(255, inside.A);
                Assert.Equal(0, outside.A);
            }
        }

        [Fact]
        public void BitLevelsForEightAndTenBit()
        {
            Assert.Equal(128, Utility.GetBitFromPercent(50, true, false));
            Assert.Equal(16, Utility.GetBitFromPercent(0, true, true));
            Assert.Equal(940, Utility.GetBitFromPercent(100, false, true));
            Assert.Equal(50.2, Utility.GetPercentRoundedFromBit(128, true, false));
        }
    }
}
