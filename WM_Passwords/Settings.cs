/*
 * Application settings are kept as plain XML in a fixed Settings.xml under the user's application
 * data folder. Deserialize writes a file of defaults if none exists, and it then always loads from
 * disk, so defaults also come back through the XML path. Serialize writes every public read/write
 * property. The back colour is stored as three integers, and FormBackColor is an unserialized view
 * over them.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Drawing;
using LanlaTor;
using LanlaTor.Utilities;


namespace WM_Passwords
{
    [Serializable]
    public class Settings
    {   
        /// <summary>
        /// This field is static, so it is never serialized, and it is set once in the static
        /// constructor, which means the location of the settings file cannot itself be configured.
        /// </summary>
        static string settingsFile;
        /// <summary>
        /// These initializers are the defaults for a new file. They also apply to any element
        /// missing from an existing file, because XmlSerializer constructs the object first and
        /// sets only the elements present.
        /// </summary>
        private int autoCloseTime = 180;
        private int backColorRed = 185;
        private int backColorGreen = 220;
        private int backColorBlue = 255;
        private int fontSize = 12;
        private int minPasswordLength = 4;
        private string passwordFile = Utils.CombinePaths(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WM_Passwords", "WM_Passwords.dat");

        static Settings()
        {
            settingsFile = Utils.CombinePaths(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WM_Passwords", "Settings.xml");
        }

        public int AutoCloseTime { get { return autoCloseTime; } set { autoCloseTime = value; } }
        public int BackColorRed { get { return backColorRed; } set { backColorRed = value; } }
        public int BackColorGreen { get { return backColorGreen; } set { backColorGreen = value; } }
        public int BackColorBlue { get { return backColorBlue; } set { backColorBlue = value; } }

        /// <summary>
        /// Color is left out of the XML and survives through the three int properties. For example,
        /// setting an (128,0,0,255) colour stores 0, 0 and 255, which drops the alpha of 128, and
        /// the getter returns an opaque colour.
        /// </summary>
        [XmlIgnore]
        public Color FormBackColor
        {
            // Throws if a hand-edited file holds a component outside 0 to 255.
            get { return Color.FromArgb(backColorRed, backColorGreen, backColorBlue); }
            set
            {
                backColorRed = value.R;
                backColorGreen = value.G;
                backColorBlue = value.B;
            }
        }
        public int FontSize { get { return fontSize; } set { fontSize = value; } }
        public int MinPasswordLength { get { return minPasswordLength; } set { minPasswordLength = value; } }
        public string PasswordFile { get { return passwordFile; } set { passwordFile = value; } }


        public void Serialize()
        {   // Create directory if not exists
            FileInfo fi = new FileInfo(settingsFile);
            if (!fi.Directory.Exists) Directory.CreateDirectory(fi.Directory.FullName);
            // The whole file is overwritten with the current values.
            using (FileStream fileStream = File.Create(settingsFile))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Settings), "Settings");
                serializer.Serialize(fileStream, this);
            }
        }

        public static Settings Deserialize()
        {
            if (!File.Exists(settingsFile))
            {
                Settings s = new Settings();
                s.Serialize();
            }

            Settings settings;
            using (FileStream fileStream = File.Open(settingsFile, FileMode.Open))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Settings), "Settings");
                settings = (Settings) serializer.Deserialize(fileStream);
            }
            return settings;
        }
    }
}
