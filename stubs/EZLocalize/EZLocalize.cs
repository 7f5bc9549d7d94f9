// Stand-in for the EZLocalize library, which is not served: the one call VMS makes,
// ChangeLanguage(code), which swaps the language strings dictionary merged into the given
// resources for the one found at uriFormat filled with the language code.
using System;
using System.Windows;

namespace EZLocalizeNS
{
    public class EZLocalize
    {
        private readonly ResourceDictionary owner;
        private readonly string uriFormat;
        private ResourceDictionary current;

        public EZLocalize(ResourceDictionary owner, string uriFormat)
        {
            this.owner = owner;
            this.uriFormat = uriFormat;
        }

        public void ChangeLanguage(string code)
        {
            var next = new ResourceDictionary { Source = new Uri(string.Format(uriFormat, code), UriKind.RelativeOrAbsolute) };
            if (current != null)
                owner.MergedDictionaries.Remove(current);
            owner.MergedDictionaries.Add(next);
            current = next;
        }
    }
}
