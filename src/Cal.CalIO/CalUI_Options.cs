using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Cal.CalIO
{
    // User-interface options of a context (popups, uniformity read order, dE formula, ICC profile kind).
    public class CalUI_Options : INotifyPropertyChanged
    {
        private bool _Popups = true;
        private bool _DisplayWhiteOnStart;
        private UniformityReadDirections _UniformityReadDirection = UniformityReadDirections.Rows;
        private DeltaEFormulas _DeltaEFormula = DeltaEFormulas.dE2000;
        private ICC_Versions _ICC_Version = ICC_Versions.VERSION_2_1;
        private ICC_Types _ICC_Type = ICC_Types.TABLE; // the profile CREATE_ICC makes unless its matrix flag is set

        public event PropertyChangedEventHandler PropertyChanged;

        public bool Popups { get { return _Popups; } set { Set(ref _Popups, value); } }
        public bool DisplayWhiteOnStart { get { return _DisplayWhiteOnStart; } set { Set(ref _DisplayWhiteOnStart, value); } }
        public UniformityReadDirections UniformityReadDirection { get { return _UniformityReadDirection; } set { Set(ref _UniformityReadDirection, value); } }
        public DeltaEFormulas DeltaEFormula { get { return _DeltaEFormula; } set { Set(ref _DeltaEFormula, value); } }
        public ICC_Versions ICC_Version { get { return _ICC_Version; } set { Set(ref _ICC_Version, value); } }
        public ICC_Types ICC_Type { get { return _ICC_Type; } set { Set(ref _ICC_Type, value); } }

        // Sets a property from its text form (enum name, bool, number); false when the name or value is not known.
        public bool TrySetProperty(string propertyName, string value)
        {
            return BaseOptions.TrySetByName(this, propertyName, value);
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (Equals(field, value))
            {
                return;
            }
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
