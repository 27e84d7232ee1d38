/*
 * Holds one shared language ResourceDictionary in a static, settable field.
 */
using System.Windows;

namespace AppInstaller.Helper
{
	public static class Dictionary
    {
        public static ResourceDictionary LanguageDictionary;
    }
}
