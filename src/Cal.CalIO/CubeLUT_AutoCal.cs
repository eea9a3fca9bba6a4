using System;
using System.Linq;

namespace Cal.CalIO
{
    // Legacy (non-CGT) 3D LUT auto-cal: with the display's 3D LUT reset, measures black and the red, green and blue ramps
    // (a matrix/shaper model of the display), then fills every LUT node with the drive that shows the target colour space's
    // colour for it (target primaries, white and gamma formula), the target white scaled to the most the display can show.
    public class CubeLUT_AutoCal : CalContextCommand
    {
        const int RampSteps = 17;

        readonly DisplayHardwareResponse display;
        readonly IOptions options;

        public CubeLUT_AutoCal(DisplayHardwareResponse display, IOptions options)
        {
            this.display = display;
            this.options = options;
        }

        protected internal override void Execute(CalContext context)
        {
            DisplayHardwareResponse disp = display ?? context.DisplayResponse;
            IOptions opt = options ?? context.Options;
            if (disp == null)
            {
                throw new InvalidOperationException("No display to write a 3D LUT to.");
            }
            lock (IOManager.Instance.HardwareLock)
            {
                disp.Display.Reset3D();
            }
            double[] black = IOSteps.ShowAndReadXYZ(context, 0, 0, 0);
            double[][][] ramps = new double[3][][];
            for (int c = 0; c < 3; c++)
            {
                ramps[c] = new double[RampSteps][];
                ramps[c][0] = black;
                for (int i = 1; i < RampSteps && !context.IOCancled; i++)
                {
                    double[] rgb = new double[3];
                    rgb[c] = i / (double)(RampSteps - 1);
                    ramps[c][i] = IOSteps.ShowAndReadXYZ(context, rgb[0], rgb[1], rgb[2]);
                }
            }
            IOSteps.ShowBlack(context);
            if (context.IOCancled)
            {
                return;
            }

            // Display model: XYZ = black + Native * (t_r(r), t_g(g), t_b(b)); each t_c from the channel's ramp, on the XYZ
            // component its primary is largest in.
            double[][] full = ramps.Select(r => r[RampSteps - 1].Select((v, k) => v - black[k]).ToArray()).ToArray();
            double[,] toNative = Matrix3.Invert(Matrix3.FromColumns(full[0], full[1], full[2]));
            double[][] trc = new double[3][];
            for (int c = 0; c < 3; c++)
            {
                int k = Array.IndexOf(full[c], full[c].Max());
                trc[c] = ramps[c].Select(x => (x[k] - black[k]) / full[c][k]).ToArray();
                for (int i = 1; i < RampSteps; i++)
                {
                    trc[c][i] = Math.Max(trc[c][i], trc[c][i - 1]);
                }
            }

            double[,] target = opt.GamutCoordinates.RGB_to_XYZ;
            double scale = 1 / Matrix3.Multiply(toNative, Matrix3.Multiply(target, new[] { 1.0, 1, 1 })).Max();
            double blackY = black[1], whiteY = black[1] + scale;
            IGammaFormula gamma = opt.GammaController;
            int n = disp.Cube_LUT.Size;
            double[] eotf = Enumerable.Range(0, n).Select(i => (gamma.GetTargetY(i / (double)(n - 1), whiteY, blackY) - blackY) / scale).ToArray();
            double[] nodes = new double[n * n * n * 3];
            for (int b = 0; b < n; b++)
                for (int g = 0; g < n; g++)
                    for (int r = 0; r < n; r++)
                    {
                        double[] xyz = Matrix3.Multiply(target, new[] { eotf[r], eotf[g], eotf[b] });
                        double[] lin = Matrix3.Multiply(toNative, xyz.Select(v => v * scale).ToArray());
                        int idx = ((b * n + g) * n + r) * 3;
                        for (int c = 0; c < 3; c++)
                        {
                            nodes[idx + c] = Drive(trc[c], lin[c]);
                        }
                    }
            lock (IOManager.Instance.HardwareLock)
            {
                disp.Cube_LUT.SetNodes(n, nodes, "AutoCal");
                disp.Display.Write3DLUT();
            }
        }

        // The drive (0..1) whose measured channel output is the linear value, between the ramp steps.
        static double Drive(double[] trc, double linear)
        {
            double v = Math.Max(trc[0], Math.Min(trc[trc.Length - 1], linear));
            for (int i = 0; i < trc.Length - 1; i++)
            {
                if (v <= trc[i + 1] && trc[i + 1] > trc[i])
                {
                    return (i + (v - trc[i]) / (trc[i + 1] - trc[i])) / (trc.Length - 1);
                }
            }
            return 1;
        }
    }
}
