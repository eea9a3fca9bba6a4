// Stand-in for a display's control interface (DDC/CI and vendor LUT access): its controls, 1D/3D LUTs, CMS and ICC are
// written to the simulated screen (SimulatedDisplayModel.Bench), which changes the light the simulated meter reads.
using System;
using System.Linq;
using CalAppPlatform;

namespace Cal.CalIO.Simulation
{
    public class SimulatedDisplay : DisplayDevice
    {
        public const string BacklightKey = "Backlight";
        static readonly int[] LutLevels = Enumerable.Range(0, 21).Select(i => (int)Math.Round(i * 255 / 20.0)).ToArray();

        readonly SimulatedDisplayModel model;

        public SimulatedDisplay(SimulatedDisplayModel model)
            : base(CMS_ControlTypes.CmsHSL, 17)
        {
            this.model = model;
            Name = "Simulated Display";
            Manufacturer = "CalMAN";
            Model = "SimDisplay 709";
            SerialNumber = "SD0001";
            Firmware = "SIM-1.0";
            Connection = ConnectionMethod.Simulated;
            LuminanceKey = BacklightKey;
            AddControl(BacklightKey, "Backlight", DisplayControlTypes.PercentageControl, 0, 100, 100);
            AddControl("Brightness", "Brightness", DisplayControlTypes.PercentageControl, 0, 100, 50);
            AddControl("Contrast", "Contrast", DisplayControlTypes.PercentageControl, 0, 100, 50);
            foreach (string c in new[] { "Red", "Green", "Blue" })
            {
                AddControl(c + "Gain", c + " Gain", DisplayControlTypes.PercentageControl, 0, 100, 100);
                AddControl(c + "Offset", c + " Offset", DisplayControlTypes.VectorNumber, -50, 50, 0);
            }
            AddControl(CalDisplay.MonitorID_Key, "Monitor", DisplayControlTypes.ListControl, -1, 0, 0);
            AddControl(CalDisplay.ShowID_Key, "Show monitor number", DisplayControlTypes.BoolControl, 0, 1, 0);
            AddControl("ModelName", "Model", DisplayControlTypes.TextControl, 0, 0, 0).TextValue = Model;
            WallCols = 1;
            WallRows = 1;
            WallSegments.Add(new DisplayWallSegment(0, 0, 0));
            AddPointSet(DatapointSetDescription.FromLevels("21", LutLevels, false, LutOutputMax));
            AddPointSet(DatapointSetDescription.FromLevels("21", LutLevels, true, LutOutputMax));
            DataPoints = DataPointsAvailable.First();
            Pre1DLUT.SetPoints(DataPoints.RGB_Points, LutOutputMax);
            // What the colour engine makes for this panel, on Rec.709 with gamma 2.2 (power) or 2.4 (BT.1886): its 17-point
            // 3D LUT, or a pre-matrix-post LUT.
            CGTCommands = new[] { "Gamma 2.2", "BT1886 2.4" }.Select(e => e.Split(' ')).SelectMany(e => new[]
            {
                new CGTCommand { Command = "/supermatrix Rec709 /supergamma " + e[1] + " /3dlut 17", Format = "3dl", EOTF = e[0], IsCube = true, CubeSize = 17 },
                new CGTCommand { Command = "/supermatrix Rec709 /supergamma " + e[1] + " /matrixramp", Format = "pmp", EOTF = e[0], IsMatrixRamp = true },
            }).ToArray();
            Write1DLUT();
        }

        public override bool IsSimulated { get { return false; } }
        public override double LutOutputMax { get { return 1023; } }

        protected override void WriteControl(DynamicControl control, double value)
        {
            switch (control.Key)
            {
                case BacklightKey: model.Backlight = value; break;
                case "Brightness": model.Brightness = value; break;
                case "Contrast": model.Contrast = value; break;
                case "RedGain": model.Gains[0] = value; break;
                case "GreenGain": model.Gains[1] = value; break;
                case "BlueGain": model.Gains[2] = value; break;
                case "RedOffset": model.Offsets[0] = value; break;
                case "GreenOffset": model.Offsets[1] = value; break;
                case "BlueOffset": model.Offsets[2] = value; break;
            }
            model.Touch();
        }

        public override void Write1DLUT()
        {
            model.SetLuts(Sample(Pre1DLUT), Cube_LUT.IsIdentity ? null : Cube_LUT, Sample(ActiveGrayscaleLUT));
        }

        public override void Write3DLUT()
        {
            Write1DLUT();
        }

        // HSL CMS on the primaries, in linear light: luminance scales the primary, saturation moves it from (or to) the grey of
        // equal luminance, hue mixes in the next (positive) or previous (negative) primary. Secondaries are not modelled.
        public override void WriteCMS()
        {
            double[,] m = SimulatedDisplayModel.Identity();
            double[,] toXyz = model.RgbToXyz;
            CMS_ColorControl[] prim = { CMS.RedControl, CMS.GreenControl, CMS.BlueControl };
            for (int p = 0; p < 3; p++)
            {
                double[] col = new double[3];
                col[p] = 1;
                double y = toXyz[1, p];
                double sat = 1 + prim[p].Saturation / 200.0;
                for (int i = 0; i < 3; i++)
                {
                    col[i] = y + (col[i] - y) * sat;
                }
                double hue = prim[p].Hue / 400.0;
                col[hue >= 0 ? (p + 1) % 3 : (p + 2) % 3] += Math.Abs(hue);
                double lum = 1 + prim[p].Luminance / 200.0;
                for (int i = 0; i < 3; i++)
                {
                    m[i, p] = col[i] * lum;
                }
            }
            model.SetCms(m);
        }

        public override string ReadFirmware()
        {
            return Firmware;
        }

        public override bool WriteGammaToPQ(uint minMax, double gamma, double peak, double min)
        {
            double lo = minMax == 1 ? min : 0;
            model.SetHdrCurve(s => lo + (peak - lo) * Math.Pow(s, gamma));
            return true;
        }

        // eotf 0 restores the display's own curve; formula is a GammaFormulas value (BT.1886 or plain power).
        public override bool WriteGammaToHDR(uint eotf, double gamma, double peak, double min, uint formula, double adjust)
        {
            if (eotf == 0)
            {
                model.SetHdrCurve(null);
                return true;
            }
            double g = gamma * adjust;
            if (formula == (uint)GammaFormulas.BT1886_MINMAX || formula == (uint)GammaFormulas.BT1886_MINMAX_RATIO)
            {
                double lw = Math.Pow(peak, 1 / g), lb = Math.Pow(Math.Max(min, 0), 1 / g);
                double a = Math.Pow(lw - lb, g), b = lb / (lw - lb);
                model.SetHdrCurve(s => a * Math.Pow(Math.Max(s + b, 0), g));
            }
            else
            {
                model.SetHdrCurve(s => min + (peak - min) * Math.Pow(s, g));
            }
            return true;
        }

        // Sets the backlight so full white gives max cd/m2 (the panel's limit caps it).
        public override bool SetAbsoluteBrightness(int min, int mid, int max)
        {
            if (max <= 0 || max > model.PeakNits)
            {
                return false;
            }
            GetControl(BacklightKey).Value = 100.0 * max / model.PeakNits;
            return true;
        }

        // Readings sent to the panel ("R G B X Y Z", stimulus 0..1: CGT_DV, validation results): it calibrates itself toward its
        // own target (its first CGT command) with the colour engine, composing the engine's LUT with the cube the readings went through.
        public override bool ReceiveMeasurements(RunType runType, double[][] points)
        {
            string mdff = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "SimDisplay_received.mdff");
            string lut = System.IO.Path.ChangeExtension(mdff, CGTCommands[0].Format);
            var engine = new CalWinCOM.CalColorLibCOM();
            CalWinCOM.CalColorLibCOM.WriteMDFF(mdff, points, 1);
            if (!engine.SetCGTCommand(CGTCommands[0].Command) || !engine.ExecuteCGT(mdff, lut))
            {
                return false;
            }
            var fix = new CubeLUT_Control(2);
            fix.LoadFromFile(lut);
            double[] nodes = new double[fix.Nodes.Length];
            for (int n = 0; n < nodes.Length; n += 3)
            {
                double[] v = Cube_LUT.Apply(new[] { fix.Nodes[n], fix.Nodes[n + 1], fix.Nodes[n + 2] });
                Array.Copy(v, 0, nodes, n, 3);
            }
            Cube_LUT.SetNodes(fix.Size, nodes, lut);
            Write3DLUT();
            return true;
        }

        double[][] Sample(GrayscaleLUT lut)
        {
            if (lut.LUT.Count < 2)
            {
                return null;
            }
            return Enumerable.Range(0, 3).Select(c => Enumerable.Range(0, 256).Select(i => lut.Map(c, i / 255.0)).ToArray()).ToArray();
        }
    }
}
