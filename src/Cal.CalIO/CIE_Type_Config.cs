namespace Cal.CalIO
{
    // The axes of the 3-D colour chart: which colour space its X, Y and Z show. One shared instance per space.
    public class CIE_Type_Config
    {
        private CIE_Type_Config(CIEtypes_3D type)
        {
            this.ConfigType = type;
        }

        public CIEtypes_3D ConfigType { get; private set; }

        public static readonly CIE_Type_Config xy_Config = new CIE_Type_Config(CIEtypes_3D.XY);
        public static readonly CIE_Type_Config uv_Config = new CIE_Type_Config(CIEtypes_3D.UV);
        public static readonly CIE_Type_Config Lab_Config = new CIE_Type_Config(CIEtypes_3D.Lab);
        public static readonly CIE_Type_Config LUV_Config = new CIE_Type_Config(CIEtypes_3D.LUV);
        public static readonly CIE_Type_Config XYZ_Config = new CIE_Type_Config(CIEtypes_3D.XYZ);
        public static readonly CIE_Type_Config RGB_Linear_Config = new CIE_Type_Config(CIEtypes_3D.RGB_Linear);
        public static readonly CIE_Type_Config RGB_Stimulus_Config = new CIE_Type_Config(CIEtypes_3D.RGB_Stimulus);

        public override string ToString()
        {
            return ConfigType.ToString();
        }
    }
}
