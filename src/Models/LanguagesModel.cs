/*
 * An empty Catel model with no registered properties of its own; it provides only the default
 * constructor and the deserialization constructor over ModelBase.
 */
using Catel.Data;
using System;
using System.Runtime.Serialization;

namespace RalleVan.Models
{
    [Serializable]
    public class LanguagesModel : ModelBase
    {
        public LanguagesModel()
        {

        }
        protected LanguagesModel(SerializationInfo info, StreamingContext context) : base(info, context) { }

    }
}
