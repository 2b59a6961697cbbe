/*
 * Stores and reads per-user settings under one subkey of HKEY_CURRENT_USER: an image folder, a
 * subtitle folder, a separator string, and a font name and size. GetRegistryKeyPath builds that
 * subkey's path. Each save method creates the key if it is absent, writes its values, and returns
 * false if any step throws. Each getter opens the key read-only and returns a fallback if any step
 * throws: an empty string for the folders, null for the separator, and the system default font for
 * the font. Each save method and its getter must use the same value name.
 */
using System.Windows.Forms;
using System;
using System.Drawing;
using Microsoft.Win32;

namespace Subtitle
{
    public static class Settings
    {
        #region Methods

        /// <summary>
        /// Every method in the class calls this, so changing the path makes all earlier stored
        /// settings unreadable.
        /// </summary>
        private static String GetRegistryKeyPath()
        {
            return (SYNEVELCommon.SYNEVELCommonDefs.GetSharedComponentsRegistryRoot() + StringLookup.dc(-1185739053));
        }

        public static bool SaveImageFolder(String a_Folder)
        {
            // The key starts as null so the catch block closes it only if CreateSubKey succeeded
            // before the failure, for example when SetValue throws.
            RegistryKey l_RegistryKey = null;
            try
            {
                l_RegistryKey = Registry.CurrentUser.CreateSubKey(GetRegistryKeyPath());
                l_RegistryKey.SetValue(StringLookup.dc(-1185739031), a_Folder);
                l_RegistryKey.Close();
                return (true);
            }
            catch
            {
                if (l_RegistryKey != null)
                {
                    l_RegistryKey.Close();
                }
                return (false);
            }
        }

        public static bool SaveSubtitleFolder(String a_Folder)
        {
            RegistryKey l_RegistryKey = null;
            try
            {
                l_RegistryKey = Registry.CurrentUser.CreateSubKey(GetRegistryKeyPath());
                l_RegistryKey.SetValue(StringLookup.dc(-1185739013), a_Folder);
                l_RegistryKey.Close();
                return (true);
            }
            catch
            {
                if (l_RegistryKey != null)
                {
                    l_RegistryKey.Close();
                }
                return (false);
            }
        }

        public static bool SaveSeparatorString(String a_Separator)
        {
            RegistryKey l_RegistryKey = null;
            try
            {
                l_RegistryKey = Registry.CurrentUser.CreateSubKey(GetRegistryKeyPath());
                l_RegistryKey.SetValue(StringLookup.dc(-1185739250), a_Separator);
                l_RegistryKey.Close();
                return (true);
            }
            catch
            {
                if (l_RegistryKey != null)
                {
                    l_RegistryKey.Close();
                }
                return (false);
            }
        }

        public static String GetSubtitleFolder()
        {
            RegistryKey l_RegistryKey = null;
            try
            {
                // Before any save, OpenSubKey returns null and GetValue throws, so the catch
                // returns String.Empty. If the key exists but this value does not, the cast yields
                // null instead.
                l_RegistryKey = Registry.CurrentUser.OpenSubKey(GetRegistryKeyPath(), false);
                String l_Value = (String)l_RegistryKey.GetValue(StringLookup.dc(-1185739013));
                l_RegistryKey.Close();
                return (l_Value);
            }
            catch
            {
                if (l_RegistryKey != null)
                {
                    l_RegistryKey.Close();
                }
                return (String.Empty);
            }
        }

        public static String GetImageFolder()
        {
            RegistryKey l_RegistryKey = null;
            try
            {
                l_RegistryKey = Registry.CurrentUser.OpenSubKey(GetRegistryKeyPath(), false);
                String l_Value = (String)l_RegistryKey.GetValue(StringLookup.dc(-1185739031));
                l_RegistryKey.Close();
                return (l_Value);
            }
            catch
            {
                if (l_RegistryKey != null)
                {
                    l_RegistryKey.Close();
                }
                return (String.Empty);
            }
        }

        /// <summary>
        /// This getter's fallback is null, not String.Empty, so callers must handle null.
        /// </summary>
        public static String GetSeparatorString()
        {
            RegistryKey l_RegistryKey = null;
            try
            {
                l_RegistryKey = Registry.CurrentUser.OpenSubKey(GetRegistryKeyPath(), false);
                String l_Value = (String)l_RegistryKey.GetValue(StringLookup.dc(-1185739250));
                l_RegistryKey.Close();
                return (l_Value);
            }
            catch
            {
                if (l_RegistryKey != null)
                {
                    l_RegistryKey.Close();
                }
                return (null);
            }
        }
        
        /// <summary>
        /// Reading Name or Size throws if a_Font is null, and the method then returns false without
        /// touching the registry.
        /// </summary>
        public static bool SaveFont(Font a_Font)
        {
            RegistryKey l_RegistryKey = null;
            try
            {
                String l_FontName = a_Font.Name;
                float l_FontSize = a_Font.Size;

                l_RegistryKey = Registry.CurrentUser.CreateSubKey(GetRegistryKeyPath());
                l_RegistryKey.SetValue(StringLookup.dc(-1185739228), l_FontName);
                // SetValue receives a float, which is not an integer type, so the size is stored
                // as a string value. GetFont parses it back from text.
                l_RegistryKey.SetValue(StringLookup.dc(-1185739209), l_FontSize);
                l_RegistryKey.Close();
                return (true);
            }
            catch
            {
                if (l_RegistryKey != null)
                {
                    l_RegistryKey.Close();
                }
                return (false);
            }
        }

        public static Font GetFont()
        {
            RegistryKey l_RegistryKey = null;
            try
            {
                l_RegistryKey = Registry.CurrentUser.OpenSubKey(GetRegistryKeyPath(), false);
                String l_FontName = (String)l_RegistryKey.GetValue(StringLookup.dc(-1185739228));
                l_RegistryKey.Close();
                
                l_RegistryKey = Registry.CurrentUser.OpenSubKey(GetRegistryKeyPath(), false);
                // If the size value is missing, GetValue returns null and ToString throws, so the
                // catch returns the default font. float.Parse uses the current culture, just as
                // the write did.
                float l_FontSize = float.Parse(l_RegistryKey.GetValue(StringLookup.dc(-1185739209)).ToString());
                
                l_RegistryKey.Close();

                // A missing name or a stored size of 0 falls back to the default font rather than
                // building an invalid Font.
                if (l_FontName == null || l_FontSize == 0)
                {
                    return SystemFonts.DefaultFont;
                }
                else
                {
                    // For example, a stored size of "12" parses to 12f, and this constructor
                    // creates a 12-point font with the stored family name.
                    return new Font(l_FontName, l_FontSize);
                }
            }
            catch
            {
                if (l_RegistryKey != null)
                {
                    l_RegistryKey.Close();
                }
                return SystemFonts.DefaultFont;
            }
        }
        #endregion Methods
    }
}
