/*
 * A Catel model with no properties of its own; it provides only the default constructor and the
 * deserialization constructor over ModelBase.
 */
using Catel.Data;
using System;
using System.Runtime.Serialization;

namespace RalleVan.Models
{
    [Serializable]
    public class SettingsFlyoutModel : ModelBase
    {
        public SettingsFlyoutModel()
        {
            
        }
        protected SettingsFlyoutModel(SerializationInfo info, StreamingContext context) : base(info, context) { }

    }
}
