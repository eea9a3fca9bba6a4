using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Cal.CalIO
{
    // The colour-space and run options a context works with: levels, targets, gamma, gamut, uniformity grid, UI options.
    public interface IOptions : INotifyPropertyChanged
    {
        bool Is8Bit { get; set; }
        bool IsVideoLevels { get; set; }

        CalLevels SelectedGrayscaleLevels { get; set; }
        IEnumerable<CalLevels> AvailableGrayscaleLevels { get; }
        ReadOnlyCollection<double> AvailableGamutLevels { get; }
        double GamutLevel { get; set; }
        int GamutBit { get; set; }
        bool GamutUseNativeGamma { get; set; }
        int WhiteLevel { get; }

        bool UseMeasuredWhite { get; set; }
        double WhiteLevelTarget { get; set; }
        bool UseMeasuredBlack { get; set; }
        double BlackLevelTarget { get; set; }
        double AmbientOffset_Y { get; set; }

        GammaFormulas GammaFormula { get; set; }
        double Gamma { get; set; }
        double[] CustomGamma { get; set; }
        IGammaFormula GammaController { get; }

        CalGamut GamutCoordinates { get; set; }
        double GamutWhitePoint_CCT { get; }

        int UniformityRows { get; set; }
        int UniformityColumns { get; set; }
        UniformityRunTypes UniformityRunType { get; set; }
        int HistoryPointCount { get; set; }
        string CGT_Patchset_CSV { get; set; }

        CalUI_Options UI_Options { get; }

        bool TrySetProperty(string propertyName, string value);
        void SetFromTargets(FullColorspaceTargets targets);

        event PropertyChangedEventHandler ColorSpacePropertyChanged;
    }
}
