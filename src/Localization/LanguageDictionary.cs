using System;
using System.Collections.Generic;
using System.Globalization;

namespace RalleVan.Localization
{
    /// <summary>
    /// Base of the per-culture text tables. Texts are looked up by id and attribute name.
    /// </summary>
    public abstract class LanguageDictionary
    {
        static readonly object registryLock = new object();
        static readonly Dictionary<CultureInfo, LanguageDictionary> registeredDictionaries = new Dictionary<CultureInfo, LanguageDictionary>();
        // A dictionary without a file: every lookup falls back to the id.
        static readonly LanguageDictionary emptyDictionary = new XmlLanguageDictionary("");

        /// <summary>
        /// The dictionary of the current culture. LanguageContext swaps it as one reference, so a
        /// read from any thread sees either the old or the new one.
        /// </summary>
        public static LanguageDictionary Current
        {
            get { return LanguageContext.Instance.Dictionary ?? emptyDictionary; }
        }

        /// <summary>
        /// Registers (or replaces) the dictionary for a culture.
        /// </summary>
        public static void RegisterDictionary(CultureInfo cultureInfo, LanguageDictionary dictionary)
        {
            if (cultureInfo == null)
                throw new ArgumentNullException("cultureInfo");
            if (dictionary == null)
                throw new ArgumentNullException("dictionary");
            lock (registryLock)
            {
                registeredDictionaries[cultureInfo] = dictionary;
            }
        }

        /// <summary>
        /// Never null: the culture's own dictionary, else one registered for the same two-letter
        /// language, else en-US, else an empty dictionary in which every lookup falls back.
        /// </summary>
        public static LanguageDictionary GetDictionary(CultureInfo cultureInfo)
        {
            lock (registryLock)
            {
                LanguageDictionary dictionary;
                if (cultureInfo != null)
                {
                    if (registeredDictionaries.TryGetValue(cultureInfo, out dictionary))
                        return dictionary;
                    foreach (KeyValuePair<CultureInfo, LanguageDictionary> entry in registeredDictionaries)
                    {
                        if (entry.Key.TwoLetterISOLanguageName == cultureInfo.TwoLetterISOLanguageName)
                            return entry.Value;
                    }
                }
                foreach (KeyValuePair<CultureInfo, LanguageDictionary> entry in registeredDictionaries)
                {
                    if (entry.Key.Name == "en-US")
                        return entry.Value;
                }
                return emptyDictionary;
            }
        }

        /// <summary>
        /// The attribute of entry uid converted to T; the uid itself when the entry or the
        /// attribute is missing.
        /// </summary>
        public T Translate<T>(string uid, string attribute)
        {
            string text = GetText(uid, attribute) ?? uid;
            if (text == null)
                return default(T);
            try
            {
                return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        /// <summary>
        /// The stored text, or null when the entry or attribute is missing.
        /// </summary>
        protected abstract string GetText(string uid, string attribute);

        /// <summary>
        /// Reads the texts.
        /// </summary>
        public abstract void Load();

        /// <summary>
        /// Frees the texts.
        /// </summary>
        public abstract void Unload();
    }
}
