/*
 * Keeps two language identifiers as strings, DetectedLanguage and PresentLanguage, registered with
 * Catel so that bound views see every change made to them.
 */
using Catel.Data;
using System;
using System.Runtime.Serialization;

namespace RalleVan.Models
{
    [Serializable]
    public class SelectLanguageModel : ModelBase
    {
        public SelectLanguageModel()
        {
            
        }
        protected SelectLanguageModel(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public string DetectedLanguage
        {
            get { return GetValue<string>(DetectedLanguageProperty); }
            set { SetValue(DetectedLanguageProperty, value); }
        }

        /// <summary>
        /// Both language properties are plain strings registered without a default, so no
        /// identifier format is checked or enforced here.
        /// </summary>
        public static readonly PropertyData DetectedLanguageProperty = RegisterProperty("DetectedLanguage", typeof(string));

        public string PresentLanguage
        {
            get { return GetValue<string>(PresentLanguageProperty); }
            set { SetValue(PresentLanguageProperty, value); }
        }

        public static readonly PropertyData PresentLanguageProperty = RegisterProperty("PresentLanguage", typeof(string));

    }
}
