using System;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Storage;

namespace Lacrosse
{
    /// <summary>
    /// The player's options, kept in "UserSettings.xml" in the game's storage container. Every
    /// value is a public field so XmlSerializer writes it, and so the menus can pass a field by
    /// ref (see ToggleSettingsBoolValue).
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// The Options menu toggles between the two values. It is sent over the network as a
        /// byte, so the values keep their order.
        /// </summary>
        public enum Difficulty
        {
            eEasy,
            eHard,
        };

        /// <summary>
        /// Seconds per quarter. The Options menu steps through 60, 90, 150 and 300 (10 is kept
        /// when found); anything else goes back to 90.
        /// </summary>
        public int QuarterLength = 90;
        public Difficulty DifficultyLevel = Difficulty.eEasy;
        public bool RumbleOn = true;
        public bool AutoPlayerSwitchOnDefence = true;
        public bool AftertouchOn = true;

        /// <summary>
        /// Index into the camera's offsets, names and SideOnCamera tables. Camera clamps it back
        /// to 0 when it is out of range.
        /// </summary>
        public int CameraMode = 0;
        public bool CameraSwapAtEndOfQuarter = true;

        /// <summary>
        /// Volumes run from 0 to 2 and are squared when applied, so 1 is the sound as mixed. The
        /// Options menu shows them times 50.
        /// </summary>
        public float DefaultVolume = 1.0f;
        public float MusicVolume = 1.0f;
        public float CommentaryVolume = 1.0f;
        public bool DebugPhysics = false;

        /// <summary>
        /// The name Load was given; Save writes back to the same file.
        /// </summary>
        private static string mFileName = "UserSettings.xml";

        /// <summary>
        /// Writes the settings to the storage container. Without a connected save device
        /// nothing is written.
        /// </summary>
        public void Save()
        {
            if (Game.SaveDevice == null || !Game.SaveDevice.IsConnected)
                return;

            StorageContainer container = null;
            Stream stream = null;
            try
            {
                container = Game.SaveDevice.OpenContainer(Game.MenuMan.GetContainerName());
                string filename = Path.Combine(container.Path, mFileName);

                stream = File.Create(filename);
                XmlSerializer serializer = new XmlSerializer(typeof(Settings));
                serializer.Serialize(stream, this);
                stream.Close();
                container.Dispose();
            }
            catch (Exception)
            {
                if (stream != null)
                    stream.Close();
                if (container != null)
                    container.Dispose();
                Game.MenuMan.PopInfoDialog("Error Saving Settings");
            }
        }

        /// <summary>
        /// Reads FileName from the storage container into Current. With no file yet (first run)
        /// Current keeps its defaults. Without a connected save device nothing is read.
        /// </summary>
        public static void Load(string FileName, ref Settings Current)
        {
            mFileName = FileName;

            if (Game.SaveDevice == null || !Game.SaveDevice.IsConnected)
                return;

            try
            {
                StorageContainer container = Game.SaveDevice.OpenContainer(Game.MenuMan.GetContainerName());
                string filename = Path.Combine(container.Path, FileName);

                if (File.Exists(filename))
                {
                    Stream stream = File.OpenRead(filename);
                    XmlSerializer serializer = new XmlSerializer(typeof(Settings));
                    Current = (Settings)serializer.Deserialize(stream);
                    stream.Close();
                }
                container.Dispose();
            }
            catch (Exception)
            {
                Game.MenuMan.PopInfoDialog("Error Loading Settings");
            }
        }
    }
}
