using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Cal.CalIO
{
    // The IR transceiver and the disc players it drives: the shipped players (Config/DVDPlayers.xml beside the program, not
    // editable) and the user's (DVDPlayers.xml in the data folder), with the learned IR code of each button.
    public partial class ConfigurationManager
    {
        private readonly object dvdSync = new object();
        private List<DVDPlayer> dvdPlayers;
        private UIRT_Response uirt;

        private string UserPlayersPath { get { return Path.Combine(UsersFileInfo.DataFolder, "DVDPlayers.xml"); } }
        private string ShippedPlayersPath { get { return Path.Combine(LoaderFileInfo.ConfigFolder, "DVDPlayers.xml"); } }

        // The USB-UIRT transceiver (one per program).
        public UIRT_Response GetUIRT()
        {
            return uirt ?? (uirt = new UIRT_Response(new UsbUirt()));
        }

        public IEnumerable<DVDPlayer> SupportedDVDPlayers
        {
            get
            {
                lock (dvdSync)
                    return LoadPlayers().ToList();
            }
        }

        public void AddDVDPlayer(DVDPlayer player)
        {
            if (player == null)
                throw new ArgumentNullException(nameof(player));
            lock (dvdSync)
            {
                LoadPlayers().Add(player);
                SaveDVDPlayers();
            }
        }

        public void RemoveDVDPlayer(DVDPlayer player)
        {
            lock (dvdSync)
            {
                if (player != null && player.Editable && LoadPlayers().Remove(player))
                    SaveDVDPlayers();
            }
        }

        // Writes the user's players with their learned codes.
        public void SaveDVDPlayers()
        {
            lock (dvdSync)
            {
                var root = new XElement("DVDPlayers", LoadPlayers().Where(p => p.Editable).Select(p =>
                    new XElement("Player", new XAttribute("Manufacture", p.Manufacture ?? ""), new XAttribute("Model", p.Model ?? ""),
                        p.Commands.Where(c => c.IsLearned).Select(c =>
                            new XElement("Command", new XAttribute("Name", c.Command.ToString()), new XAttribute("IRCode", c.IRCode))))));
                Directory.CreateDirectory(UsersFileInfo.DataFolder);
                root.Save(UserPlayersPath);
            }
        }

        private List<DVDPlayer> LoadPlayers()
        {
            if (dvdPlayers == null)
            {
                dvdPlayers = new List<DVDPlayer>();
                dvdPlayers.AddRange(ReadPlayers(ShippedPlayersPath, false));
                dvdPlayers.AddRange(ReadPlayers(UserPlayersPath, true));
            }
            return dvdPlayers;
        }

        private static IEnumerable<DVDPlayer> ReadPlayers(string path, bool editable)
        {
            if (!File.Exists(path))
                yield break;
            foreach (var element in XDocument.Load(path).Root.Elements("Player"))
            {
                var player = new DVDPlayer((string)element.Attribute("Manufacture"), (string)element.Attribute("Model"), editable);
                foreach (var code in element.Elements("Command"))
                {
                    DVDCommands name;
                    if (Enum.TryParse((string)code.Attribute("Name"), out name))
                    {
                        var command = player.Commands.FirstOrDefault(c => c.Command == name);
                        if (command != null)
                            command.IRCode = (string)code.Attribute("IRCode");
                    }
                }
                yield return player;
            }
        }
    }
}
