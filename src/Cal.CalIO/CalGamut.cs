using System;
using System.ComponentModel;

namespace Cal.CalIO
{
    // A gamut target: red, green and blue primaries and the white point (x y, relative Yn), with the gamma it is used with.
    public class CalGamut : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A gamut named gamutName. A standard name (Rec709, sRGB, DCI_P3, P3_D65, BT2020) starts on its coordinates;
        /// restoreFrom, when given, sets everything from a saved gamut. A temporary gamut is a scratch calculation.
        /// </summary>
        public CalGamut(string gamutName, bool isCustom, bool isEditable, XML_CalGamut restoreFrom, bool isTemporary)
        {
            this.IsCustom = isCustom;
            this.IsEditable = isEditable;
            this.IsTemporary = isTemporary;
            this.White = new GamutPoint();
            this.Red = new GamutPoint();
            this.Green = new GamutPoint();
            this.Blue = new GamutPoint();
            this.White.PropertyChanged += Point_PropertyChanged;
            this.Red.PropertyChanged += Point_PropertyChanged;
            this.Green.PropertyChanged += Point_PropertyChanged;
            this.Blue.PropertyChanged += Point_PropertyChanged;
            this._GamutName = gamutName;
            if (restoreFrom != null)
                RestoreXML(restoreFrom);
            else
                SetStandard(gamutName);
        }

        private void Point_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(sender == White ? "White" : sender == Red ? "Red" : sender == Green ? "Green" : "Blue");
        }

        public bool IsCustom { get; private set; }
        public bool IsEditable { get; private set; }
        public bool IsTemporary { get; private set; }

        private string _GamutName;
        public string GamutName
        {
            get { return _GamutName; }
            set
            {
                if (_GamutName != value)
                {
                    _GamutName = value;
                    OnPropertyChanged("GamutName");
                }
            }
        }

        public GamutPoint White { get; private set; }
        public GamutPoint Red { get; private set; }
        public GamutPoint Green { get; private set; }
        public GamutPoint Blue { get; private set; }

        /// <summary>When set, ProcessGamutUpdate computes the primaries' Yn from the chromaticities.</summary>
        public bool CalculateYn { get; set; }

        private GammaFormulas _GammaFormula = GammaFormulas.StdGamma;
        public GammaFormulas GammaFormula
        {
            get { return _GammaFormula; }
            set
            {
                if (_GammaFormula != value)
                {
                    _GammaFormula = value;
                    OnPropertyChanged("GammaFormula");
                }
            }
        }

        private double _GammaExp = 2.2;
        public double GammaExp
        {
            get { return _GammaExp; }
            set
            {
                if (_GammaExp != value)
                {
                    _GammaExp = value;
                    OnPropertyChanged("GammaExp");
                }
            }
        }

        private double[] _CustomGammaData;
        public double[] CustomGammaData
        {
            get { return _CustomGammaData; }
            set
            {
                _CustomGammaData = value;
                OnPropertyChanged("CustomGammaData");
            }
        }

        /// <summary>Linear RGB to XYZ of these primaries and white (white Y = 1).</summary>
        public double[,] RGB_to_XYZ
        {
            get { return Formulas.RGB_to_XYZ_Matrix(Red.x, Red.y, Green.x, Green.y, Blue.x, Blue.y, White.x, White.y); }
        }

        /// <summary>XYZ (white Y = 1) to linear RGB of these primaries and white.</summary>
        public double[,] XYZ_to_RGB
        {
            get { return Formulas.Invert(RGB_to_XYZ); }
        }

        /// <summary>Applies a change of the coordinates: computes Yn of the primaries (white = 1) when CalculateYn is set.</summary>
        public void ProcessGamutUpdate()
        {
            if (CalculateYn)
            {
                var m = RGB_to_XYZ;
                Red.Yn = m[1, 0];
                Green.Yn = m[1, 1];
                Blue.Yn = m[1, 2];
                White.Yn = 1.0;
            }
            OnPropertyChanged("Gamut");
        }

        /// <summary>Sets the coordinates of a standard gamut; false for an unknown name.</summary>
        public bool SetStandard(string name)
        {
            double[] p;
            switch ((name ?? "").Replace(".", "").Replace(" ", "").Replace("-", "_").ToUpperInvariant())
            {
                case "REC709": case "BT709": case "SRGB": case "HDTV": p = new[] { 0.64, 0.33, 0.30, 0.60, 0.15, 0.06, 0.3127, 0.3290 }; break;
                case "DCI_P3": case "DCIP3": p = new[] { 0.680, 0.320, 0.265, 0.690, 0.150, 0.060, 0.3140, 0.3510 }; break;
                case "P3_D65": case "DISPLAYP3": p = new[] { 0.680, 0.320, 0.265, 0.690, 0.150, 0.060, 0.3127, 0.3290 }; break;
                case "REC2020": case "BT2020": case "UHDTV": p = new[] { 0.708, 0.292, 0.170, 0.797, 0.131, 0.046, 0.3127, 0.3290 }; break;
                default: return false;
            }
            Red.x = p[0]; Red.y = p[1];
            Green.x = p[2]; Green.y = p[3];
            Blue.x = p[4]; Blue.y = p[5];
            White.x = p[6]; White.y = p[7];
            White.WhitePointType = p[7] == 0.3510 ? WhitePointTargets.DCI : WhitePointTargets.D65;
            bool calc = CalculateYn;
            CalculateYn = true;
            ProcessGamutUpdate();
            CalculateYn = calc;
            return true;
        }

        public XML_CalGamut GetXML()
        {
            return new XML_CalGamut(this);
        }

        public void RestoreXML(XML_CalGamut xml)
        {
            GamutName = xml.Name;
            IsCustom = xml.IsCustom;
            Restore(Red, xml.Red);
            Restore(Green, xml.Green);
            Restore(Blue, xml.Blue);
            Restore(White, xml.White);
            White.WhitePointType = xml.WhitePointType;
            GammaFormula = xml.GammaFormula;
            GammaExp = xml.GammaExp;
            CustomGammaData = xml.CustomGammaData;
        }

        private static void Restore(GamutPoint point, double[] values)
        {
            if (values == null || values.Length < 2)
                return;
            point.x = values[0];
            point.y = values[1];
            if (values.Length > 2)
                point.Yn = values[2];
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public override string ToString()
        {
            return GamutName;
        }
    }
}
