namespace Cal.CalIO
{
    // A data set made of several runs (one per colour); CurrentRunIndex picks the run shown and measured.
    public interface IMultiRunDataSet
    {
        int CurrentRunIndex { get; set; }
        int RunCount { get; }
    }
}
