/*
 * Holds the application's UI culture as one shared instance and swaps language dictionaries when
 * that culture changes. Setting Culture unloads the previous culture's dictionary and loads the
 * new one. It also sets the new culture as the current thread's UI culture. It then raises change
 * notifications for Dictionary and then Culture, so bound views can refresh their text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Threading;

namespace RalleVan.Localization
{
    public sealed class LanguageContext : INotifyPropertyChanged
    {
        /// <summary>
        /// The constructor is private, so this field is the only instance.
        /// </summary>
        public static readonly LanguageContext Instance = new LanguageContext();

        CultureInfo _cultureInfo = null;
        LanguageDictionary _dictionary = null;

        LanguageContext()
        {
        }

        public CultureInfo Culture
        {
            get
            {
                // The first read caches the thread's UI culture, so a later set treats it as the
                // old culture and unloads its dictionary. Dictionary stays null until Culture is
                // set.
                if (_cultureInfo == null)
                    _cultureInfo = CultureInfo.CurrentUICulture;
                return _cultureInfo;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("Culture must not be null");
                // Reference comparison: assigning the same CultureInfo object again does nothing,
                // but a separate object for the same culture still goes through unload and reload.
                if (value == _cultureInfo)
                    return;

                //clear old load new
                if (_cultureInfo != null)
                {
                    LanguageDictionary oldDictionary = LanguageDictionary.GetDictionary(_cultureInfo);
                    oldDictionary.Unload();
                }

                _cultureInfo = value;

                //load new
                LanguageDictionary dictionary = LanguageDictionary.GetDictionary(_cultureInfo);

                Thread.CurrentThread.CurrentUICulture = _cultureInfo;
                dictionary.Load();

                this.Dictionary = dictionary;
                OnPropertyChanged("Culture");
            }
        }

        //this is the current culture dictionary
        public LanguageDictionary Dictionary
        {
            get { return _dictionary; }
            set
            {
                // Null or the same dictionary is ignored, so Dictionary cannot be cleared once set
                // and raises no change event for a repeated value.
                if (value != null && value != _dictionary)
                {
                    _dictionary = value;
                    OnPropertyChanged("Dictionary");
                }
            }
        }

        void OnPropertyChanged(string property)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
