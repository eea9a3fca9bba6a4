using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace Cal.CalIO
{
    // The option sets that layouts, data-history tabs and tools may hold apart from the workflow's options.
    public static class WorkflowColorspaceProperties
    {
        // Levels: copied from the parent when the child options are made, then kept apart.
        public static readonly ReadOnlyCollection<PropertyInfo> IsolateLevelsOptions = List(
            BaseOptions.SelectedGrayscaleLevelsProp, BaseOptions.GamutLevelProp, BaseOptions.GamutBitProp);

        public static readonly ReadOnlyCollection<PropertyInfo> LayoutSettableColorspaceOptions = List(
            BaseOptions.SelectedGrayscaleLevelsProp, BaseOptions.GamutLevelProp, BaseOptions.GamutBitProp,
            BaseOptions.GamutUseNativeGammaProp, BaseOptions.UseMeasuredWhiteProp, BaseOptions.WhiteLevelTargetProp,
            BaseOptions.UseMeasuredBlackProp, BaseOptions.BlackLevelTargetProp, BaseOptions.UniformityRowsProp,
            BaseOptions.UniformityColumnsProp, BaseOptions.UniformityRunTypeProp, BaseOptions.HistoryPointCountProp,
            BaseOptions.CGT_Patchset_CSVProp);

        public static readonly ReadOnlyCollection<PropertyInfo> LayoutSettableColorspaceOptionsWithGamutGamma = List(
            LayoutSettableColorspaceOptions.Concat(new[] { BaseOptions.GamutCoordinatesProp, BaseOptions.GammaFormulaProp,
                BaseOptions.GammaProp, BaseOptions.CustomGammaProp }).ToArray());

        // A data-history tab keeps the targets its data was measured against.
        public static readonly ReadOnlyCollection<PropertyInfo> DataHistoryTabColorspaceOptions = LayoutSettableColorspaceOptionsWithGamutGamma;
        public static readonly ReadOnlyCollection<PropertyInfo> DataHistoryTabIsolateLevelsOptions = IsolateLevelsOptions;

        private static ReadOnlyCollection<PropertyInfo> List(params PropertyInfo[] props)
        {
            return new ReadOnlyCollection<PropertyInfo>(props);
        }
    }
}
