/*
 * Carries out workflow data-set actions named by an action's command string, acting on the
 * action's IO context and the current workflow. ExecuteDataSetCommand parses the command into
 * DataSetActions and switches on it. Depending on the command, it writes report sources to a
 * timestamped JSON file, exports a stored data history or cube-volume CSV through a data export
 * tool, recalculates gamut volumes, sets a cube ramp or run type, clears data, or builds a custom
 * color set from a LUT file via an MDFF file. Steps that open or drive UI are handed to
 * CalUISync.Instance.DoSendSync_.
 */
using CalAppPlatform;
using CalWinCOM;
using System;
using System.IO;
using System.Linq;
using Cal.CalIO;
using System.Collections.Generic;
using System.Windows.Forms;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace CalMAN_Workflow
{
	public class DatasetActionAgent : ActionBase
	{
		public static void ExecuteDataSetCommand(IAppAction action)
		{
			DataSetActions cmd;
			AppUtility.EnumTryParse(action.Command, out cmd);

			var contextArray = action.IO_Context;

			string parameter = "";
			// The first raw parameter is read once here for SetCubeRamp and SetRunType, and stays
			// empty when no raw parameters were given.
			if (action.RawParameters.Length > 0)
			{
				parameter = action.RawParameters[0];
			}
			

			// With no IO context, no case runs and nothing is logged.
			if (contextArray != null)
			{
				AppLogger.LogMessage(LoggingCategory.Actions, string.Format("DatasetActionAgent Executing {0}", cmd));

				switch (cmd)
				{
					case DataSetActions.EXPORT_ReportSource:
						IEnumerable<ReportSource> reportSources = action.CurrentAppContext.CurrentWorkflow.ReportsManager.AvailableReportSources;
						// ALLREPORTSOURCES anywhere in the first raw parameter keeps every
						// available source. Otherwise a source is kept when its title occurs in
						// that parameter, and the match count must equal the number of
						// comma-separated parts. For example, "A,B" with only A available gives 1
						// match against 2 parts and throws.
						if (action.RawParameters.Length > 0 && !action.RawParameters[0].Contains("ALLREPORTSOURCES"))
						{
							reportSources = reportSources.Where(v => action.RawParameters[0].Contains(v.TitleProp.Title));
							if (reportSources.Count() != action.RawParameters[0].Split(",".ToCharArray()).Count())
							{
								throw new InvalidOperationException("One or more specified Report Sources not found.");
							}
						}

						ReportsJSON obj = new ReportsJSON(action.CurrentAppContext, reportSources);
						// Enums are written as names, reference loops are skipped instead of
						// throwing, and null properties are left out of the JSON.
						JsonSerializer serializer = new JsonSerializer();
						serializer.Converters.Add(new StringEnumConverter());
						serializer.ContractResolver = new CalManContractResolver();
						serializer.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
						serializer.NullValueHandling = NullValueHandling.Ignore;

						// Getting the current workflow and naming the file to it
						var outputFile = action.CurrentAppContext.CurrentWorkflow.FullName + "-" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss") + ".json";
						// The file goes to the user's Personal folder, named after the workflow
						// plus a timestamp with one-second resolution.
						outputFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), outputFile);

						using (StreamWriter sw = new StreamWriter(outputFile))
						using (JsonWriter writer = new JsonTextWriter(sw))
						{
							writer.Formatting = Formatting.Indented;
							serializer.Serialize(writer, obj);
						}

						break;

					case DataSetActions.EXPORT:
						WorkflowContextIndex index;
						// If the context is not found in the current workflow, EXPORT does
						// nothing.
						if (action.CurrentAppContext.CurrentWorkflow.TryFindIndex(contextArray, out index))
						{							
							Util_SaveData(action, index, null);
						}

						break;

					case DataSetActions.EXPORT_CubeVol_XYZ:
						ExportCubeVol(action, contextArray, ColorspaceLUT_LookUpSpace.XYZ);
						break;
					case DataSetActions.EXPORT_CubeVol_Lab:
						ExportCubeVol(action, contextArray, ColorspaceLUT_LookUpSpace.Lab);
						break;
					case DataSetActions.EXPORT_CubeVol_ICtCp:
						ExportCubeVol(action, contextArray, ColorspaceLUT_LookUpSpace.ICtCp);
						break;

					case DataSetActions.RECALC_CUBE_GAMUT_VOL:
						// if extra white has been added, then UpdateVolume w/ white value. Otherwise, use NaN.
						double whiteVal;
                        // Parameters, not RawParameters, supplies the white value here; a missing
                        // or unparsable value passes NaN.
                        if (action.Parameters.Length > 0 && double.TryParse(action.Parameters[0], out whiteVal))
                            contextArray.Data.CubeData.UpdateVolumes(whiteVal);
                        else
                            contextArray.Data.CubeData.UpdateVolumes(double.NaN);

						break;

					case DataSetActions.EXPORT_ECDIS_MAP:

						CalUISync.Instance.DoSendSync_((a) =>
						{
							ECDIS_Save.PromptECDIS_Export(contextArray, contextArray.Data.ColorCheckerData);
						});
						break;

					case DataSetActions.EXPORT_DRAPER_DATA:
						CalUISync.Instance.DoSendSync_((a) =>
						{
							DraperSave.PromptDraper_Export(action.CurrentAppContext.CurrentWorkflow);
						});
						break;

					case DataSetActions.SetCubeRamp:
						GamutColor rampColor;
						// A parameter that does not parse as a GamutColor is ignored without any
						// message.
						if (AppUtility.EnumTryParse(parameter, out rampColor))
						{
							contextArray.Data.CubeData.SetToRamp(rampColor);
						}
						break;

					case DataSetActions.SetRunType:
						RunType runType;
						// The run type is parsed here, before the UI call, so the delegate only
						// applies an already valid value.
						if (AppUtility.EnumTryParse(parameter, out runType))
						{
							CalUISync.Instance.DoSendSync_((a) =>
							{
								action.CurrentAppContext.SetRunType(runType);
							});
						}
						break;

					case DataSetActions.Clear:
						{
							action.IO_Context.ClearData();
						}
						break;

                    case DataSetActions.AddCustomColorSet:
                        {
                            DoAddCustomColorSet(action);
                        }
                        break;

					default:
						AppLogger.LogMessage(LoggingCategory.Actions, String.Format("App Action treated as NOACTION (invalid command/parameter string?):  {0}", action));
						break;
				}

				AppLogger.LogMessage(LoggingCategory.Actions, String.Format("...DatasetActionAgent Finished {0}", cmd));
			}
		}

		/// <summary>
		/// Finds the stored history by the workflow's three-level index (category, layout, history
		/// entry). Entries that are not DataHistory are skipped. Otherwise it saves through a data
		/// export tool on the UI side and closes that tool's form afterwards.
		/// </summary>
		private static void Util_SaveData(IAppAction action, WorkflowContextIndex index, List<string> userfields)
		{
			DataHistory history = action.CurrentAppContext.CurrentWorkflow.LayoutCategories[index.Index1].Layouts[index.Index2].History[index.Index3] as DataHistory;
			if (history != null)
			{
				CalUISync.Instance.DoSendSync_((a) =>
				{
					var presenter = UI_Provider.NewDataExportTool(history, action.CurrentAppContext);

					// Parameters are positional: [0] whether to export one file (case-insensitive
					// "TRUE", defaulting to true when absent), then file name, path and pattern,
					// each empty when not supplied.
					bool exportOneFile = action.Parameters.Length > 0 ? action.Parameters[0].ToUpper() == "TRUE" : true;
					string fileName = action.Parameters.Length > 1 ? action.Parameters[1] : string.Empty;
					string path = action.Parameters.Length > 2 ? action.Parameters[2] : string.Empty;
					string pattern = action.Parameters.Length > 3 ? action.Parameters[3] : string.Empty;

					presenter.SaveData(exportOneFile, fileName, path, pattern, userfields);

					((System.Windows.Forms.Form)presenter).Close();
				});
			}
		}
		/// <summary>
		/// Needs at least two parameters, [0] a LUT file path or name and [1] a CalibrationRange
		/// name. With fewer it does nothing. On success the generated MDFF file is registered as a
		/// color set and remembered in the workflow's LastMDFFPath user field. On failure it
		/// throws.
		/// </summary>
		public static void DoAddCustomColorSet(IAppAction action)
		{
			if (action.Parameters.Length >=2)
			{
			
				CalColorLibCOM calColorLib = action.IO_Context.GetColorLibCOM();

				string LUTfilePath = action.Parameters[0];

				// The LUT check uses the parameter as given, before any path resolution below, by
				// looking for the configured Matrix_LUT or Lightning_LUT patch-set names in it.
				bool isLUT = LUTfilePath.Contains(Bootstrapper.Instance.ConfigManager.CGTPatchSets["Matrix_LUT"]) || LUTfilePath.Contains(Bootstrapper.Instance.ConfigManager.CGTPatchSets["Lightning_LUT"]);

				// A value that is not an existing file is treated as a name beside the displays
				// XML file, with ".csv" appended: "Foo" becomes <displays dir>\Foo.csv.
				if (!System.IO.File.Exists(LUTfilePath))
				{
					LUTfilePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(action.CurrentAppContext.ConfigManager.LoaderFileInfo.DisplaysXmlPath), LUTfilePath + ".csv");
				}

				// GetTempPath ends with a separator, so plain concatenation works; Foo.csv yields
				// <temp>Foo.mdff.
				string mdffFilePath = System.IO.Path.GetTempPath() + Path.GetFileNameWithoutExtension(LUTfilePath) + ".mdff";

				Dictionary<CalibrationRange, short> dataRangeMap = new Dictionary<CalibrationRange, short>() { { CalibrationRange.FullRange, (short)1 }, 
																	{ CalibrationRange.SMPTE, (short)2 }, 
																	{ CalibrationRange.SMPTE_Plus, (short)3 }};

				// Enum.Parse is case-sensitive and throws on an unknown name. A valid
				// CalibrationRange other than the three mapped ones throws at the dictionary
				// lookup.
				short dataRangeVal = dataRangeMap[(CalibrationRange)Enum.Parse(typeof(CalibrationRange), action.Parameters[1])];
				
				calColorLib.SetMDFFDataRange(dataRangeVal);

				WorkflowUserFields userFieldSource = action.CurrentAppContext.CurrentWorkflow.UserFieldSource;

				bool bSuccess = false;

				string errorMsg = null;

				// The PQ branch needs mdff_results.csv in the temp folder. Without it bSuccess
				// stays false, and this branch sets no errorMsg.
				if (action.IO_Context.DisplayResponse.PatchsetPQOptimization)
				{
					bSuccess = false;
					string LCHVFile = System.IO.Path.GetTempPath() + "mdff_results.csv";
					if (LCHVFile != null && System.IO.File.Exists(LCHVFile))
					{
						bSuccess = calColorLib.GenerateMDFF_PQ(LUTfilePath, mdffFilePath, LCHVFile);
					}
				}
				else
				{
					// old way
					bSuccess = true;
					// Only non-LUT inputs go through SetValidateMDFF first; a failed validation
					// skips generation.
					if (!isLUT)
					{
						bSuccess = calColorLib.SetValidateMDFF(true);
						if (!bSuccess)
						{
							errorMsg = "SetValidateMDFF failed (" + LUTfilePath + ")";
						}
					}
					if (bSuccess)
					{
						bSuccess = calColorLib.GenerateMDFF(LUTfilePath, mdffFilePath);
						if (!bSuccess)
						{
							errorMsg = "GenerateMDFF failed (" + LUTfilePath + ")";
						}
					}
				}

				// The log tells a missing input file apart from a failed validation or generation,
				// then the action aborts with an exception.
				if (!bSuccess )
				{
					if (!System.IO.File.Exists(LUTfilePath))
					{
						AppLogger.LogMessage(LoggingCategory.ConfigXML, "GenerateMDFF failed b/c input file does not exist: " + LUTfilePath + ".");
					}
					else
					{
						AppLogger.LogMessage(LoggingCategory.ConfigXML, errorMsg);
					}

					throw new InvalidOperationException("GenerateMDFF failed with " + LUTfilePath);
				}
				
				CustomColorDefinitionSet newPatchSet = new CustomColorDefinitionSet(mdffFilePath, action.IO_Context.DisplayResponse.CGTPatchRandomize);
				
				// now using 5.17's new method to allow patchsets names to be replaced
				action.CurrentAppContext.ConfigManager.RemoveColorSet(newPatchSet);
				// RemoveColorSet must run before AddColorSet so that a set built from the same
				// file takes the old one's place.
				action.CurrentAppContext.ConfigManager.AddColorSet(newPatchSet);

				// Updates LastMDFFPath when the field already exists, otherwise adds it as a new
				// string user field.
				if (userFieldSource.PropertyNames.Contains("LastMDFFPath"))
				{
					userFieldSource.TrySetField("LastMDFFPath", mdffFilePath);
				}
				else
				{
					IUserFields userFields = new StringUserField("LastMDFFPath");
					userFields.Value = mdffFilePath;
					userFieldSource.UserFields.Add(userFields);
				}
				
			}
		}

		/// <summary>
		/// Runs the index lookup, history fetch and export entirely inside the UI call. It loads
		/// fixed CSV settings, limits the columns to the cube indices plus the chosen colorspace,
		/// and saves with exportOneFile false and empty name, path and pattern. A context not in
		/// the workflow, or a non-DataHistory entry, exports nothing.
		/// </summary>
		private static void ExportCubeVol(IAppAction action, CalContext ioContext, ColorspaceLUT_LookUpSpace colorSpace)
		{
			CalUISync.Instance.DoSendSync_((a) =>
			{
				WorkflowContextIndex index;
				if(action.CurrentAppContext.CurrentWorkflow.TryFindIndex(ioContext, out index))
				{
					var history = action.CurrentAppContext.CurrentWorkflow.LayoutCategories[index.Index1].Layouts[index.Index2].History[index.Index3] as DataHistory;
					if (history != null)
					{
						var presenter = UI_Provider.NewDataExportTool(history, action.CurrentAppContext);

            var xmlSettings = GetExportSettings();
            presenter.ExportLogic.RestoreSettings(xmlSettings);

						SetExportFields(presenter.ExportLogic.DataGridProp, colorSpace);

						presenter.SaveData(false, string.Empty, string.Empty, string.Empty, null);
					}
				}
			});
		}

		/// <summary>
		/// Fixed settings for cube-volume export: comma-separated CSV in rows, only COLOR_CHECKER
		/// data, data headers on, run-type headers off, and no spectral or additivity data.
		/// </summary>
		private static XML_DataExportSettings GetExportSettings()
		{
			XML_DataExportSettings exSettings = new XML_DataExportSettings();
			exSettings.CurrentExportFormat = DataExportFormat.CSV;
      exSettings.Delimeter = CSV_DelimeterOptions.Comma;
			exSettings.ExportOrientation = DataOrientations.Rows;
			exSettings.IncludeSpectralData = false;
			exSettings.IncludeAdditivityData = false;
			exSettings.SelectedDataTypes = new RunType[] { RunType.COLOR_CHECKER };
			exSettings.ShowDataHeaders = true;
			exSettings.ShowRunTypeHeaders = false;
			return exSettings;
		}

		/// <summary>
		/// Hides every row, then unhides and moves the three index rows to positions 0–2 and the
		/// chosen colorspace's three components to 3–5. For Lab the order becomes RedIndex,
		/// GreenIndex, BlueIndex, L, a, b. Row keys are compared case-sensitively.
		/// </summary>
		private static void SetExportFields(DataGridProperty exportProp, ColorspaceLUT_LookUpSpace colorspace)
		{
			foreach (var rowInfo in exportProp.CurrentRowsAndPositions)
			{
				rowInfo.Filtered = true;

				if (rowInfo.RowKey == "RedIndex")
				{
					rowInfo.Filtered = false;
					exportProp.ReOrder(rowInfo.RowIndex, 0);
				}
				if (rowInfo.RowKey == "GreenIndex")
				{
					rowInfo.Filtered = false;
					exportProp.ReOrder(rowInfo.RowIndex, 1);
				}
				if (rowInfo.RowKey == "BlueIndex")
				{
					rowInfo.Filtered = false;
					exportProp.ReOrder(rowInfo.RowIndex, 2);
				}

				switch (colorspace)
				{
					case ColorspaceLUT_LookUpSpace.XYZ:
						if (rowInfo.RowKey == "Xn")
						{
							rowInfo.Filtered = false;
							exportProp.ReOrder(rowInfo.RowIndex, 3);
						}
						if (rowInfo.RowKey == "Yn")
						{
							rowInfo.Filtered = false;
							exportProp.ReOrder(rowInfo.RowIndex, 4);
						}
						if (rowInfo.RowKey == "Zn")
						{
							rowInfo.Filtered = false;
							exportProp.ReOrder(rowInfo.RowIndex, 5);
						}
						break;

					case ColorspaceLUT_LookUpSpace.Lab:
						if (rowInfo.RowKey == "L")
						{
							rowInfo.Filtered = false;
							exportProp.ReOrder(rowInfo.RowIndex, 3);
						}
						if (rowInfo.RowKey == "a")
						{
							rowInfo.Filtered = false;
							exportProp.ReOrder(rowInfo.RowIndex, 4);
						}
						if (rowInfo.RowKey == "b")
						{
							rowInfo.Filtered = false;
							exportProp.ReOrder(rowInfo.RowIndex, 5);
						}
						break;

					case ColorspaceLUT_LookUpSpace.ICtCp:
						if (rowInfo.RowKey == "I")
						{
							rowInfo.Filtered = false;
							exportProp.ReOrder(rowInfo.RowIndex, 3);
						}
						if (rowInfo.RowKey == "Ct")
						{
							rowInfo.Filtered = false;
							exportProp.ReOrder(rowInfo.RowIndex, 4);
						}
						if (rowInfo.RowKey == "Cp")
						{
							rowInfo.Filtered = false;
							exportProp.ReOrder(rowInfo.RowIndex, 5);
						}
						break;
					
					// Any other colorspace throws while handling the first row, so nothing is
					// exported for it.
					default:
						throw new Exception("No export setup for that colorspace");
				}
			}
		}

		
	}
}
