/*
 * Holds the title and a single message line for a message box as two Catel-registered string
 * properties. The values live in the ModelBase property bag and are read and written through
 * name-keyed PropertyData entries instead of backing fields.
 */
using Catel.Data;
using System;
using System.Runtime.Serialization;

namespace RalleVan.Models
{
    [Serializable]
    public class MetroMessageBoxModel : ModelBase
    {
        public MetroMessageBoxModel()
        {

        }
        /// <summary>
        /// Deserialization constructor that hands the stored state to ModelBase, which restores the
        /// registered property values.
        /// </summary>
        protected MetroMessageBoxModel(SerializationInfo info, StreamingContext context) : base(info, context) { }


        public string MessageBoxTitle
        {
            get { return GetValue<string>(MessageBoxTitleProperty); }
            set { SetValue(MessageBoxTitleProperty, value); }
        }

        /// <summary>
        /// Catel reports changes under this registered name, so it has to stay equal to the CLR
        /// property name for bindings to update.
        /// </summary>
        public static readonly PropertyData MessageBoxTitleProperty = RegisterProperty("MessageBoxTitle", typeof(string));


        public string MessageBoxMessage1
        {
            get { return GetValue<string>(MessageBoxMessage1Property); }
            set { SetValue(MessageBoxMessage1Property, value); }
        }

        public static readonly PropertyData MessageBoxMessage1Property = RegisterProperty("MessageBoxMessage1", typeof(string));

    }
}
