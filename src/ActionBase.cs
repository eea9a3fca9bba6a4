using Cal.CalIO;
using CalAppPlatform;
using System;
using System.Collections.Generic;
using System.Linq;
using CalIO = Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Contains actions that are available to execute from all client agents.
    /// </summary>
    public class ActionBase
    {
        /// <summary>
        /// Gets the position base on a string, which can be a value, 
        /// a percentage, or a gamut color.
        /// </summary>
        /// <param name="PositionName">String representation of the value to look for</param>
        /// <param name="appContext">The current application context</param>
        /// <param name="IO_Context">The IO context being used by the running workflow</param>
        /// <returns>Value of the measurement index that a position represents.  
        /// -1 if value cannot be determined.</returns>
        public static int GetPosition(String PositionName, CalAppPlatform.CalAppContext appContext, CalIO.CalContext IO_Context)
        {
            // Stays -1 unless a matching point is found. The empty catch below also falls through
            // to it, so any exception returns -1.
            int posIndex = -1;

            double posDouble = 0;
            MeasureDataPoint currentMeasurePoint = null;

            try
            {
                // Only the data set for the current run type is searched. When there is none, the
                // method returns -1.
                CalDataSet currentForMeter = CalData.GetDataSets(IO_Context.Data, appContext.DataTypeOnlyRunType);
                if (currentForMeter != null)
                {
                    // A plain integer such as "3" also parses here, so it is matched as a percent
                    // first. The GamutColor index branch further down is reached only when no
                    // point matched that percent.
                    if (double.TryParse(PositionName, out posDouble))
                    {
                        // try to find the measured point rounded to the nearest bit at this percent level, 
                        //   an 8-bit green 127 according to the workflow will snap to a 10-bit display to 511.5
                        //   in this case find any point that start to round at 511 is a valid 127 value for that point.
                        int bitVal = Utility.GetBitFromPercent(posDouble, IO_Context.Options.Is8Bit, IO_Context.Options.IsVideoLevels);

                        // The first matching point wins. Both sides go through GetBitFromPercent
                        // with the same options, so points that round to the same code value count
                        // as equal even when their percents differ slightly.
                        currentMeasurePoint = currentForMeter.Measurements.FirstOrDefault(
                                                                            delegate(MeasureDataPoint point)
                                                                            { 
                                                                                // StimulusPercent is scaled by 100 to put it on the
                                                                                // same scale as the parsed PositionName.
                                                                                int pointBit = Utility.GetBitFromPercent(point.StimulusPercent * 100d, IO_Context.Options.Is8Bit, IO_Context.Options.IsVideoLevels);
                                                                                return pointBit == bitVal;
                                                                            }
                                                                          );
                    }
                    else
                    {
                        // Non-numeric names must equal a point label exactly, including case.
                        currentMeasurePoint = currentForMeter.Measurements.FirstOrDefault(point => point.Label == PositionName);
                    }

                    // Gamut lookup is a fallback: it runs only for a GamutDataSet, and only when
                    // the percent or label search found nothing.
                    if ((currentForMeter as GamutDataSet != null) && 
                        (currentMeasurePoint == null))
                    {
                        GamutDataSet gamutSet = currentForMeter as GamutDataSet;

                        Int32 posInt;
                        GamutColor gamutColor;

                        // An enum name is tried before a number. The cast in the second branch
                        // passes any integer through, whether or not it is a defined GamutColor.
                        if (CalAppPlatform.AppUtility.EnumTryParse<GamutColor>(PositionName, out gamutColor))
                        {
                            currentMeasurePoint = gamutSet.GetSingleMeasure(gamutColor);
                        }
                        else if (Int32.TryParse(PositionName, out posInt))
                        {
                            currentMeasurePoint = gamutSet.GetSingleMeasure((GamutColor)posInt);
                        }
                    }

                    if (currentMeasurePoint != null)
                    {
                        // The result is the point's PatternIndex, not its position in
                        // Measurements.
                        posIndex = currentMeasurePoint.PatternIndex;
                    }
                }
            }
            catch { }

            return posIndex;
        }

        /// <summary>
        /// Returns a double value from the string value provided.  The string may contain
        /// a value inside of it or it may contain id to retrieve a registered value to 
        /// look up and override the value in the string itself.
        /// </summary>
        /// <param name="dataFieldSource">Data field provider</param>
        /// <param name="inputString">String to be parsed</param>
        /// <param name="result">The data value produced by the inputString, taken from the data provider provided</param>
        /// <returns>True if the input string could be interpreted, false otherwise</returns>
        public static bool TryResolveToDouble(IDataProviderPropSource dataFieldSource, string inputString, out double result)
        {
            // A literal number always wins, so a string that parses as a double is never looked up
            // as a data field.
            if (double.TryParse(inputString, out result))
            {
                return true;
            }

            if (DoubleFromDataField(dataFieldSource, inputString, out result))
            {
                return true;
            }

            return false;
        } 

        /// <summary>
        /// Attempts to retrieve a data field value as a double
        /// </summary>
        /// <param name="dataFieldSource">Source of data to use</param>
        /// <param name="inputString">Input field name</param>
        /// <param name="result">Resultant double</param>
        /// <returns>True if the value exists as a double</returns>
        public static bool DoubleFromDataField(IDataProviderPropSource dataFieldSource, string inputString, out double result)
        {
            result = 0;

            string resultDataField;

            if (TryGetDataFieldValueAsString(dataFieldSource, inputString, out resultDataField))
            {
                // A field that exists but holds non-numeric text gives false with result 0.
                return double.TryParse(resultDataField, out result);
            }

            return false;
        }


        /// <summary>
        /// Remembers the last "true"/"false" input seen by any call. It decides which Custom Date
        /// branch runs below.
        /// </summary>
        private static string _OldInputString = string.Empty;

        /// <summary>
        /// Set after a Custom Date value is fetched. The next Custom Date call returns _OldValue
        /// instead and clears it, so fetches and cached returns alternate.
        /// </summary>
        private static bool _IsDialogLoaded = false;

        private static string _OldValue = string.Empty;

        /// <summary>
        /// Marks that the previous call was for Custom Date, so the next call's input is kept as
        /// the custom format.
        /// </summary>
        private static string _OldDateInputString = string.Empty; 

        /// <summary>
        /// Attempts to get a data field value as a standard string
        /// </summary>
        /// <param name="dataFieldSource">Source</param>
        /// <param name="inputString">Field name to use.  Input values
        /// should be prefixed with data field type and period,
        /// DATETIME.CurrentPatternIndex for more details</param>
        /// <param name="result">Resultant string</param>
        /// <returns>True if stirng is available</returns>
        public static bool TryGetDataFieldValueAsString(IDataProviderPropSource dataFieldSource, string inputString, out string result, 
                        IFormatProvider numberFormatProvider = null)
        {
            // On every false return the caller gets the input text back unchanged.
            result = inputString;

            // This runs before the null and format checks, so the call right after a Custom Date
            // call stores its input as the format even if that input is empty. The clear must come
            // before the check below, so a second Custom Date call re-arms the flag.
            if (_OldDateInputString == "DATETIME.Custom Date")
            {
                DateTimeSource._CutomSavedFormat = inputString;
                _OldDateInputString = string.Empty;
            }
            if (inputString == "DATETIME.Custom Date")
            {
                _OldDateInputString = "DATETIME.Custom Date";
            }
            // This needs its own null test because it runs ahead of the IsNullOrWhiteSpace check.
            if (inputString != null && (inputString.ToLower() == "true" || inputString.ToLower() == "false"))
            {
                _OldInputString = inputString;
            }

            if (string.IsNullOrWhiteSpace(inputString))
            {
                return false;
            }

            string[] values = inputString.Split('.');

            // Exactly one period is required. "WORKFLOW.Name" passes; "A.B.C" and "Name" return
            // false.
            if (values.Length != 2)
            {
                return false;
            }

            string prefix = values[0];
            string dataName = values[1];
            DataProviderTypes prefixEnum;

            // An index needs at least one character before '['. A name that starts with '[' skips
            // this branch.
            if (dataName.IndexOf('[') > 0)
            {
                // The second half (WORKFLOW.CommandResult[0]) is split to be
                // (Pre).(Post) as (WORKFLOW).(CommandResult[0])
                string preIndex = dataName.Substring(0, dataName.IndexOf('['));
                // For "WORKFLOW.CommandResult[0]", preIndex is "CommandResult" and the context
                // path is "CONTEXT[0]".
                string indexNumber = "CONTEXT" + dataName.Substring(dataName.IndexOf('['));

                // This is special contexts inside of a workflow.
                Workflow runningWorkflow = dataFieldSource.TheAppContext.CurrentWorkflow;
                CalIO.CalContext contextFound;
                
                if (WorkflowContextIndex.TryFindContextFromPath(runningWorkflow, indexNumber, out contextFound))
                {
                    // If they are the same, this don't need adjusting, not shown will have (NOTSHOWN) appended.
                    if (contextFound != dataFieldSource.ChildCalContext)
                    {
                        // This rebuilds "WORKFLOW.CommandResult" for the other context. That name
                        // has no '[', so the recursive call goes only one level deep.
                        preIndex = prefix + "." + preIndex;

                        // Use new provider, same options as for the inputstring, but for the other 
                        // calcontext.
                        BasicDataFieldProviderSource newTemp = new BasicDataFieldProviderSource(dataFieldSource.TheAppContext, contextFound);

                        return TryGetDataFieldValueAsString(newTemp, preIndex, out result, numberFormatProvider);
                    }
                    else
                    {
                        // Same context: this call goes on with the name stripped of its index.
                        dataName = preIndex;
                    }
                }
                else
                {
                    return false;
                }
            }

            // An unknown prefix returns false.
            if (CalAppPlatform.AppUtility.EnumTryParse<DataProviderTypes>(prefix, out prefixEnum))
            {
                KeyValuePair<string, string> keyPair;

                // tempProp is disposed on every return path below, including the early ones.
                using (DataProviderProperty tempProp = new DataProviderProperty(dataFieldSource))
                {
                    tempProp.SelectedProviderType = prefixEnum;

                    // Check existence of key            
                    bool found = tempProp.MyDataSource.PropertyNames.Any(
                        delegate(KeyValuePair<string, string> pair)
                        {
                            return pair.Key == dataName;
                        }
                        );

                    if (found)
                    {
                        try
                        {
                            keyPair = tempProp.MyDataSource.PropertyNames.First(
                            delegate(KeyValuePair<string, string> pair)
                            {
                                return pair.Key == dataName;
                            }
                            );
                        }
                        catch
                        {
                            // Nothing matched after all, so the lookup reports no value.
                            return false;
                        }

                        if (inputString == "DATETIME.Custom Date")
                        {
                            // After a "false" input the property is selected through
                            // CalUISync.DoSendSync_. Otherwise it is selected directly on this
                            // thread with _IsWorkFlowLoad raised.
                            if (_OldInputString.ToLower() == "false")
                            {                               
                                if (_IsDialogLoaded)
                                {
                                    result = _OldValue;
                                    _OldValue = string.Empty;
                                    _IsDialogLoaded = false;
                                    return true;
                                }

                                CalAppPlatform.CalUISync.Instance.DoSendSync_((o) =>
                                {
                                    tempProp.MyDataSource.CurrentPropertyName = keyPair;                                    
                                });
                                _IsDialogLoaded = true;
                                result = tempProp.MyDataSource.PropertyValue.ValueAsString;
                                _OldValue = result;
                                return true;
                            }
                            else
                            {
                                if (_IsDialogLoaded)
                                {
                                    result = _OldValue;
                                    _OldValue = string.Empty;
                                    _IsDialogLoaded = false;
                                    return true;
                                }

                                // The flag is raised only while the property is being selected.
                                DateTimeSource._IsWorkFlowLoad = true;
                                tempProp.MyDataSource.CurrentPropertyName = keyPair;
                                DateTimeSource._IsWorkFlowLoad = false;

                                result = tempProp.MyDataSource.PropertyValue.ValueAsString;
                                _OldValue = result;
                                return true;
                            }
                        }

                        tempProp.MyDataSource.CurrentPropertyName = keyPair;

                        // Rounding and formatting apply only when a format provider is supplied
                        // and the value is numeric. For example, 3.14159 with Precision 2 gives
                        // "3.14" in the provider's format.
                        if (numberFormatProvider != null && tempProp.MyDataSource.PropertyValue is INumericFieldValue)
                        {
                            INumericFieldValue numField = tempProp.MyDataSource.PropertyValue as INumericFieldValue;

                            double realValue = numField.ValueAsDouble;
                            if (realValue.IsARealNumber())
                            {
                                result = Math.Round(realValue, numField.Precision).ToString(numberFormatProvider);
                            }
                            else
                            {
                                // Values that fail IsARealNumber are reported as "0".
                                result = "0";
                            }

                        }
                        else
                        {
                            result = tempProp.MyDataSource.PropertyValue.ValueAsString;
                        }

                        return true;
                    }
                }
            }

            return false;
        }
    }
}
