using System;

namespace CalMAN_Workflow
{
    /// <summary>
    /// How the 3D CIE chart draws the target gamut's outline: none, shaded or wireframe, and at which mesh complexity.
    /// </summary>
    public class Gamut_3D_OutlineProperty : PropertiesControlVM
    {
        const string OUTLINE_TYPE_KEY = "Gamut3D_OutlineType";
        const string OUTLINE_COMPLEXITY_KEY = "Gamut3D_OutlineComplexity";

        private GamutOutlineTypes _OutlineType = GamutOutlineTypes.Wireframe;
        private GamutOutlineComplexities _Complexity = GamutOutlineComplexities.Medium;

        public GamutOutlineTypes OutlineType
        {
            get { return _OutlineType; }
            set
            {
                if (_OutlineType != value)
                {
                    _OutlineType = value;
                    OnPropertyChanged("OutlineType");
                }
            }
        }

        public GamutOutlineComplexities Complexity
        {
            get { return _Complexity; }
            set
            {
                if (_Complexity != value)
                {
                    _Complexity = value;
                    OnPropertyChanged("Complexity");
                }
            }
        }

        public override void RestoreData(ChildWindowSaved restoreData)
        {
            if (restoreData == null)
            {
                return;
            }
            ChildWindowSavedProperty prop;
            if (restoreData.Properties.TryFindNode(OUTLINE_TYPE_KEY, out prop) && Enum.TryParse(prop.Value, out GamutOutlineTypes type))
            {
                OutlineType = type;
            }
            if (restoreData.Properties.TryFindNode(OUTLINE_COMPLEXITY_KEY, out prop) && Enum.TryParse(prop.Value, out GamutOutlineComplexities complexity))
            {
                Complexity = complexity;
            }
        }

        public override void SaveData(ChildWindowSaved saveData)
        {
            saveData.Properties.Add(new ChildWindowSavedProperty(OUTLINE_TYPE_KEY, OutlineType.ToString()));
            saveData.Properties.Add(new ChildWindowSavedProperty(OUTLINE_COMPLEXITY_KEY, Complexity.ToString()));
        }
    }
}
