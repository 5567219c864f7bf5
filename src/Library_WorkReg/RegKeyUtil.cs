/*
 * Static registry-key helpers: the last segment of a key's name, deleting all of a key's values,
 * and copying values between keys.
 */
using Microsoft.Win32;

namespace Library
{
    public class RegKeyUtil
    {
        //static methods

        //method : LocalName
        static public string LocalName(RegistryKey k)
        {
            // With no backslash, LastIndexOf gives -1, so +1 starts at 0 and the whole name comes
            // back; "HKEY_CURRENT_USER\SOFTWARE" yields "SOFTWARE".
            return k.Name.Substring(k.Name.LastIndexOf('\\') + 1);
        }

        //method : ValueClear
        static public void ValueClear(RegistryKey k)
        {
            string[] names = k.GetValueNames();

            foreach (string name in names)
            {
                k.DeleteValue(name);
            }
        }

        //method : ValueCopy
        static public void ValueCopy(RegistryKey k_from, RegistryKey k_to, bool overwrite)
        {
            string[] names = k_from.GetValueNames();

            foreach (string name in names)
            {
                // Without overwrite, a value is copied only when the target lacks it, since
                // GetValue returns null for a missing name.
                if (overwrite || (k_to.GetValue(name) == null))
                {
                    k_to.SetValue(name, k_from.GetValue(name));
                }
            }
        }
    }
}
