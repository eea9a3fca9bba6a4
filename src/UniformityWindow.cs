/*
 * Child window for uniformity runs. It binds the same data set and grid size as ANSIWindow and
 * adds two check box options. The constructor restores both check boxes from saved window data,
 * binds data, columns and rows to the context's ChildCalContext, and adds the check boxes to the
 * base's CheckBoxProps. SetCollection selects a grid cell. Before that it may set the display's
 * monitor-ID control to the cell's wall segment, and on a display wall with no configured segment
 * there it leaves the selection unchanged.
 */
namespace CalMAN_Workflow
{
    using System.Linq;
    using System.Media;
    using System.Xml.Schema;
    using Cal.CalIO;
    using CalAppPlatform;
    using CalBinding;

    public class UniformityWindow : ChildWindow
    {

        private static readonly SimpleDependencyProperty UniformityDataProperty = SimpleDependencyProperty.Register("UniformityData", typeof(UniformityDataSet), typeof(UniformityWindow));

        private static readonly SimpleDependencyProperty ColsProperty=SimpleDependencyProperty.Register("Cols",
            typeof(int),typeof(UniformityWindow));

        private static readonly SimpleDependencyProperty RowsProperty = SimpleDependencyProperty.Register("Rows",
            typeof(int), typeof(UniformityWindow));

        public UniformityWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData) : base(
            newContext, ChildWindowTypes.UNIFORMITY, parent, restoreData,
            new[]
            {
                ChartSubType.RGB, ChartSubType.CIExy, ChartSubType.Luminance, ChartSubType.Gamma, ChartSubType.CCT,
                ChartSubType.Blue, ChartSubType.Cyan
            }, new[] { RunType.ANSI })
        {
            // Saved check box state is restored before the boxes are added to CheckBoxProps.
            CenterErrorProp.RestoreData(restoreData);
            UpdateDisplayWallID.RestoreData(restoreData);
            SetBinding(UniformityDataProperty, new Binding("ChildCalContext.Data.UniformityData") { Source = childWindowContext });
            SetBinding(ColsProperty, new Binding("ChildCalContext.Options.UniformityColumns") { Source = childWindowContext });
            SetBinding(RowsProperty, new Binding("ChildCalContext.Options.UniformityRows") { Source = childWindowContext });
            CheckBoxProps.CheckBoxes.Add(CenterErrorProp);    
            CheckBoxProps.CheckBoxes.Add(UpdateDisplayWallID);
        }

        #region Properties

        public UniformityDataSet UniformityData
        {
            get { return (UniformityDataSet)GetValue(UniformityDataProperty); }
            set { SetValue(UniformityDataProperty, value); }
        }

        public int Cols
        {
            get
            {
                return (int)GetValue(ColsProperty);
            }
            set
            {
                SetValue(ColsProperty, value);
            }
        }
        public int Rows
        {
            get
            {
                return (int)GetValue(RowsProperty);
            }
            set
            {
                SetValue(RowsProperty, value);
            }
        }

        /// <summary>
        /// Field initializers run before the base constructor, so both check boxes already exist
        /// when the constructor body restores them.
        /// </summary>
        private CheckBoxProperty _CenterErrorProp = new CheckBoxProperty(CheckBoxTypes.ShowToCenterError);

        public CheckBoxProperty CenterErrorProp
        {
            get { return _CenterErrorProp; }
        }

        private CheckBoxProperty _UpdateDisplayWallID = new CheckBoxProperty(CheckBoxTypes.UpdateDisplayWallID);

        public CheckBoxProperty UpdateDisplayWallID
        {
            get { return _UpdateDisplayWallID; }
        }
        
        #endregion

        /// <summary>
        /// col and row are zero-based and are matched against each segment's ZeroIndexCol and
        /// ZeroIndexRow. When both a matching segment and a control keyed MonitorID_Key exist, that
        /// control gets the segment's monitor ID before the cell is selected.
        /// </summary>
        public void SetCollection(int col, int row)
        {
            // If DisplayData is not a DisplayHardwareResponse, the monitor steps are skipped and
            // only the cell is set.
            var calDis = childWindowContext.ChildCalContext.DisplayData as DisplayHardwareResponse;
            if (calDis != null)
            {
                var wallSeg= calDis.WallSegments.FirstOrDefault(seg => seg.ZeroIndexCol == col && seg.ZeroIndexRow == row);
                // On a display wall, a missing segment or one whose MonitorID equals
                // DisplayWallSegment.NotSet returns early, leaving CurrentCol and CurrentRow as
                // they were. On a non-wall display the method continues to the selection.
                if (calDis.IsDisplayWall)
                {
                    if (wallSeg==null || wallSeg.MonitorID==DisplayWallSegment.NotSet)
                    {
                        return;
                    }
                }
                var monitorIDProperty=calDis.AvailableControls.FirstOrDefault(prop => prop.Key == CalDisplay.MonitorID_Key);
                if (wallSeg != null && monitorIDProperty != null)
                {
                    monitorIDProperty.Value = wallSeg.MonitorID.Value;
                }
            }

            // Precondition: UniformityData must be bound to a non-null set.
            UniformityData.CurrentCol = col;
            UniformityData.CurrentRow = row;
        }
    }
}
