/*
 * Carries the content of a yes/no prompt, a title and a message to display, together with a
 * boolean Answer. All three values are stored in Catel's property bag, so each set goes through
 * ModelBase and raises a change notification for bound views.
 */
using Catel.Data;
using System;
using System.Runtime.Serialization;

namespace RalleVan.Models
{
    [Serializable]
    public class MetroYesNoModel : ModelBase
    {
        public MetroYesNoModel()
        {

        }
        /// <summary>
        /// Deserialization constructor that passes the stored state to ModelBase so the title,
        /// message and answer are restored.
        /// </summary>
        protected MetroYesNoModel(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public string MessageBoxTitle
        {
            get { return GetValue<string>(MessageBoxTitleProperty); }
            set { SetValue(MessageBoxTitleProperty, value); }
        }

        public static readonly PropertyData MessageBoxTitleProperty = RegisterProperty("MessageBoxTitle", typeof(string));

        public string MessageBoxMessage
        {
            get { return GetValue<string>(MessageBoxMessageProperty); }
            set { SetValue(MessageBoxMessageProperty, value); }
        }
        /// <summary>
        /// Registered without a default value, as MessageBoxTitle is, so it holds nothing until a
        /// caller sets it.
        /// </summary>
        public static readonly PropertyData MessageBoxMessageProperty = RegisterProperty("MessageBoxMessage", typeof(string));

        public bool Answer
        {
            get { return GetValue<bool>(AnswerProperty); }
            set { SetValue(AnswerProperty, value); }
        }

        /// <summary>
        /// Answer starts as true when it is never set, so an untouched model reads true.
        /// </summary>
        public static readonly PropertyData AnswerProperty = RegisterProperty<bool>("Answer", typeof(bool), defaultValue: true);

    }
}
