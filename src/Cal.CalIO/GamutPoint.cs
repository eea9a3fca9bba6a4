using System;
using System.ComponentModel;

namespace Cal.CalIO
{
    // One corner of a gamut target (a primary or the white): chromaticity x y and relative luminance Yn.
    public class GamutPoint : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public GamutPoint()
        {
        }

        public GamutPoint(double x, double y, double Yn = 1.0)
        {
            this._x = x;
            this._y = y;
            this._Yn = Yn;
        }

        private double _x;
        public double x
        {
            get { return _x; }
            set { Set(ref _x, value, "x", true); }
        }

        private double _y;
        public double y
        {
            get { return _y; }
            set { Set(ref _y, value, "y", true); }
        }

        private double _Yn = 1.0;
        public double Yn
        {
            get { return _Yn; }
            set { Set(ref _Yn, value, "Yn", false); }
        }

        private WhitePointTargets _WhitePointType = WhitePointTargets.Custom;
        /// <summary>A named white point; setting one moves x y onto it.</summary>
        public WhitePointTargets WhitePointType
        {
            get { return _WhitePointType; }
            set
            {
                PointD xy;
                if (TryGetWhitePoint(value, out xy))
                {
                    _x = xy.X;
                    _y = xy.Y;
                    OnPropertyChanged("x");
                    OnPropertyChanged("y");
                }
                if (_WhitePointType != value)
                {
                    _WhitePointType = value;
                    OnPropertyChanged("WhitePointType");
                }
            }
        }

        public PointD XY
        {
            get { return new PointD(_x, _y); }
        }

        /// <summary>CIE 1931 chromaticity of a named white (CIE daylight series, DCI-P3 theatre white).</summary>
        public static bool TryGetWhitePoint(WhitePointTargets target, out PointD xy)
        {
            switch (target)
            {
                case WhitePointTargets.D50: xy = new PointD(0.3457, 0.3585); return true;
                case WhitePointTargets.D55: xy = new PointD(0.3324, 0.3474); return true;
                case WhitePointTargets.D65: xy = new PointD(0.3127, 0.3290); return true;
                case WhitePointTargets.D75: xy = new PointD(0.2990, 0.3149); return true;
                case WhitePointTargets.D93: xy = new PointD(0.2831, 0.2971); return true;
                case WhitePointTargets.DCI: xy = new PointD(0.3140, 0.3510); return true;
                default: xy = new PointD(); return false;
            }
        }

        private void Set(ref double field, double value, string name, bool chromaticity)
        {
            if (field == value)
                return;
            field = value;
            OnPropertyChanged(name);
            PointD named;
            if (chromaticity && _WhitePointType != WhitePointTargets.Custom && TryGetWhitePoint(_WhitePointType, out named)
                && (Math.Abs(named.X - _x) > 1e-6 || Math.Abs(named.Y - _y) > 1e-6))
            {
                _WhitePointType = WhitePointTargets.Custom;
                OnPropertyChanged("WhitePointType");
            }
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public override string ToString()
        {
            return $"x {_x:0.0000} y {_y:0.0000} Yn {_Yn:0.0000}";
        }
    }
}
