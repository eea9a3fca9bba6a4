namespace Cal.CalIO
{
    // The colour space a cube volume is exported in (DATASET.EXPORT_CUBE_VOL_*).
    public enum ColorspaceLUT_LookUpSpace { XYZ, Lab, ICtCp }
}
