using System;
using System.Collections.Generic;
using System.Linq;
using CalAppPlatform;

namespace Cal.CalIO
{
    // A display driver object (DisplayHardwareResponse.Display): controls, 1D/3D LUTs, CMS, ICC, point sets, wall layout.
    public abstract class DisplayDevice : HardwareDevice
    {
        readonly List<DynamicControl> controls = new List<DynamicControl>();
        readonly List<DatapointSetDescription> pointSets = new List<DatapointSetDescription>();
        DatapointSetDescription dataPoints;
        // The 3D LUT size of the hardware: a loaded LUT of another size is replaced by an identity of this size on reset.
        readonly int nativeCubeSize;

        protected DisplayDevice(CMS_ControlTypes cmsType, int cubeSize)
        {
            ActiveGrayscaleLUT = new GrayscaleLUT();
            Pre1DLUT = new GrayscaleLUT();
            nativeCubeSize = cubeSize;
            Cube_LUT = new CubeLUT_Control(cubeSize);
            CMS = new CMS_Controls(cmsType);
            Pattern3DLUT = new PatternAdaptive3D_Spline(cubeSize);
            WallSegments = new List<DisplayWallSegment>();
            CGTCommands = new CGTCommand[0];
            ActiveGrayscaleLUT.PointChanged += (s, e) => Write1DLUT();
            Pre1DLUT.PointChanged += (s, e) => Write1DLUT();
            foreach (CMS_ColorControl c in CMS.All)
            {
                c.PropertyChanged += (s, e) => WriteCMS();
            }
        }

        #region State

        public IEnumerable<DynamicControl> Controls { get { return controls; } }
        public GrayscaleLUT ActiveGrayscaleLUT { get; private set; }
        // The 1D LUT in front of the 3D LUT.
        public GrayscaleLUT Pre1DLUT { get; private set; }
        public CubeLUT_Control Cube_LUT { get; private set; }
        public CMS_Controls CMS { get; private set; }
        public PatternAdaptive3D_Spline Pattern3DLUT { get; private set; }
        public bool IsVirtualLutEnabled { get; set; }
        public List<DisplayWallSegment> WallSegments { get; private set; }
        public int WallCols { get; protected set; }
        public int WallRows { get; protected set; }
        public ushort MemoryID { get; set; }
        public string MemoryName { get; set; } = "";
        public byte[] IccProfile { get; protected set; }
        public CGTCommand[] CGTCommands { get; protected set; }
        public string LuminanceKey { get; protected set; }
        public bool IsVideo { get; set; }
        public bool CubeSetup_ForceLegacy { get; set; }
        // Debug hook (the DebugHook shell action): log each pattern the source has shown (IOSteps.Show).
        public bool CGT { get; set; }
        public int ColorAdjustmentPoint { get; protected set; }

        public IEnumerable<DatapointSetDescription> DataPointsAvailable { get { return pointSets; } }

        public DatapointSetDescription DataPoints
        {
            get { return dataPoints; }
            set
            {
                if (value != null && value != dataPoints)
                {
                    dataPoints = value;
                    ActiveGrayscaleLUT.SetPoints(value.RGB_Points.Length > 0 ? value.RGB_Points :
                        Enumerable.Range(0, 256).Where(i => value.DataPoint_8Bit_BitArray[i]).Select(i => new LUT_Point_XML(i)), LutOutputMax);
                    Write1DLUT();
                    OnPropertyChanged("DataPoints");
                }
            }
        }

        // Top of the LUT output scale (e.g. 1023 for a 10-bit LUT).
        public abstract double LutOutputMax { get; }

        #endregion

        #region Controls

        protected DynamicControl AddControl(string key, string name, DisplayControlTypes type, double min, double max, double def)
        {
            DynamicControl c = new DynamicControl(key, name, type, min, max, def, (ctl, v) => WriteControl(ctl, v));
            controls.Add(c);
            return c;
        }

        protected void AddPointSet(DatapointSetDescription set)
        {
            pointSets.Add(set);
        }

        public DynamicControl GetControl(string key)
        {
            return controls.FirstOrDefault(c => c.Key == key);
        }

        public double GetControlValue(string key)
        {
            DynamicControl c = GetControl(key);
            if (c == null)
            {
                throw new HardwareException(Errors.HW_PIC_CONTROL_NAME_ERROR, "No display control " + key);
            }
            return c.Value;
        }

        public string GetControlTextValue(string key)
        {
            DynamicControl c = GetControl(key);
            if (c == null)
            {
                throw new HardwareException(Errors.HW_PIC_CONTROL_NAME_ERROR, "No display control " + key);
            }
            return c.Type == DisplayControlTypes.TextControl ? c.TextValue : c.Value.ToString();
        }

        public bool UpdatePointAlignmentCollection(DatapointSetDescription set)
        {
            if (set == null || string.IsNullOrEmpty(set.Key))
            {
                return false;
            }
            pointSets.RemoveAll(p => p.Key == set.Key && p.SupportedRanges == set.SupportedRanges);
            pointSets.Add(set);
            OnPropertyChanged("DataPointsAvailable");
            return true;
        }

        #endregion

        #region Device writes

        protected abstract void WriteControl(DynamicControl control, double value);
        // Applies the current 1D LUTs, 3D LUT and CMS to the device.
        public abstract void Write1DLUT();
        public abstract void Write3DLUT();
        public abstract void WriteCMS();
        public abstract string ReadFirmware();
        public abstract bool WriteGammaToPQ(uint minMax, double gamma, double peak, double min);
        public abstract bool WriteGammaToHDR(uint eotf, double gamma, double peak, double min, uint formula, double adjust);
        public abstract bool SetAbsoluteBrightness(int min, int mid, int max);

        public virtual bool SetColorAdjustmentPoint(int point)
        {
            ColorAdjustmentPoint = point;
            OnPropertyChanged("ColorAdjustmentPoint");
            return true;
        }

        // Measured points (stimulus R, G, B 0..1 and X, Y, Z) for displays that calibrate themselves; false if the display does not.
        public virtual bool ReceiveMeasurements(RunType runType, double[][] points)
        {
            return false;
        }

        // Whether the display takes an ICC profile (CreateICC_Settings checks it before profiling).
        public virtual bool SupportsICC { get { return true; } }

        public virtual bool WriteICC(byte[] profile)
        {
            IccProfile = profile;
            OnPropertyChanged("IccProfile");
            return true;
        }

        // Writes everything pending and marks it committed.
        public virtual bool Commit()
        {
            Write1DLUT();
            Write3DLUT();
            WriteCMS();
            ActiveGrayscaleLUT.MarkWritten();
            Pre1DLUT.MarkWritten();
            foreach (DynamicControl c in controls)
            {
                c.Commit();
            }
            return true;
        }

        public bool Reset1D()
        {
            ActiveGrayscaleLUT.ResetToDefault();
            Write1DLUT();
            return true;
        }

        public bool ResetPre1D()
        {
            Pre1DLUT.ResetToDefault();
            Write1DLUT();
            return true;
        }

        public bool Reset3D()
        {
            Cube_LUT.Reset(nativeCubeSize);
            Write3DLUT();
            return true;
        }

        public bool ResetCMS()
        {
            CMS.Reset();
            WriteCMS();
            return true;
        }

        public bool ResetICC()
        {
            return WriteICC(null);
        }

        // Lays the wall out as cols x rows panels, row by row, each numbered as ResetWall numbers them.
        public void SetWall(int cols, int rows)
        {
            WallCols = cols;
            WallRows = rows;
            WallSegments.Clear();
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    WallSegments.Add(new DisplayWallSegment(c, r, WallSegments.Count));
                }
            }
            OnPropertyChanged("WallCols");
            OnPropertyChanged("WallRows");
            OnPropertyChanged("WallSegments");
        }

        public virtual bool ResetWall()
        {
            for (int i = 0; i < WallSegments.Count; i++)
            {
                WallSegments[i].MonitorID = new DisplayWallSegment.WallMonitorID(i);
            }
            OnPropertyChanged("WallSegments");
            return true;
        }

        public virtual bool ResetFull()
        {
            foreach (DynamicControl c in controls.Where(c => !c.IsReadOnly && c.Type != DisplayControlTypes.TextControl))
            {
                c.Value = c.DefaultValue;
            }
            Reset1D();
            ResetPre1D();
            Reset3D();
            ResetCMS();
            ResetICC();
            return Commit();
        }

        #endregion
    }
}
