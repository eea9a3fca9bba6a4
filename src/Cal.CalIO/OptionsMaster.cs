using System.Collections.Generic;
using System.Reflection;

namespace Cal.CalIO
{
    // The workflow's own options: every value is held here; layouts, tabs and tools get child options from it.
    public class OptionsMaster : BaseOptions, IOptionParent
    {
        private readonly CalUI_Options _UI_Options = new CalUI_Options();

        public OptionsMaster() : this("Workflow")
        {
        }

        public OptionsMaster(string name) : base(null, name)
        {
            LocalValues[nameof(Is8Bit)] = true;
            LocalValues[nameof(IsVideoLevels)] = false;
            LocalValues[nameof(SelectedGrayscaleLevels)] = null;
            LocalValues[nameof(GamutLevel)] = 100d;
            LocalValues[nameof(GamutUseNativeGamma)] = false;
            LocalValues[nameof(UseMeasuredWhite)] = true;
            LocalValues[nameof(WhiteLevelTarget)] = 100d;
            LocalValues[nameof(UseMeasuredBlack)] = true;
            LocalValues[nameof(BlackLevelTarget)] = 0d;
            LocalValues[nameof(AmbientOffset_Y)] = 0d;
            LocalValues[nameof(GammaFormula)] = GammaFormulas.StdGamma;
            LocalValues[nameof(Gamma)] = 2.2d;
            LocalValues[nameof(CustomGamma)] = null;
            GamutCoordinates = new CalGamut("Rec709", false, false, null, false);
            LocalValues[nameof(UniformityRows)] = 3;
            LocalValues[nameof(UniformityColumns)] = 3;
            LocalValues[nameof(UniformityRunType)] = UniformityRunTypes.Metered;
            LocalValues[nameof(HistoryPointCount)] = 20;
            LocalValues[nameof(CGT_Patchset_CSV)] = "";
            LocalValues[nameof(SelectedGrayscaleLevels)] = FindLevels("11_Point");
            _UI_Options.PropertyChanged += (s, e) => OnPropertyChanged(e.PropertyName);
        }

        public override CalUI_Options UI_Options { get { return _UI_Options; } }

        public IOptionParent GetChildOptions(string name, IEnumerable<PropertyInfo> settableOptions, IEnumerable<PropertyInfo> isolateLevelsOptions)
        {
            return new ChildOptions(this, name, settableOptions, isolateLevelsOptions);
        }

        public void Dispose()
        {
        }

        private CalLevels FindLevels(string key)
        {
            foreach (var levels in AvailableGrayscaleLevels)
            {
                if (levels.LevelFamily.Key == key)
                {
                    return levels;
                }
            }
            return null;
        }
    }
}
