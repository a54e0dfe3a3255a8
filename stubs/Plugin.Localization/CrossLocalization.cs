// Stand-in for Plugin.Localization (served by no registry): texts loaded from a CSV whose header
// is "default:<culture>;<culture>;..." and whose rows are "key;text;text", read through a dynamic
// object in the current culture, falling back to the default culture.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using Plugin.Localization.Abstractions;

namespace Plugin.Localization
{
    public static class CrossLocalization
    {
        public static Localization Current { get; } = new();
    }

    public class Localization
    {
        private const string DefaultPrefix = "default:";
        private readonly Dictionary<string, Dictionary<string, string>> _texts = new();
        private string _defaultCulture = "en-US";

        public CultureInfo CurrentCulture { get; set; } = CultureInfo.CurrentUICulture;

        public IEnumerable<LanguageInfo> Languages => _texts.Keys.Select(name => new LanguageInfo(name, CultureInfo.GetCultureInfo(name).NativeName)).ToList();

        public dynamic Dynamic => new LocalizedTexts(this);

        public void LoadLanguagesFromString(string csv)
        {
            _texts.Clear();
            string[] lines = csv.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            string[] cultures = lines[0].Split(';').Skip(1).ToArray();
            string first = lines[0].Split(';')[0];
            if (first.StartsWith(DefaultPrefix)) _defaultCulture = first.Substring(DefaultPrefix.Length);
            foreach (string culture in cultures) _texts[culture] = new Dictionary<string, string>();
            foreach (string line in lines.Skip(1))
            {
                string[] cells = line.Split(';');
                for (int i = 0; i < cultures.Length && i + 1 < cells.Length; i++)
                {
                    _texts[cultures[i]][cells[0]] = cells[i + 1].Replace("\\n", "\n");
                }
            }
        }

        public string? GetText(string key)
        {
            if (_texts.TryGetValue(CurrentCulture.Name, out var texts) && texts.TryGetValue(key, out string? text) && text.Length > 0) return text;
            return _texts.TryGetValue(_defaultCulture, out texts) && texts.TryGetValue(key, out text) ? text : null;
        }

        private sealed class LocalizedTexts : DynamicObject
        {
            private readonly Localization _localization;

            public LocalizedTexts(Localization localization) => _localization = localization;

            public override bool TryGetMember(GetMemberBinder binder, out object? result)
            {
                result = _localization.GetText(binder.Name);
                return true;
            }
        }
    }

    public class WrapLocalizationDynamicObject : DynamicObject
    {
        private readonly DynamicObject? _source;

        public WrapLocalizationDynamicObject(object source) => _source = source as DynamicObject;

        public override bool TryGetMember(GetMemberBinder binder, out object? result)
        {
            result = null;
            _source?.TryGetMember(binder, out result);
            return true;
        }
    }
}
