namespace CalBinding
{
    /// <summary>
    /// Describes where a dependency property takes its value from: a dotted property path ("A.B[0].C") read from Source,
    /// optionally passed through a converter. Given to SimpleDependencyObject.SetBinding / BindingOperations.SetBinding.
    /// </summary>
    public class Binding
    {
        public Binding()
        {
        }

        public Binding(string path)
        {
            Path = path;
        }

        public Binding(string path, object source) : this(path)
        {
            Source = source;
        }

        public string Path { get; set; }

        public object Source { get; set; }

        public ISimpleValueConverter Converter { get; set; }

        public object ConverterParameter { get; set; }
    }
}
