namespace Cal.CalIO
{
    // Order in which the uniformity grid is read: row after row, or column after column.
    public enum UniformityReadDirections
    {
        Rows,
        Columns,
        Row = Rows,
        Col = Columns
    }

    // How uniformity is measured: with the meter on the screen, or with a lux meter.
    public enum UniformityRunTypes
    {
        Metered,
        LuxmeterMetered
    }
}
