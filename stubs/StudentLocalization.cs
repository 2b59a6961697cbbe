// Stand-in for the outside localisation library StudentLocalization: reads the INI-style locale
// file ([Section], Key=Value) of its culture from a folder, else the default file.
using System.Collections.Generic;
using System.IO;

namespace StudentLocalization
{
    public class Localization
    {
        private string m_BaseName;
        private string m_Folder;
        private string m_Culture;
        private Dictionary<string, string> m_Strings = new Dictionary<string, string>();

        /// <summary>
        /// The locale files are "baseName.culture.ini" and the default "baseName.ini" in a_Folder;
        /// with neither there, every text is empty.
        /// </summary>
        public void Init(string a_BaseName, string a_Folder)
        {
            this.m_BaseName = a_BaseName;
            this.m_Folder = a_Folder;
            this.Load();
        }

        public string Culture
        {
            get { return this.m_Culture; }
            set { this.m_Culture = value; this.Load(); }
        }

        /// <summary>
        /// An unknown section or key gives an empty string.
        /// </summary>
        public string GetString(string a_Section, string a_Key)
        {
            string l_Value;
            return this.m_Strings.TryGetValue(a_Section + "/" + a_Key, out l_Value) ? l_Value : string.Empty;
        }

        private void Load()
        {
            string l_File = Path.Combine(this.m_Folder, this.m_BaseName + "." + this.m_Culture + ".ini");
            if (!File.Exists(l_File))
            {
                l_File = Path.Combine(this.m_Folder, this.m_BaseName + ".ini");
            }
            this.m_Strings.Clear();
            string l_Section = string.Empty;
            foreach (string l_Line in File.Exists(l_File) ? File.ReadAllLines(l_File) : new string[0])
            {
                string l_Text = l_Line.Trim();
                int l_Equals = l_Text.IndexOf('=');
                if (l_Text.StartsWith("[") && l_Text.EndsWith("]"))
                {
                    l_Section = l_Text.Substring(1, l_Text.Length - 2);
                }
                else if (l_Equals > 0)
                {
                    this.m_Strings[l_Section + "/" + l_Text.Substring(0, l_Equals).Trim()] = l_Text.Substring(l_Equals + 1).Trim();
                }
            }
        }
    }
}
