/*
 * View model for editing the configuration manager's list of disc players and teaching each
 * player's commands through a UIRT IR device. Selecting a player cascades to its first command,
 * which in turn refreshes CommandInstruction. Add, copy and remove change the configuration
 * manager's list, raise SupportedDVDPlayers and move the selection. StartLearn raises InLearn and
 * passes FinishIRCommand to the device as the callback that lowers it.
 */
using System;
using System.Linq;
using System.ComponentModel;

using Cal.CalIO;

using CalAppPlatform;

namespace CalMAN_Workflow
{
    public class Disc_IR_EditorVM : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public Disc_IR_EditorVM(ChildWindowBaseVM theAppContext)
        {
            this.theAppContext = theAppContext;
            this.contextManager = theAppContext.TheContextManager;
            this.configManager = theAppContext.TheConfigurationManager;
            myUIRT = configManager.GetUIRT();
            OnPropertyChanged("MyUIRT");
            // Goes through the property so the first command is selected too. On an empty player
            // list FirstOrDefault gives null, which equals the initial null, so nothing is raised
            // and CurrentCommand stays null.
            this.CurrentPlayer = this.configManager.SupportedDVDPlayers.FirstOrDefault();
        }

        #region Public Methods

        public void AddNewPlayer()
        {
            // Manufacturer and model both start as the localized "unknown" text.
            DVDPlayer thePlayer = new DVDPlayer(Localizer.LOC("DISC_EDITOR_UNKNOWN"), Localizer.LOC("DISC_EDITOR_UNKNOWN"));
            this.configManager.AddDVDPlayer(thePlayer);
            OnPropertyChanged("SupportedDVDPlayers");
            this.CurrentPlayer = thePlayer;
        }

        public void CopyCurrentPlayer()
        {
            // Prefixes the localized "copy of" text to the manufacturer, keeps the model and
            // copies the commands. This needs a selected player, because currentPlayer is
            // dereferenced without a check.
            DVDPlayer thePlayer = new DVDPlayer(Localizer.LOC("DISC_EDITOR_COPY_OF") + currentPlayer.Manufacture, currentPlayer.Model);
            thePlayer.CopyCommandsFrom(currentPlayer);
            this.configManager.AddDVDPlayer(thePlayer);
            OnPropertyChanged("SupportedDVDPlayers");
            this.CurrentPlayer = thePlayer;
        }

        public void RemoveCurrentPlayer()
        {
            // A non-editable player stays in the list, but the selection still resets to the first
            // player.
            if(currentPlayer.Editable)
            {
                this.configManager.RemoveDVDPlayer(currentPlayer);
            }

            this.CurrentPlayer = this.configManager.SupportedDVDPlayers.FirstOrDefault();
            OnPropertyChanged("SupportedDVDPlayers");
        }

        #endregion

        #region Public Properties
        public ChildWindowBaseVM TheAppContext { get { return theAppContext; } }

        /// <summary>
        /// ToArray returns a fresh snapshot on each read, so bindings see list changes only after
        /// SupportedDVDPlayers is raised.
        /// </summary>
        public DVDPlayer[] SupportedDVDPlayers { get { return this.configManager.SupportedDVDPlayers.ToArray(); } }
        
        public DVDPlayer CurrentPlayer 
        { 
            get 
            { 
                return this.currentPlayer; 
            }
            set 
            {
                if (this.currentPlayer != value)
                {
                    this.currentPlayer = value;
                    OnPropertyChanged("CurrentPlayer");

                    // Takes the player's first command, so a player needs at least one command. A
                    // null player gives a null command.
                    this.CurrentCommand = this.currentPlayer?.Commands[0];
                }
            } 
        }

        public DVDCommand CurrentCommand 
        { 
            get 
            {
                return this.currentCommand; 
            }
            set 
            {
                if (this.currentCommand != value)
                {
                    this.currentCommand = value;
                    OnPropertyChanged("CurrentCommand");
                    // CommandInstruction is derived from currentCommand, so both notifications are
                    // raised together.
                    OnPropertyChanged("CommandInstruction");
                }                
            } 
        }

        public bool InLearn
        {
            get { return this.inLearn; }
        }

        public string CommandInstruction 
        {
            get
            {
                if (this.currentCommand != null)
                    return Localizer.LOC("DISC_EDITOR_INSTRUCTION").Replace("{0}", ConvertorHelpers.DVDCommandToString(currentCommand.Command));
                return "";
            }
        }

        public bool IR_Available { get { return this.myUIRT.Status == HardwareConnectionStatus.Connected; } }

        public bool ConnectUIRT()
        {
            // Asks the configuration manager for a new response object on each call. It then
            // applies the same Connected test as IR_Available.
            this.myUIRT = configManager.GetUIRT();
            OnPropertyChanged("MyUIRT");
            OnPropertyChanged("IR_Available");
            return myUIRT.Status == HardwareConnectionStatus.Connected;
        }

        public UIRT_Response MyUIRT { get { return myUIRT; } }
        #endregion

        #region Private Methods
        private void OnPropertyChanged(String propertyName)
        {
            if(PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #region Learning
        public void CancelLearn()
        {
            // Does not clear inLearn here. InLearn returns to false only when FinishIRCommand
            // runs.
            this.myUIRT.UIRT.CancelCurrentLearn();
        }

        public void StartLearn()
        {
            this.inLearn = true;
            OnPropertyChanged("InLearn");
            this.myUIRT.UIRT.BeginLearnDVDCommand(this.currentCommand, FinishIRCommand);
        }

        /// <summary>
        /// The state argument is ignored. Only the flag and its notification change.
        /// </summary>
        protected void FinishIRCommand(System.Object state)
        {
            this.inLearn = false;
            OnPropertyChanged("InLearn");
        }
        #endregion
        #endregion

        #region Private Fields

        private ChildWindowBaseVM theAppContext;
        private ConfigurationManager configManager;
        private ContextManager contextManager;
        private UIRT_Response myUIRT;
        private DVDPlayer currentPlayer;
        private DVDCommand currentCommand;
        private bool inLearn = false;

        #endregion
    }

    /// <summary>
    /// Maps each command value to its localized label. Values without a case fall back to the enum
    /// name.
    /// </summary>
    public static class ConvertorHelpers
    {
        public static String DVDCommandToString(DVDCommands command)
        {
            switch (command)
            {
                case DVDCommands.Menu:
                    return Localizer.LOC("DISC_EDITOR_Menu");
                case DVDCommands.Up:
                    return Localizer.LOC("DISC_EDITOR_Up");
                case DVDCommands.Down:
                    return Localizer.LOC("DISC_EDITOR_Down");
                case DVDCommands.Left:
                    return Localizer.LOC("DISC_EDITOR_Left");
                case DVDCommands.Right:
                    return Localizer.LOC("DISC_EDITOR_Right");
                case DVDCommands.Next:
                    return Localizer.LOC("DISC_EDITOR_Next");
                case DVDCommands.Prev:
                    return Localizer.LOC("DISC_EDITOR_Prev");
                case DVDCommands.Enter:
                    return Localizer.LOC("DISC_EDITOR_Enter");
                case DVDCommands.Play:
                    return Localizer.LOC("DISC_EDITOR_Play");
                case DVDCommands.Pause:
                    return Localizer.LOC("DISC_EDITOR_Pause");
                case DVDCommands.Stop:
                    return Localizer.LOC("DISC_EDITOR_Stop");

                default:
                    return command.ToString();
            }
        }
    }
}
