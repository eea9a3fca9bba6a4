/*
 * Child window of the DATAGRID type whose settings live in a DataGridProperty; that property is
 * added to the base property list and restored together with the base window state.
 */
using System.Windows;
using CalBinding;
using Cal.CalIO;
using Newtonsoft.Json;

namespace CalMAN_Workflow
{
    public class DatagridWindow : ChildWindow
    {
        private readonly CheckBoxProperty _UseCompositeData = new CheckBoxProperty(CheckBoxTypes.COMPOSITE_DATA) {IsRequested = false};

        public DataGridProperty DataGridProp { get; private set; }

        private ChildWindowBaseVM theAppContext;

        /// <summary>
        /// Passes a one-element chart sub-type array holding the default value and a fixed list of
        /// run types given as cast numbers.
        /// </summary>
        public DatagridWindow(ChildWindowBaseVM theAppContext, DataHistoryReportPageBase parent,
            ChildWindowSaved restoreData) : base(theAppContext, ChildWindowTypes.DATAGRID, parent, restoreData,
            new ChartSubType[1],
            new RunType[] { (RunType)0, (RunType)1, (RunType)2, (RunType)3, (RunType)4, (RunType)10, (RunType)5, (RunType)6, (RunType)7 })
        {
            DataGridProp = new DataGridProperty(this, theAppContext, restoreData, DatagridColumns.Label.ToString());
            _Properties.Add(DataGridProp);
            this.theAppContext = theAppContext;
        }

        public override ChildWindowSaved GetXMLData()
        {
            return base.GetXMLData();
        }

        /// <summary>
        /// Base state is restored first, then the grid property reads its own data from the same
        /// saved object.
        /// </summary>
        public override void RestoreChildWindow2(ChildWindowSaved restoreData)
        {
            base.RestoreChildWindow2(restoreData);
            DataGridProp.RestoreData(restoreData);
        }
    }
}
