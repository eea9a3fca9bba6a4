using System;
using System.Globalization;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Camera of the 3D CIE chart: fixed where the user left it, or aimed automatically at the target or the
    /// measured points, from an azimuth, an elevation (degrees) and a distance.
    /// </summary>
    public class Gamut_3D_CameraProperty : PropertiesControlVM
    {
        const string LOCATION_KEY = "Gamut3D_CameraLocation";
        const string AZIMUTH_KEY = "Gamut3D_CameraAzimuth";
        const string ELEVATION_KEY = "Gamut3D_CameraElevation";
        const string DISTANCE_KEY = "Gamut3D_CameraDistance";

        private CameraLocationType _LocationType = CameraLocationType.Auto_Target;
        private double _Azimuth = 45;
        private double _Elevation = 30;
        private double _Distance = 3;

        public Gamut_3D_CameraProperty(CIE_3D_ChartWindow window, CIE_3D_ChartVM chartVM)
        {
            ChartWindow = window;
            ChartVM = chartVM;
        }

        public CIE_3D_ChartWindow ChartWindow { get; private set; }

        public CIE_3D_ChartVM ChartVM { get; private set; }

        public CameraLocationType LocationType
        {
            get { return _LocationType; }
            set { Set(ref _LocationType, value, "LocationType"); }
        }

        public double Azimuth
        {
            get { return _Azimuth; }
            set { Set(ref _Azimuth, ((value % 360) + 360) % 360, "Azimuth"); }
        }

        public double Elevation
        {
            get { return _Elevation; }
            set { Set(ref _Elevation, Math.Max(-90, Math.Min(90, value)), "Elevation"); }
        }

        public double Distance
        {
            get { return _Distance; }
            set { Set(ref _Distance, Math.Max(0.01, value), "Distance"); }
        }

        private void Set<T>(ref T field, T value, string name)
        {
            if (!Equals(field, value))
            {
                field = value;
                OnPropertyChanged(name);
            }
        }

        public override void RestoreData(ChildWindowSaved restoreData)
        {
            if (restoreData == null)
            {
                return;
            }
            ChildWindowSavedProperty prop;
            if (restoreData.Properties.TryFindNode(LOCATION_KEY, out prop) && Enum.TryParse(prop.Value, out CameraLocationType location))
            {
                LocationType = location;
            }
            Azimuth = ReadDouble(restoreData, AZIMUTH_KEY, Azimuth);
            Elevation = ReadDouble(restoreData, ELEVATION_KEY, Elevation);
            Distance = ReadDouble(restoreData, DISTANCE_KEY, Distance);
        }

        private static double ReadDouble(ChildWindowSaved restoreData, string key, double current)
        {
            ChildWindowSavedProperty prop;
            return restoreData.Properties.TryFindNode(key, out prop) && double.TryParse(prop.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : current;
        }

        public override void SaveData(ChildWindowSaved saveData)
        {
            saveData.Properties.Add(new ChildWindowSavedProperty(LOCATION_KEY, LocationType.ToString()));
            saveData.Properties.Add(new ChildWindowSavedProperty(AZIMUTH_KEY, Azimuth.ToString("R", CultureInfo.InvariantCulture)));
            saveData.Properties.Add(new ChildWindowSavedProperty(ELEVATION_KEY, Elevation.ToString("R", CultureInfo.InvariantCulture)));
            saveData.Properties.Add(new ChildWindowSavedProperty(DISTANCE_KEY, Distance.ToString("R", CultureInfo.InvariantCulture)));
        }

        protected override void DisposeManaged()
        {
            ChartWindow = null;
            ChartVM = null;
            base.DisposeManaged();
        }
    }
}
