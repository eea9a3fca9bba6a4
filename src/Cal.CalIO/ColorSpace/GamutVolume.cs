using System;
using System.Collections.Generic;
using System.Linq;

namespace Cal.CalIO.ColorSpace
{
    // A colour volume in CIELAB with its tessellated surface: a measured cube shell or a target gamut calculated from its
    // primaries, white and gamma. Calculated target volumes are kept in CalculatedGamutVolumes for reuse.
    public class GamutVolume
    {
        public static readonly string EmptyGamut = "Empty Gamut";
        private const int CalculatedGridSize = 17;

        private static readonly List<GamutVolume> Calculated = new List<GamutVolume>();
        private string MatchKey;

        public GamutVolume(string gamutName, Tesselation tesselation)
        {
            this.GamutName = gamutName;
            this.Tesselation = tesselation ?? new Tesselation();
        }

        public string GamutName { get; private set; }
        public Tesselation Tesselation { get; private set; }

        public double Volume => Tesselation.Volume;

        public static GamutVolume Empty => new GamutVolume(EmptyGamut, new Tesselation());

        public static IEnumerable<GamutVolume> CalculatedGamutVolumes
        {
            get
            {
                lock (Calculated)
                    return Calculated.ToList();
            }
        }

        /// <summary>
        /// The volume of a measured RGB cube shell: nodeXYZ(r, g, b) is the reading of grid node r, g, b (0..gridSize-1,
        /// only surface nodes are asked); L*a*b* is taken relative to the white reading.
        /// </summary>
        public static GamutVolume FromCubeShell(string gamutName, int gridSize, Func<int, int, int, XYZ> nodeXYZ, XYZ white)
        {
            var tess = Tesselation.FromCubeShell(gridSize, (r, g, b) =>
            {
                var xyz = nodeXYZ(r, g, b);
                if (xyz == null)
                    return null;
                double L, a, bb;
                Formulas.XYZ_to_Lab(xyz.X, xyz.Y, xyz.Z, white.X, white.Y, white.Z, out L, out a, out bb);
                return new[] { L, a, bb };
            });
            return new GamutVolume(gamutName, tess);
        }

        /// <summary>The volume a display exactly on this target would have, sampled through its gamma (relative, black 0).</summary>
        public static GamutVolume Calculate(CalGamut gamut, IGammaFormula formula)
        {
            var m = gamut.RGB_to_XYZ;
            var w = Formulas.WhiteXYZ(gamut.White.x, gamut.White.y);
            var n = CalculatedGridSize;
            var levels = new double[n];
            for (int i = 0; i < n; i++)
            {
                double v = (double)i / (n - 1);
                levels[i] = formula != null ? formula.GetTargetY(v, 1.0, 0.0) : Math.Pow(v, 2.2);
            }
            var tess = Tesselation.FromCubeShell(n, (r, g, b) =>
            {
                var xyz = Formulas.Multiply(m, new[] { levels[r], levels[g], levels[b] });
                double L, a, bb;
                Formulas.XYZ_to_Lab(xyz[0], xyz[1], xyz[2], w[0], w[1], w[2], out L, out a, out bb);
                return new[] { L, a, bb };
            });
            return new GamutVolume(gamut.GamutName, tess) { MatchKey = Key(gamut, formula) };
        }

        /// <summary>True when this was calculated for the same coordinates and gamma formula.</summary>
        public bool IsMatch(CalGamut gamut, IGammaFormula formula)
        {
            return gamut != null && MatchKey != null && MatchKey == Key(gamut, formula);
        }

        /// <summary>Calculates the target volume of a gamut and gamma and keeps it in CalculatedGamutVolumes.</summary>
        public static GamutVolume AddGamutVolumesFromCalmanCalcs(CalGamut gamut, IGammaFormula formula)
        {
            if (gamut == null)
                return null;
            var volume = Calculate(gamut, formula);
            lock (Calculated)
            {
                Calculated.RemoveAll(v => v.MatchKey == volume.MatchKey);
                Calculated.Add(volume);
            }
            return volume;
        }

        private static string Key(CalGamut g, IGammaFormula formula)
        {
            string f = formula == null ? "none" : formula.Formula + (formula is IGammaExponent e ? e.Gamma.ToString("0.####") : "");
            return string.Join(";", new[] { g.Red, g.Green, g.Blue, g.White }.Select(p => p.x.ToString("0.#####") + "," + p.y.ToString("0.#####"))) + ";" + f;
        }

        public override string ToString()
        {
            return GamutName;
        }
    }
}
