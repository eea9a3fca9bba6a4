/*
 * Turns a source workflow action into pattern generator work. ExecuteSourceCommand parses the
 * command into SourceActions. Pattern cases build a PatternSourceCommand, which after the switch
 * is wrapped in a ContextIOCommand and passed to IOManager; the call waits only for PATTERN_SYNC.
 * Other cases act directly: they set HDR mode or properties on the source response, remove
 * connected sources, or enqueue clear-pattern and EDID commands and block on their wait handles.
 * SetupPattern resolves the first parameter as a specialty pattern key, then as a "CCRA_" name,
 * and otherwise through SetPattern, which maps it to a position index.
 */
using Cal.CalIO;
using CalAppPlatform;

using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace CalMAN_Workflow
{
	public class SourceActionAgent : ActionBase
	{
		public static void ExecuteSourceCommand(IAppAction action)
		{
			// On a failed parse, command holds default(SourceActions), so the switch acts on
			// whichever case that value matches, or on the default case.
			var currentAction = AppUtility.EnumTryParse(action.Command, out SourceActions command);

			var appContext = action.CurrentAppContext;
			var ioContext = action.IO_Context;

			PatternSourceCommand runCommand = null;
			// Relative and direct pattern commands both use the app's DataTypeOnlyRunType.
			RunType currentRunType = appContext.DataTypeOnlyRunType;
			string firstArg = null;

			// A blank first parameter stays null, so SetupPattern and SetPattern return no command
			// for it.
			if (action.Parameters.Length > 0 && !string.IsNullOrWhiteSpace(action.Parameters[0]))
			{
				firstArg = action.Parameters[0];
			}

			// Only PATTERN_SYNC sets this, making the call wait for the pattern command to finish.
			bool synchronous = false;

			switch (command)
			{
				case SourceActions.FIRST:
					runCommand = new PatternSourceRelativeCommand(currentRunType, PatternCursorMoveType.First);
					break;
				case SourceActions.LAST:
					runCommand = new PatternSourceRelativeCommand(currentRunType, PatternCursorMoveType.Last);
					break;
				case SourceActions.NEXT:
					runCommand = new PatternSourceRelativeCommand(currentRunType, PatternCursorMoveType.Next);
					break;
				case SourceActions.PREVIOUS:
					runCommand = new PatternSourceRelativeCommand(currentRunType, PatternCursorMoveType.Previous);
					break;
				case SourceActions.PATTERN:
					runCommand = SetupPattern(appContext, ioContext, runCommand, currentRunType, firstArg);
					break;
				case SourceActions.SET_HDR_MODE:
					// Parses case-insensitively. A missing or unknown mode leaves the current HDR
					// mode in place, and no pattern command is sent.
					if (action.Parameters.Length > 0 && System.Enum.TryParse(action.Parameters[0], true,
						    out HDRMetadataModes newHdrMode))
					{
						ioContext.SourceResponse.HDRMetaDataMode = newHdrMode;
					}
					break;
				case SourceActions.PATTERN_SYNC:
					runCommand = SetupPattern(appContext, ioContext, runCommand, currentRunType, firstArg);
					synchronous = true;
					break;
				case SourceActions.HIDE:
					// Hiding uses the first listed specialty pattern with Clear_SkipPatterns. With
					// no specialty patterns, nothing is sent.
					var specPatterns = ioContext.SourceResponse.SpecialtyPatterns;

					if (specPatterns != null)
					{
						var specPattern = specPatterns.FirstOrDefault();

						if (specPattern != null)
						{
							runCommand = new PatternSourceSpecialtyCommand(specPattern.Command, specPattern.Key,
								specPattern.ShortName, PatternShowTypes.Clear_SkipPatterns);
						}
					}
					break;
				case SourceActions.SetProperty:
					if (action.Parameters.Length == 2)
					{
						ioContext.SourceResponse.TrySetProperty(action.Parameters[0],
							action.Parameters[1]);
					}
					break;
				case SourceActions.DisconnectAll:
					// ToList takes a snapshot, so RemoveSource does not change the sequence being
					// iterated.
					foreach (var sourceResponse in
					         action.CurrentAppContext.TheContextManager.ConnectedSourceResponses.ToList())
					{
						action.CurrentAppContext.TheContextManager.RemoveSource(sourceResponse);
					}
					break;
				case SourceActions.ClearUserPatterns:
					// Devices without user pattern support return quietly.
					if (!action.CurrentAppContext.CurrentIOContext.SourceResponse.SupportsUserPatterns)
					{
						return;
					}
					var showDialog = false;

					// With no parameters, no dialog is shown. One parameter must parse as a bool
					// or the call returns. More than one also returns.
					if (action.Parameters.Length == 1)
					{
						if (!bool.TryParse(action.Parameters[0], out showDialog))
						{
							return;
						}
					}
					else if (action.Parameters.Length > 0)
					{
						return;
					}

					if (showDialog)
					{
						// {0} is the newline, so the three phrases appear on separate lines.
						var message = string.Format("{1}{0}{2}{0}{3}", Environment.NewLine,
							"Are you sure you want to remove all User Patterns", "associated with this device?",
							"This action cannot be undone.");
						var userCheck = "Clear User Patterns";

						var result = UI_IUserInteraction.GetUserResponse(message, userCheck, MessageBoxButtons.OKCancel,
							MessageBoxIcon.Warning);

						if (result != DialogResult.OK)
						{
							return;
						}
					}
					var clearPatternsCommand = new ContextIOCommand(new ClearCustomPatternsBasicCommand(),
						action.CurrentAppContext.CurrentIOContext);
					// Enqueued as a sync command and awaited before the case ends.
					IOManager.Instance.EnqueueSyncCommand(clearPatternsCommand);
					clearPatternsCommand.WaitHandle.WaitOne();
					break;
				case SourceActions.GetEdid:
					if (!action.CurrentAppContext.CurrentIOContext.SourceResponse.SupportsGetEdid)
					{
						return;
					}

					// Exactly one parameter is expected: the key of the user field that receives
					// the EDID.
					if (action.Parameters.Length != 1)
					{
						return;
					}

					var userFieldName = action.Parameters[0];
					var userField = action.CurrentAppContext.CurrentWorkflow.UserFieldSource.UserFields.FirstOrDefault(
							v => v.Key == userFieldName);

					if (userField == null)
					{
						return;
					}

					var getEdidCmd = new GetEdidBasicCommand();
					var getEdidIOCmd = new ContextIOCommand(getEdidCmd, action.CurrentAppContext.CurrentIOContext);
					IOManager.Instance.EnqueueSyncCommand(getEdidIOCmd);
					getEdidIOCmd.WaitHandle.WaitOne();
					var responseEdid = getEdidCmd.Edid;

					// A null or empty EDID leaves the user field's existing value untouched.
					if (!string.IsNullOrEmpty(responseEdid))
					{
						userField.Value = responseEdid;
					}

					break;

				// default will be ok here if the string contains something else. Could be CW or a pattern.
				default:
					// Goes straight to position lookup of the first parameter, skipping the
					// specialty and CCRA_ checks that SetupPattern makes.
					runCommand = SetPattern(appContext, ioContext, runCommand, currentRunType, firstArg);
					break;
			}

			if (runCommand != null)
			{
				// A synchronous run blocks on the command's wait handle. Otherwise the command is
				// handed off and the method returns at once.
				if (synchronous)
				{
					var syncCommand = new ContextIOCommand(runCommand, ioContext);
					IOManager.Instance.ExecuteAsyncCommand(syncCommand);
					syncCommand.WaitHandle.WaitOne();
				}
				else
				{
					IOManager.Instance.ExecuteAsyncCommand(new ContextIOCommand(runCommand,
						ioContext));
				}
			}
		}

		/// <summary>
		/// Determines if the first Arg matches a known CalMAN specialty pattern(per group), a "CCRA_"
		/// pattern we write out, or a positioned pattern. Action is then updated with proper PatternSourceCommand
		/// </summary>
		private static PatternSourceCommand SetupPattern(CalAppContext appContext, CalContext IO_Context,
			PatternSourceCommand patternCommand, RunType currentRunType, string firstArg)
		{
			if (firstArg != null)
			{
				var specPatterns = IO_Context.SourceResponse.SpecialtyPatterns;

				if (specPatterns != null)
				{
					// Keys are matched with ordinal string equality, so case must match exactly.
					var specPattern = specPatterns.FirstOrDefault(pattern => pattern.Key == firstArg);

					if (specPattern != null)
					{
						patternCommand = new PatternSourceSpecialtyCommand(specPattern.Command,
							specPattern.Key, specPattern.ShortName, PatternShowTypes.Replace);
					}
					else if (firstArg.Contains("CCRA_"))
					{
						// "CCRA_Red" splits into two pieces and gets the short name "Red".
						// "CCRA_Red_2" splits into three, so the whole string stays the short
						// name.
						var keyPieces = firstArg.Split('_');
						var shortName = firstArg;

						if (keyPieces.Length == 2)
						{
							shortName = keyPieces[1];
						}

						patternCommand = new PatternSourceSpecialtyCommand(firstArg, firstArg, shortName,
							PatternShowTypes.Replace);
					}
					else
					{
						patternCommand = SetPattern(appContext, IO_Context, patternCommand, currentRunType, firstArg);
					}
				}
				else
				{
					// With no specialty list, the CCRA_ check is skipped too and only position
					// lookup is tried.
					patternCommand = SetPattern(appContext, IO_Context, patternCommand, currentRunType, firstArg);
				}
			}
			return patternCommand;
		}

		private static PatternSourceCommand SetPattern(CalAppContext appContext, CalContext IO_Context,
			PatternSourceCommand patternCommand, RunType currentRunType, string firstArg)
		{
			if (firstArg != null)
			{
				var posIndex = GetPosition(firstArg, appContext, IO_Context);

				// A -1 from GetPosition means no position matched. The passed-in command is then
				// returned, which is null from each caller here.
				if (posIndex != -1)
				{
					patternCommand = new PatternSourceDirectCommand(currentRunType, posIndex);
				}
			}
			return patternCommand;
		}
	}
}
