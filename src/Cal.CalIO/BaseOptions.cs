using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Cal.CalIO
{
    // Options with a value store: a value set here is held here, any other is read from the parent options (if any).
    public abstract class BaseOptions : IOptionsForIO
    {
        #region Static

        // Application preferences (the application assigns them at start).
        public static IUI_OptionsSource UI_OptionsSource { get; set; }

        public static readonly PropertyInfo SelectedGrayscaleLevelsProp = Prop(nameof(SelectedGrayscaleLevels));
        public static readonly PropertyInfo GamutLevelProp = Prop(nameof(GamutLevel));
        public static readonly PropertyInfo GamutBitProp = Prop(nameof(GamutBit));
        public static readonly PropertyInfo GamutUseNativeGammaProp = Prop(nameof(GamutUseNativeGamma));
        public static readonly PropertyInfo GamutCoordinatesProp = Prop(nameof(GamutCoordinates));
        public static readonly PropertyInfo GammaFormulaProp = Prop(nameof(GammaFormula));
        public static readonly PropertyInfo GammaProp = Prop(nameof(Gamma));
        public static readonly PropertyInfo CustomGammaProp = Prop(nameof(CustomGamma));
        public static readonly PropertyInfo UseMeasuredWhiteProp = Prop(nameof(UseMeasuredWhite));
        public static readonly PropertyInfo WhiteLevelTargetProp = Prop(nameof(WhiteLevelTarget));
        public static readonly PropertyInfo UseMeasuredBlackProp = Prop(nameof(UseMeasuredBlack));
        public static readonly PropertyInfo BlackLevelTargetProp = Prop(nameof(BlackLevelTarget));
        public static readonly PropertyInfo UniformityRowsProp = Prop(nameof(UniformityRows));
        public static readonly PropertyInfo UniformityColumnsProp = Prop(nameof(UniformityColumns));
        public static readonly PropertyInfo UniformityRunTypeProp = Prop(nameof(UniformityRunType));
        public static readonly PropertyInfo HistoryPointCountProp = Prop(nameof(HistoryPointCount));
        public static readonly PropertyInfo CGT_Patchset_CSVProp = Prop(nameof(CGT_Patchset_CSV));

        private static readonly ReadOnlyCollection<double> GamutLevels = new ReadOnlyCollection<double>(new double[] { 25, 50, 75, 100 });

        // Options that change the targets of the measured points.
        private static readonly HashSet<string> ColorSpaceProps = new HashSet<string>
        {
            nameof(Is8Bit), nameof(IsVideoLevels), nameof(GamutLevel), nameof(GamutUseNativeGamma), nameof(GamutCoordinates),
            nameof(GammaFormula), nameof(Gamma), nameof(CustomGamma), nameof(UseMeasuredWhite), nameof(WhiteLevelTarget),
            nameof(UseMeasuredBlack), nameof(BlackLevelTarget), nameof(AmbientOffset_Y)
        };

        // Computed properties that change with a stored one.
        private static readonly Dictionary<string, string[]> Dependents = new Dictionary<string, string[]>
        {
            { nameof(Is8Bit), new[] { nameof(AvailableGrayscaleLevels), nameof(SelectedGrayscaleLevels), nameof(WhiteLevel), nameof(GamutBit) } },
            { nameof(IsVideoLevels), new[] { nameof(AvailableGrayscaleLevels), nameof(SelectedGrayscaleLevels), nameof(WhiteLevel), nameof(GamutBit) } },
            { nameof(GamutLevel), new[] { nameof(GamutBit) } },
            { nameof(GammaFormula), new[] { nameof(GammaController) } },
            { nameof(Gamma), new[] { nameof(GammaController) } },
            { nameof(CustomGamma), new[] { nameof(GammaController) } },
            { nameof(GamutCoordinates), new[] { nameof(GamutWhitePoint_CCT) } },
        };

        private static PropertyInfo Prop(string name)
        {
            return typeof(BaseOptions).GetProperty(name);
        }

        #endregion

        protected readonly Dictionary<string, object> LocalValues = new Dictionary<string, object>();
        private IGammaFormula _GammaController;

        protected BaseOptions(BaseOptions parent, string name)
        {
            Parent = parent;
            Name = name;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangedEventHandler ColorSpacePropertyChanged;

        public string Name { get; protected set; }
        public BaseOptions Parent { get; private set; }

        #region Options

        public bool Is8Bit { get { return Get<bool>(); } set { Set(value); } }
        public bool IsVideoLevels { get { return Get<bool>(); } set { Set(value); } }

        public IEnumerable<CalLevels> AvailableGrayscaleLevels
        {
            get { return LevelsFor(Is8Bit, IsVideoLevels); }
        }

        // The stored levels, re-picked by family from the levels of the bit depth in use.
        public CalLevels SelectedGrayscaleLevels
        {
            get
            {
                var levels = Get<CalLevels>();
                if (levels != null && (levels.Is8Bit != Is8Bit || levels.IsVideoLevels != IsVideoLevels))
                {
                    levels = AvailableGrayscaleLevels.FirstOrDefault(l => l.LevelFamily.Key == levels.LevelFamily.Key) ?? levels;
                }
                return levels;
            }
            set { Set(value); }
        }

        public ReadOnlyCollection<double> AvailableGamutLevels { get { return GamutLevels; } }
        public double GamutLevel { get { return Get<double>(); } set { Set(value); } }

        // Code value of the gamut level for the bit depth in use.
        public int GamutBit
        {
            get { return Utility.GetBitFromPercent(GamutLevel, Is8Bit, IsVideoLevels); }
            set { GamutLevel = CalLevels.StimulusOfBit(value, Is8Bit, IsVideoLevels) * 100d; }
        }

        public bool GamutUseNativeGamma { get { return Get<bool>(); } set { Set(value); } }

        // Code value of 100% white.
        public int WhiteLevel { get { return Utility.GetBitFromPercent(100, Is8Bit, IsVideoLevels); } }

        public bool UseMeasuredWhite { get { return Get<bool>(); } set { Set(value); } }
        public double WhiteLevelTarget { get { return Get<double>(); } set { Set(value); } }
        public bool UseMeasuredBlack { get { return Get<bool>(); } set { Set(value); } }
        public double BlackLevelTarget { get { return Get<double>(); } set { Set(value); } }
        public double AmbientOffset_Y { get { return Get<double>(); } set { Set(value); } }

        public GammaFormulas GammaFormula { get { return Get<GammaFormulas>(); } set { Set(value); } }
        public double Gamma { get { return Get<double>(); } set { Set(value); } }
        public double[] CustomGamma { get { return Get<double[]>(); } set { Set(value); } }

        // The gamma formula object built from GammaFormula, Gamma and CustomGamma.
        public IGammaFormula GammaController
        {
            get
            {
                if (_GammaController == null)
                {
                    _GammaController = BuildGammaController();
                }
                return _GammaController;
            }
        }

        public CalGamut GamutCoordinates { get { return Get<CalGamut>(); } set { Set(value); } }
        public double GamutWhitePoint_CCT { get { return WhiteCCT(GamutCoordinates); } }

        public int UniformityRows { get { return Get<int>(); } set { Set(value); } }
        public int UniformityColumns { get { return Get<int>(); } set { Set(value); } }
        public UniformityRunTypes UniformityRunType { get { return Get<UniformityRunTypes>(); } set { Set(value); } }
        public int HistoryPointCount { get { return Get<int>(); } set { Set(value); } }
        public string CGT_Patchset_CSV { get { return Get<string>(); } set { Set(value); } }

        public virtual CalUI_Options UI_Options { get { return Parent.UI_Options; } }

        #endregion

        #region Store

        // The names a child may hold itself; the others are set on the parent.
        protected virtual bool HoldsLocally(string name)
        {
            return true;
        }

        protected T Get<T>([CallerMemberName] string name = null)
        {
            object value;
            if (LocalValues.TryGetValue(name, out value))
            {
                return (T)value;
            }
            return Parent != null ? Parent.Get<T>(name) : default(T);
        }

        protected void Set(object value, [CallerMemberName] string name = null)
        {
            if (!HoldsLocally(name) && Parent != null)
            {
                Parent.Set(value, name);
                return;
            }
            object old;
            if (LocalValues.TryGetValue(name, out old) && Equals(old, value))
            {
                return;
            }
            if (old is CalGamut oldGamut)
            {
                oldGamut.PropertyChanged -= Gamut_PropertyChanged;
            }
            if (value is CalGamut newGamut)
            {
                newGamut.PropertyChanged += Gamut_PropertyChanged;
            }
            LocalValues[name] = value;
            RaiseOptionChanged(name);
        }

        // Raises the change of an option and of what is computed from it.
        protected void RaiseOptionChanged(string name)
        {
            if (name == nameof(GammaFormula) || name == nameof(Gamma) || name == nameof(CustomGamma))
            {
                _GammaController = null;
            }
            OnPropertyChanged(name);
            string[] dependents;
            if (Dependents.TryGetValue(name, out dependents))
            {
                foreach (var d in dependents)
                {
                    OnPropertyChanged(d);
                }
            }
            if (ColorSpaceProps.Contains(name))
            {
                ColorSpacePropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

        // A parent's change reaches this options when the value is not held here.
        protected void ParentOptionChanged(string name)
        {
            if (!LocalValues.ContainsKey(name))
            {
                RaiseOptionChanged(name);
            }
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion

        #region Text form, serialisation

        // By option name, else by UI option name.
        public bool TrySetProperty(string propertyName, string value)
        {
            return TrySetByName(this, propertyName, value) || UI_Options.TrySetProperty(propertyName, value);
        }

        public void SetFromTargets(FullColorspaceTargets targets)
        {
            GamutCoordinates = targets.Gamut;
            GammaFormula = targets.Gamut.GammaFormula;
            Gamma = targets.Gamut.GammaExp;
            CustomGamma = targets.Gamut.CustomGammaData;
            WhiteLevelTarget = targets.MaxY;
            BlackLevelTarget = targets.MinY;
            UseMeasuredWhite = false;
            UseMeasuredBlack = false;
        }

        // The values held here, as text (the gamut as its XML form).
        public XML_Options_Data GetSerializedData()
        {
            var data = new XML_Options_Data { Name = Name };
            foreach (var pair in LocalValues.OrderBy(p => p.Key))
            {
                if (pair.Value is CalGamut gamut)
                {
                    data.Gamut = new XML_CalGamut(gamut);
                }
                else if (pair.Value != null)
                {
                    data.Values.Add(new XML_Option { Name = pair.Key, Value = ToText(pair.Value) });
                }
            }
            if (this is OptionsMaster)
            {
                data.UI_Options = new List<XML_Option>
                {
                    new XML_Option { Name = nameof(CalUI_Options.Popups), Value = UI_Options.Popups.ToString() },
                    new XML_Option { Name = nameof(CalUI_Options.DisplayWhiteOnStart), Value = UI_Options.DisplayWhiteOnStart.ToString() },
                    new XML_Option { Name = nameof(CalUI_Options.UniformityReadDirection), Value = UI_Options.UniformityReadDirection.ToString() },
                    new XML_Option { Name = nameof(CalUI_Options.DeltaEFormula), Value = UI_Options.DeltaEFormula.ToString() },
                    new XML_Option { Name = nameof(CalUI_Options.ICC_Version), Value = UI_Options.ICC_Version.ToString() },
                    new XML_Option { Name = nameof(CalUI_Options.ICC_Type), Value = UI_Options.ICC_Type.ToString() },
                };
            }
            return data;
        }

        public void RestoreSerializedData(XML_Options_Data data)
        {
            if (data == null)
            {
                return;
            }
            // bit depth first: the levels are read for it; values this options does not hold are not passed to the parent
            foreach (var option in data.Values.OrderBy(o => o.Name == nameof(Is8Bit) || o.Name == nameof(IsVideoLevels) ? 0 : 1))
            {
                if (HoldsLocally(option.Name))
                {
                    TrySetByName(this, option.Name, option.Value);
                }
            }
            if (data.Gamut != null && HoldsLocally(nameof(GamutCoordinates)))
            {
                GamutCoordinates = data.Gamut.ToCalGamut();
            }
            if (data.UI_Options != null && this is OptionsMaster)
            {
                foreach (var option in data.UI_Options)
                {
                    UI_Options.TrySetProperty(option.Name, option.Value);
                }
            }
        }

        private static string ToText(object value)
        {
            switch (value)
            {
                case CalLevels levels:
                    return levels.LevelFamily.Key + "|" + string.Join(",", levels.Bits);
                case double d:
                    return d.ToString("R", CultureInfo.InvariantCulture);
                case double[] array:
                    return string.Join(";", array.Select(d => d.ToString("R", CultureInfo.InvariantCulture)));
                case IFormattable f:
                    return f.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }

        // Sets a writable property of target from text; false if there is no such property or the text does not fit its type.
        public static bool TrySetByName(object target, string propertyName, string value)
        {
            var prop = target.GetType().GetProperties()
                .FirstOrDefault(p => p.CanWrite && string.Equals(p.Name, propertyName, StringComparison.OrdinalIgnoreCase));
            if (prop == null || value == null)
            {
                return false;
            }
            try
            {
                object converted;
                Type type = prop.PropertyType;
                if (type == typeof(string))
                {
                    converted = value;
                }
                else if (type.IsEnum)
                {
                    converted = Enum.Parse(type, value.Trim(), true);
                }
                else if (type == typeof(double[]))
                {
                    converted = value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                }
                else if (type == typeof(CalLevels) && target is BaseOptions options)
                {
                    converted = options.LevelsFromText(value);
                    if (converted == null)
                    {
                        return false;
                    }
                }
                else if (type == typeof(CalGamut))
                {
                    var gamut = new CalGamut(value.Trim(), false, false, null, false);
                    if (!gamut.SetStandard(value.Trim()))
                    {
                        return false;
                    }
                    converted = gamut;
                }
                else if (typeof(IConvertible).IsAssignableFrom(type))
                {
                    converted = Convert.ChangeType(value.Trim(), type, CultureInfo.InvariantCulture);
                }
                else
                {
                    return false;
                }
                prop.SetValue(target, converted);
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is OverflowException || ex is InvalidCastException)
            {
                return false;
            }
        }

        // "key" or "key|bit,bit,..." (levels not among the families, e.g. expected points).
        private CalLevels LevelsFromText(string text)
        {
            var parts = text.Split('|');
            var found = AvailableGrayscaleLevels.FirstOrDefault(l => l.LevelFamily.Key == parts[0]);
            if (found != null || parts.Length < 2)
            {
                return found;
            }
            var custom = new CalLevels(parts[0], parts[0], new double[0], Is8Bit, IsVideoLevels);
            foreach (var bit in parts[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                custom.PatternMask[int.Parse(bit, CultureInfo.InvariantCulture)] = true;
            }
            return custom;
        }

        #endregion

        private static readonly Dictionary<(bool, bool), List<CalLevels>> LevelsCache = new Dictionary<(bool, bool), List<CalLevels>>();

        private static List<CalLevels> LevelsFor(bool is8Bit, bool isVideoLevels)
        {
            lock (LevelsCache)
            {
                List<CalLevels> list;
                if (!LevelsCache.TryGetValue((is8Bit, isVideoLevels), out list))
                {
                    list = CalLevels.GetStandardLevels(is8Bit, isVideoLevels);
                    LevelsCache[(is8Bit, isVideoLevels)] = list;
                }
                return list;
            }
        }

        private IGammaFormula BuildGammaController()
        {
            return GammaFormulaBase.Create(GammaFormula, Gamma, CustomGamma);
        }

        private static double WhiteCCT(CalGamut gamut)
        {
            return gamut == null ? double.NaN : Formulas.CCT(gamut.White.x, gamut.White.y);
        }

        // An edit of the gamut's coordinates is a change of the option.
        private void Gamut_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaiseOptionChanged(nameof(GamutCoordinates));
        }
    }
}
