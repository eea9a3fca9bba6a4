/*
 * Applies a workflow action's option command to the current IO context's options. The command text
 * is parsed into OptionActions and switched on. Most cases write straight onto ioContext.Options.
 * The target import, export and edit cases run their dialogs through CalUISync.
 * AutoCreateCustomTargets builds a temporary gamut editor view model and copies its resulting
 * gamut into the options. Parameters that may name data fields are resolved through a
 * BasicDataFieldProviderSource built from both contexts.
 */
using Cal.CalIO;
using CalAppPlatform;

using System;

using System.Threading;
using System.Linq;

namespace CalMAN_Workflow
{
	public class OptionsActionAgent : ActionBase
	{
		public static void ExecuteOptionsCommand(IAppAction action)
		{
			CalAppContext appContext = action.CurrentAppContext;
			CalContext ioContext = action.IO_Context;

			// Command text that does not match an OptionActions member ends the call with nothing
			// changed.
			if (!Enum.TryParse(action.Command, out OptionActions command))
			{
				return;
			}

			switch (command)
			{
				case OptionActions.SetTargetBlackToAmbientRatio:
					if (action.RawParameters.Length > 0)
					{
						// The ratio scales the measured ambient Y offset. For example, an offset
						// of 0.5 with a ratio of 0.2 gives a black target of 0.1.
						if (TryResolveToDouble(new BasicDataFieldProviderSource(appContext, ioContext), action.RawParameters[0], out var ratio))
						{
							var targetBlack = ioContext.Options.AmbientOffset_Y * ratio;

							// A negative ratio or a NaN offset would give an unusable target, so
							// it is clamped to zero. For example, a ratio of -1 with an offset of
							// 0.5 gives -0.5, which becomes 0.
							if (targetBlack < 0 || double.IsNaN(targetBlack))
							{
								targetBlack = 0;
							}

							// Clears UseMeasuredBlack alongside setting the target, as
							// SetUseTargetBlack does.
							ioContext.Options.UseMeasuredBlack = false;
							ioContext.Options.BlackLevelTarget = targetBlack;
						}
					}
					break;
				case OptionActions.LoadTargetsFromWorkstation:
					ioContext.Options.SetFromTargets(appContext.ActiveCalibrationSession.Workstation.AuxData.Targets);
					break;
				case OptionActions.ImportTargets:
					// Each of these UI actions is sent through CalUISync as a SendOrPostCallback
					// whose state argument is ignored.
					CalUISync.Instance.DoSendSync_(new SendOrPostCallback(unused => { appContext.ImportTargets(); }));
					break;
				case OptionActions.ExportTargets:
					CalUISync.Instance.DoSendSync_(new SendOrPostCallback(unused => { appContext.ExportTargets(); }));
					break;
				case OptionActions.EditTargets:
					CalUISync.Instance.DoSendSync_(new SendOrPostCallback(unused => { appContext.ShowGamutTargetEditor(); }));
					break;
				case OptionActions.ImportDVGoldenReference:
					CalUISync.Instance.DoSendSync_(new SendOrPostCallback(unused => { appContext.ImportDVGoldenReference(); }));
					break;
				case OptionActions.AutoCreateCustomTargets:
					// Both view models are disposed when the case ends. The editor is built on the
					// child window view model.
					using (var childWindowBaseVm = new ChildWindowBaseVM(appContext))
					{
						using (var gamutTargetEditorVm = new GamutTargetEditorVM(childWindowBaseVm))
						{
							bool addCrosshatch = false;

							if (action.RawParameters.Length >= 1)
							{
								// bool.TryParse yields false on bad text, so a missing or
								// unparsable first parameter means no crosshatch.
								bool.TryParse(action.RawParameters[0], out addCrosshatch);
							}

							gamutTargetEditorVm.NewGamutIsTemp = true;
							gamutTargetEditorVm.SetupQuickGamut(addCrosshatch);

							if (action.RawParameters.Length >= 2)
							{
								// The optional second parameter picks a black and white ramp by
								// LevelFamily key. With no match, the selection made by
								// SetupQuickGamut stays.
								var levels = gamutTargetEditorVm.BlackAndWhiteRamps.FirstOrDefault(
									l => l.LevelFamily.Key == action.RawParameters[1]);

								if (levels != null)
								{
									gamutTargetEditorVm.GamutContext.Options.SelectedGrayscaleLevels = levels;
								}
							}

							// Blocks until the gamut read signals, so CurrentGamut is filled
							// before the white point override and the copy into the options.
							gamutTargetEditorVm.ReadAllGamutData().WaitOne();

							if (action.RawParameters.Length >= 3 &&
							    AppUtility.EnumTryParse(action.RawParameters[2], out WhitePointTargets whiteMode))
							{
								gamutTargetEditorVm.CurrentGamut.White.WhitePointType = whiteMode;
							}

							// Hands the editor's CurrentGamut to the options before both view
							// models are disposed.
							ioContext.Options.GamutCoordinates = gamutTargetEditorVm.CurrentGamut;
						}
					}
					break;
				case OptionActions.SetUseMeasuredBlack:
					ioContext.Options.UseMeasuredBlack = true;
					break;
				case OptionActions.SetUseTargetBlack:
					ioContext.Options.UseMeasuredBlack = false;
					break;
				case OptionActions.SetUseMeasuredWhite:
					ioContext.Options.UseMeasuredWhite = true;
					break;
				case OptionActions.SetUseTargetWhite:
					ioContext.Options.UseMeasuredWhite = false;
					break;
				case OptionActions.SetUniformityFromDisplayWay:
					// Uniformity grid dimensions are taken from the display's wall row and column
					// counts.
					var rows = ioContext.DisplayResponse.WallRows;
					var cols = ioContext.DisplayResponse.WallCols;
					ioContext.Options.UniformityRows = rows;
					ioContext.Options.UniformityColumns = cols;
					break;
				case OptionActions.SetProperty:
					// The first parameter names the option property. The second is resolved
					// through data fields before being applied.
					if (action.RawParameters.Length == 2)
					{
						TryGetDataFieldValueAsString(
							new BasicDataFieldProviderSource(appContext, ioContext),
							action.RawParameters[1],
							out var value);

						ioContext.Options.TrySetProperty(action.RawParameters[0], value);
					}
					break;
				case OptionActions.SetAvailableGrayscaleTwoPointByKey:
					// Uses Parameters rather than RawParameters. A key with no matching available
					// level leaves the selection unchanged.
					if (action.Parameters.Length > 0)
					{
						var key = action.Parameters[0];

						var levels = action.IO_Context.Options.AvailableGrayscaleLevels.FirstOrDefault(
							l => l.LevelFamily.Key == key);

						if (levels != null)
						{
							action.IO_Context.Options.SelectedGrayscaleLevels = levels;
						}
					}
					break;
				case OptionActions.SetAppPrefProperty:
				{
					// Same as SetProperty, but applied to the UI options reached through the
					// IOptionsForIO cast.
					TryGetDataFieldValueAsString(
						new BasicDataFieldProviderSource(appContext, ioContext),
						action.RawParameters[1],
						out var value);

					((IOptionsForIO)ioContext.Options).UI_Options.TrySetProperty(action.RawParameters[0], value);
				}

					break;
				case OptionActions.SetHistoryCount:
					if (action.RawParameters.Length > 0)
					{
						TryGetDataFieldValueAsString(
							new BasicDataFieldProviderSource(appContext, ioContext), action.RawParameters[0], out var count);

						// A resolved value that is not an integer leaves HistoryPointCount
						// unchanged.
						if (int.TryParse(count, out var historyCount))
						{
							ioContext.Options.HistoryPointCount = historyCount;
						}
					}
					break;
			}
		}
	}
}
