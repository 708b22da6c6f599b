/*
 * Stores two program-wide boolean switches, SslEnabled and SaveSettings, as Catel-registered
 * properties that can be bound in a view and serialized with the model.
 */
using Catel.Data;
using System;
using System.Runtime.Serialization;

namespace RalleVan.Models
{
    [Serializable]
    public class ProgramSettingsModel : ModelBase
    {
        public ProgramSettingsModel()
        {
            
        }
        protected ProgramSettingsModel(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public bool SslEnabled
        {
            get { return GetValue<bool>(SslEnabledProperty); }
            set { SetValue(SslEnabledProperty, value); }
        }

        /// <summary>
        /// SslEnabled defaults to true when it is never set, whereas SaveSettings is registered
        /// without an explicit default value.
        /// </summary>
        public static readonly PropertyData SslEnabledProperty = RegisterProperty<bool>("SslEnabled", typeof(bool), defaultValue: true);

        public bool SaveSettings
        {
            get { return GetValue<bool>(SaveSettingsProperty); }
            set { SetValue(SaveSettingsProperty, value); }
        }

        public static readonly PropertyData SaveSettingsProperty = RegisterProperty("SaveSettings", typeof(bool));

    }
}
