// Stand-in for the EZLocalize library, which is not served: the one call VMS makes,
// ChangeLanguage(code), which swaps the language strings dictionary merged into the given
// resources (the one whose Source starts like uriFormat) for the one at uriFormat filled with the
// language code.
using System;
using System.Linq;
using System.Windows;

namespace EZLocalizeNS
{
    public class EZLocalize
    {
        private readonly ResourceDictionary owner;
        private readonly string uriFormat;

        public EZLocalize(ResourceDictionary owner, string uriFormat)
        {
            this.owner = owner;
            this.uriFormat = uriFormat;
        }

        public void ChangeLanguage(string code)
        {
            string prefix = uriFormat.Substring(0, uriFormat.IndexOf("{0}"));
            foreach (ResourceDictionary old in owner.MergedDictionaries.Where(d => d.Source != null && d.Source.OriginalString.StartsWith(prefix)).ToList())
                owner.MergedDictionaries.Remove(old);
            owner.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri(string.Format(uriFormat, code), UriKind.RelativeOrAbsolute) });
        }
    }
}
