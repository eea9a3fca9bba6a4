/*
 * Turns scripted shell commands into UI operations. It parses the command name into an
 * ApplicationShellActions value, then runs the one matching branch inside a delegate handed to
 * CalUISync.Instance.DoSendSync_. Most branches open or close panels, flyouts and find dialogs on
 * the main window, the hardware tabs or the action's app context, usually only when that context
 * is non-null. Many branches first parse their string parameters into numbers, enum values or an
 * IP address. ExecuteCommandCalculate substitutes data field values into a formula, evaluates it
 * and stores the result in a user field, while FindMeter and GetConnectionMethod support the find
 * branches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using CalAppPlatform;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    internal class ApplicationShellAgent : ActionBase
	{
		public static void ExecuteApplicationShellCommand(IAppAction action)
		{
			ApplicationShellActions actionCmd;
			// An unknown command name returns here, before anything is handed to the UI sync call.
			if (!AppUtility.EnumTryParse(action.Command, out actionCmd))
				return;

			// windowShell and theAppContext are the same context object under two names:
			// windowShell acts as the null guard and receives the Show calls, and theAppContext
			// supplies settings to FindMeter.
			var windowShell = action.CurrentAppContext;
			var theAppContext = action.CurrentAppContext;
			var mainWindow = UI_Provider.MainWindow;
			var hardwareTabs = UI_Provider.HardwareUI;
			// The branches test actionCmd in turn, so at most one runs; a return inside the lambda
			// only leaves the delegate.
			CalUISync.Instance.DoSendSync_((a) =>
			{
				if (actionCmd == ApplicationShellActions.OpenLeftPanel)
				{
					if (windowShell != null)
					{
						mainWindow.ShowMenuPanel(true);
					}
				}
				else if (actionCmd == ApplicationShellActions.OpenRightPanel)
				{
					if (windowShell != null)
					{
						mainWindow.ShowPropertiesPanel(true);
					}
				}
				else if (actionCmd == ApplicationShellActions.OpenMeterPanel)
				{
					if (windowShell != null)
					{
						hardwareTabs.SetFlyOut(HardwareFlyoutType.Meter);
					}
				}
				else if (actionCmd == ApplicationShellActions.OpenMeterInitPanel)
				{
					if (windowShell != null)
					{
						hardwareTabs.SetFlyOut(HardwareFlyoutType.MeterCal);
					}
				}
				else if (actionCmd == ApplicationShellActions.OpenSourcePanel)
				{
					if (windowShell != null)
					{
                        hardwareTabs.SetFlyOut(HardwareFlyoutType.Source);
					}
				}
				else if (actionCmd == ApplicationShellActions.OpenDisplayPanel)
				{
					if (windowShell != null)
					{
						hardwareTabs.SetFlyOut(HardwareFlyoutType.Display);
					}
				}
                else if (actionCmd == ApplicationShellActions.OpenDisplayDDCPanel)
				{
					if (windowShell != null)
					{
						hardwareTabs.SetFlyOut(HardwareFlyoutType.DDC);
					}
				}
				else if (actionCmd == ApplicationShellActions.ShowConfig)
				{
					if (windowShell != null)
					{
						// The panel type is set before the panel is shown, so it opens on
						// settings; a missing or unparsable first parameter leaves the config
						// panel's current mode as it was.
						mainWindow.RightPanelType = SidePanelType.SETTINGS;
						PreferencesPanelModes selectedPanelMode;
						if (action.Parameters.Length > 0 && AppUtility.EnumTryParse(action.Parameters[0], out selectedPanelMode))
						{
							mainWindow.ConfigPanel.PanelMode = selectedPanelMode;
						}

						mainWindow.ShowPropertiesPanel(true);
					}
				}
				else if (actionCmd == ApplicationShellActions.ShowHelp)
				{
					if (windowShell != null)
					{
						mainWindow.RightPanelType = SidePanelType.HELP;
						mainWindow.ShowPropertiesPanel(true);
					}
				}
				else if (actionCmd == ApplicationShellActions.ChangeLanguage)
				{
					if (windowShell != null)
					{
						// ChangeLanguage needs exactly one parameter; ValidateAction reports any
						// other count and the branch stops.
						if (!ValidateAction(action, 1))
							return;
						var selectedLanguage = action.Parameters[0];
						// The requested language must match a supported language's Name exactly,
						// since == compares case-sensitively.
						var lang = LanguageManager.SupportedLanguages.FirstOrDefault(l => l.Name == selectedLanguage);
						if (lang != null)
						{
							LanguageManager.SetSelectedLanguage(lang);
							string message = Localizer.LOC("RESTART_APP_FOR_LANG_MSG");
							string caption = Localizer.LOC("RESTART_APP_FOR_LANG_CAPTION");
							// The new language is stored whether or not the user agrees; the UI
							// shuts down only on a Yes answer.
							var result = UI_IUserInteraction.GetUserResponse(message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
							if (result == DialogResult.Yes)
								UI_Provider.ShutDownUI();
						}
						else
						{
							string msg = string.Format(Localizer.LOC("LANG_NOT_AVAILABLE_MSG"), selectedLanguage);
							string cap = Localizer.LOC("LANG_NOT_AVAILABLE_CAPTION");
							UI_IUserInteraction.ShowUserMessage(msg, cap, MessageBoxIcon.Hand);
						}
					}
				}
				else if (actionCmd == ApplicationShellActions.Calculate)
				{
					// There is no windowShell check here because ExecuteCommandCalculate checks
					// CurrentAppContext itself.
					ExecuteCommandCalculate(action);			
				}
				else if (actionCmd == ApplicationShellActions.DebugHook)
				{
					// Logging defaults to on, and only a first parameter of "false" in any letter
					// case turns it off, so "False" gives false while "0" or no parameter gives
					// true.
					bool LogCompletedPatterns = true;
					if (action.Parameters.Length > 0 && action.Parameters[0].ToLower() == "false")
					{
						LogCompletedPatterns = false;
					}

					action.IO_Context.DisplayResponse.Display.CGT = LogCompletedPatterns;
				}
				else if (actionCmd == ApplicationShellActions.ShowWifi)
				{
					if (windowShell != null)
					{
						// wifi_i defaults to 0 and wifi_ch to -1, so the parameters "2" give
						// ShowNetConfig(2, -1) and "2","6" give (2, 6); more than two parameters,
						// or any value that fails to parse, means no call at all.
						var wifi_i = 0;
						var wifi_ch = -1;
						var valid = true;

						if (action.Parameters.Length > 2)
						{
							valid = false;
						}

						if (valid && action.Parameters.Length >= 2)
						{
							if (!int.TryParse(action.Parameters[1], out wifi_ch))
							{
								valid = false;
							}
						}

						if (valid && action.Parameters.Length >= 1)
						{
							if (!int.TryParse(action.Parameters[0], out wifi_i))
							{
								valid = false;
							}
						}

						if (valid)
						{
							windowShell.ShowNetConfig(wifi_i, wifi_ch);
						}
					}

				}
				else if (actionCmd == ApplicationShellActions.ShowUserMessage)
				{
					if (windowShell != null)
					{
						if (action.Parameters.Length > 0)
						{
							// Both message and caption are treated as localization keys; the
							// caption stays empty without a second parameter, and the icon is
							// Information unless a third parameter names a MessageBoxIcon.
							var message = Localizer.LOC(action.Parameters[0]);
							var caption = string.Empty;
							if (action.Parameters.Length > 1)
							{
								caption = Localizer.LOC(action.Parameters[1]);
							}
							var icon = MessageBoxIcon.Information;
							if (action.Parameters.Length > 2)
							{
								Enum.TryParse<MessageBoxIcon>(action.Parameters[2], out icon);
							}

							UI_IUserInteraction.ShowUserMessage(message, caption, icon);
						}
					}
				}
				else if (actionCmd == ApplicationShellActions.OpenHelpTopic)
				{
					int helpTopicID = 0;
					// A missing or non-numeric topic id opens nothing.
					if (action.Parameters.Length > 0 && action.Parameters[0] != null && int.TryParse(action.Parameters[0], out helpTopicID))
					{
						CalAppContext.RoboHelp.OpenHelpTopic(helpTopicID);
					}
				}
				else if (actionCmd == ApplicationShellActions.CloseLeftPanel)
				{
					if (windowShell != null)
					{
						mainWindow.CloseLeftPanel();
					}
				}
				else if (actionCmd == ApplicationShellActions.CloseRightPanel)
				{
					if (windowShell != null)
					{
						mainWindow.CloseRightPanel();
					}
				}
				else if (actionCmd == ApplicationShellActions.OpenPatternWindow)
				{
					if (windowShell != null)
					{
						windowShell.ShowPatternWindow();
					}
				}
				else if (actionCmd == ApplicationShellActions.OpenPatternWindow_FS_Secondary)
				{
					if (windowShell != null)
					{
						windowShell.ShowPatternWindowSecondaryScreen();
					}
				}
				else if (actionCmd == ApplicationShellActions.PowerLineStatus)
				{
					// The warning appears only when the power line reports Offline; its caption is
					// a literal rather than a localized string.
					if (AppUtility.PowerLineStatus == PowerLineStatus.Offline)
					{
						UI_IUserInteraction.ShowUserMessage(Localizer.LOC("POWER_LINE_STATUS"), "Warning", MessageBoxIcon.Warning);
					}
				}
				else if (actionCmd == ApplicationShellActions.EditCalibration)
				{
					// Unlike the panel branches, the Edit and New branches call the context
					// without a null check.
					action.CurrentAppContext.EditCalibration();
				}
				else if (actionCmd == ApplicationShellActions.EditCurrentIdentity)
				{
					action.CurrentAppContext.EditCurrentIdentity();
				}
				else if (actionCmd == ApplicationShellActions.EditCurrentCalibrator)
				{
					action.CurrentAppContext.EditCurrentCalibrator();
				}
				else if (actionCmd == ApplicationShellActions.EditCurrentClient)
				{
					action.CurrentAppContext.EditCurrentClient();
				}
				else if (actionCmd == ApplicationShellActions.EditCurrentLocation)
				{
					action.CurrentAppContext.EditCurrentLocation();
				}
				else if (actionCmd == ApplicationShellActions.EditCurrentDisplaySystem)
				{
					action.CurrentAppContext.EditCurrentDisplaySystem();
				}
				else if (actionCmd == ApplicationShellActions.NewDisplaySystem)
				{
					action.CurrentAppContext.NewDisplaySystem(false);
				}
				else if (actionCmd == ApplicationShellActions.NewDisplaySystemArray)
				{
					// With three or more parameters, the first two are passed as strings and the
					// third goes through Convert.ToBoolean, which throws FormatException for text
					// other than true or false; that exception is shown to the user. Fewer
					// parameters create an array with no preset values.
					if (action.Parameters.Length >= 3)
					{
						try
						{
							action.CurrentAppContext.NewDisplaySystem(true, action.Parameters[0], action.Parameters[1], Convert.ToBoolean(action.Parameters[2]));
						}
						catch (FormatException fe)
						{
							UI_IUserInteraction.ShowUserMessage(fe.Message, "Error", MessageBoxIcon.Error);
						}
					}
					else
					{
						action.CurrentAppContext.NewDisplaySystem(true);
					}
				}
				else if (actionCmd == ApplicationShellActions.EditCurrentDisplay)
				{
					action.CurrentAppContext.EditCurrentDisplay();
				}
				else if (actionCmd == ApplicationShellActions.FindMeter)
				{
					if (windowShell != null)
					{
						// One numeric parameter opens the dialog preset with that mask, and a
						// single "true" repeats the last search saved in UI preferences. Three
						// parameters with numeric first and third search directly and ignore the
						// second: "5","x","3" gives FindMeter(ctx, 5, 3). Each of these returns,
						// so only the other forms reach the plain dialog at the end.
						int serialMask = 0;
						if (action.Parameters.Length == 1)
						{
							if (int.TryParse(action.Parameters[0], out serialMask))
							{
								windowShell.ShowFindMeter(serialMask);
								return;
							}
							else if (action.Parameters[0].ToString().ToLower() == "true")
							{
								FindMeter(theAppContext, theAppContext.CurrentAppSettings.UI_Preferences.LastMeterSearchMask, theAppContext.CurrentAppSettings.UI_Preferences.LastMeterComPortSearch);
								return;
							}
						}
						else if (action.Parameters.Length == 3 && int.TryParse(action.Parameters[0], out serialMask))
						{
							int comPort = 0;
							if (int.TryParse(action.Parameters[2], out comPort))
							{
								FindMeter(theAppContext, serialMask, comPort);
								return;
							}
						}

						windowShell.ShowFindMeter();
					}
				}
				else if (actionCmd == ApplicationShellActions.FindMeterUSB)
				{
					if (windowShell != null)
					{
						windowShell.ShowFindMeterUSB();
					}
				}
				else if (actionCmd == ApplicationShellActions.FindSource)
				{
					if (windowShell != null)
					{
						// A numeric first parameter is the serial mask: a second parameter alone
						// is a port string, while with three the second is a connection method and
						// the third is passed through.
						if (action.Parameters.Length > 0)
						{
							int serialMask = 0;
							if (int.TryParse(action.Parameters[0], out serialMask))
							{
								var port = string.Empty;
								if (action.Parameters.Length == 2)
								{
									port = action.Parameters[1];
									windowShell.ShowFindSource(serialMask, port);
								}
								else if (action.Parameters.Length == 3)
								{
									var connectionMethod = GetConnectionMethod(action.Parameters[1]);                                                                      

									windowShell.ShowFindSource(serialMask, connectionMethod, action.Parameters[2]);
								}
								else
								{
									windowShell.ShowFindSource(serialMask);
								}
							}
							else if (IPAddress.TryParse(action.Parameters[0], out var ip))
							{
								// When the first parameter is an IP address, every later parameter
								// must be an integer sensor mask; a parse failure sets mask to -1,
								// which the check below treats as no call. An address alone leaves
								// mask at 0 and opens the dialog with an empty list.
								List<int> sensor_serialMasks = new List<int>();
								int mask = 0;
								for (int i = 1; i < action.Parameters.Length; i++)
								{                                    
									if (!int.TryParse(action.Parameters[i], out mask))
									{
                                        mask = -1;
										break;
									}
									sensor_serialMasks.Add(mask);
                                }
                                if (mask >= 0)
                                {
                                    windowShell.ShowFindSource(action.Parameters[0], sensor_serialMasks);
                                }
                            }
							else
							{
								windowShell.ShowFindSource();
							}
						}
						else
						{
							windowShell.ShowFindSource();
						}
					}
				}
				else if (actionCmd == ApplicationShellActions.FindDisplay)
				{
					if (windowShell != null)
					{
						// The forms mirror FindSource, plus a four-parameter form whose third and
						// fourth values must be integers. If they are not, the call falls through
						// to the mask-only dialog.
						if (action.Parameters.Length > 0)
						{
							int serialMask = 0;
							if (int.TryParse(action.Parameters[0], out serialMask))
							{
								if (action.Parameters.Length == 2)
								{
									windowShell.ShowFindDisplay(serialMask, action.Parameters[1]);
								}
								else if (action.Parameters.Length == 3)
								{
									var connectionMethod = GetConnectionMethod(action.Parameters[1]);
									windowShell.ShowFindDisplay(serialMask, connectionMethod, action.Parameters[2]);
								}
								else if (action.Parameters.Length == 4 && int.TryParse(action.Parameters[2], out var cont) && int.TryParse(action.Parameters[3], out var win))
								{
									windowShell.ShowFindDisplay(serialMask, action.Parameters[1], cont, win);
								}
								else
								{
									windowShell.ShowFindDisplay(serialMask);
								}
							}
							else
							{
								windowShell.ShowFindDisplay();
							}
						}
						else
						{
							windowShell.ShowFindDisplay();
						}
					}
				}
				else if (actionCmd == ApplicationShellActions.FindClient)
				{
					if (windowShell != null)
					{
						windowShell.ShowFindClient();
					}
				}
				else if (actionCmd == ApplicationShellActions.Set_App_Mode)
				{

					// A first parameter that isn't a WindowDisplayModes name leaves the current
					// window mode unchanged.
					WindowDisplayModes selectedDisplayMode;
					if (action.Parameters.Length > 0 && AppUtility.EnumTryParse(action.Parameters[0], out selectedDisplayMode))
					{
						windowShell.CurrentWindowMode = selectedDisplayMode;
					}
				}
				else if (actionCmd == ApplicationShellActions.CounterIncrement)
				{
					if (action.Parameters.Length > 0)
					{
						windowShell.CounterIncrement(action.Parameters[0]);
					}
				}
				else if (actionCmd == ApplicationShellActions.Set_App_Start_Mode)
				{
					// Only the stored preference changes here; nothing in this branch reloads the
					// workflow.
					AppWorkflowLoadModes selectedWorkflowLoadMode;
					if (action.Parameters.Length > 0 && AppUtility.EnumTryParse(action.Parameters[0], out selectedWorkflowLoadMode))
					{
						action.CurrentAppContext.CurrentAppSettings.UI_Preferences.WorkflowLoadMode = selectedWorkflowLoadMode;
					}
				}
				else if (actionCmd == ApplicationShellActions.Start_Calibration_Session)
				{
					if (action.Parameters.Length > 0)
					{
						windowShell.ShowStartCalibration(action.Parameters[0]);
					}
					else
					{
						windowShell.ShowStartCalibration();
					}
				}
				else if (actionCmd == ApplicationShellActions.ExitApplication)
				{
					UI_Provider.ShutDownUI();
				}

			});
		}

        /// <summary>
        /// Requires an exact parameter count, and the error message reports the command name and
        /// the expected count.
        /// </summary>
        private static bool ValidateAction(IAppAction action, int expectedParams)
        {
            if (action.Parameters.Length != expectedParams)
            {
                string message = string.Format(Localizer.LOC("INVALID_ACTION_PARAMS_COUNT_MSG"), action.Command, expectedParams);
                string caption = Localizer.LOC("INVALID_ACTION_PARAMS_CAPTION");

                UI_IUserInteraction.ShowUserMessage(message, caption, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }
        private static void ExecuteCommandCalculate(IAppAction action)
		{
			// The calculation reads RawParameters: target field name, then a formula, then any
			// number of data field tokens. Fewer than two values returns silently.
			if (action.CurrentAppContext == null || action.RawParameters.Length < 2)
				return;
			
			var ParserDataProvider = new BasicDataFieldProviderSource(action.CurrentAppContext, action.CurrentAppContext.CurrentIOContext);
            // The fixed en-US culture is passed to the field lookup so that substituted values
            // don't depend on the user's regional settings.
            CultureInfo EN_Culture = new CultureInfo("en-US");
            var target = action.RawParameters[0];
			var formula = action.RawParameters[1];
			// Token r replaces every "{r-2}" in the formula. For example,
			// "Total","{0}*{1}","A","B" with A=2 and B=3.5 gives "2*3.5", which evaluates to "7".
			// The first token that can't be resolved shows an error, and the formula is never
			// evaluated.
			for (int r = 2; r < action.RawParameters.Length; r++)
			{
				var currentToken = action.RawParameters[r];
				if (TryGetDataFieldValueAsString(ParserDataProvider, currentToken, out var result, EN_Culture))
				{
					var search = "{" + (r - 2) + "}";
					formula = formula.Replace(search, result);
				}
				else
				{
                    string message = string.Format(Localizer.LOC("CMD_CALCULATE_UNKNOWN_PARAMETER_MSG"),
                            Environment.NewLine, action.OriginalString, currentToken);
                    string caption = Localizer.LOC("CMD_CALCULATE_UNKNOWN_PARAMETER_CAPTION");

                    UI_IUserInteraction.ShowUserMessage(message, caption, MessageBoxIcon.Error);
                    return;
				}
			}

            DataTable dataTable = new DataTable();
			try
			{
				// DataTable.Compute with an empty filter just evaluates the expression; syntax
				// errors and failures in TrySetField land in the catch below.
				string value = dataTable.Compute(formula, string.Empty).ToString();

				// The target must be a field the user field source accepts; otherwise the
				// unknown-parameter message names the target instead of a token.
				if (!action.CurrentAppContext.CurrentWorkflow.UserFieldSource.TrySetField(target, value))
				{
                    string message = string.Format(Localizer.LOC("CMD_CALCULATE_UNKNOWN_PARAMETER_MSG"),
                        Environment.NewLine, action.OriginalString, target);
                    string caption = Localizer.LOC("CMD_CALCULATE_UNKNOWN_PARAMETER_CAPTION");

                    UI_IUserInteraction.ShowUserMessage(message, caption, MessageBoxIcon.Error);
                    return;
				}
			}
			catch (Exception e)
			{
                string message = string.Format(Localizer.LOC("CMD_CALCULATE_CALC_FAILED_MSG"),
                        Environment.NewLine, action.OriginalString, formula, e.Message);
                string caption = Localizer.LOC("CMD_CALCULATE_CALC_FAILED_CAPTION");

                UI_IUserInteraction.ShowUserMessage(message, caption, MessageBoxIcon.Error);
            }
		}

		static void FindMeter(CalAppContext theAppContext, int serialMask, int port)
		{
			// The mask and port are saved before the search, which is what lets a later FindMeter
			// "true" repeat this search.
			theAppContext.CurrentAppSettings.UI_Preferences.LastMeterSearchMask = serialMask;
			theAppContext.CurrentAppSettings.UI_Preferences.LastMeterComPortSearch = port;
			theAppContext.TheContextManager.GetMetersSerial(serialMask, port);
		}

		/// <summary>
		/// The parameter is tried first as an enum name and then as an integer cast directly to
		/// ConnectionMethod, so "2" gives (ConnectionMethod)2 even if no member has that value. Any
		/// other text gives COM.
		/// </summary>
		static ConnectionMethod GetConnectionMethod(string arg)
		{
			ConnectionMethod connectionMethod;
			if (AppUtility.EnumTryParse(arg, out connectionMethod))
			{
				return connectionMethod;
			}
			else
			{
				int value;
				if (int.TryParse(arg, out value))
				{
					return (ConnectionMethod)value;
				}
				return ConnectionMethod.COM;
			}
		}
	}
}
