/*
 * Holds the fields of a credentials form: a username, a password, a re-entered copy of the
 * password, an error message string and a foreground color name. Each field is a Catel-registered
 * string, so a view can bind to it and ModelBase notifies the view when it changes. The model only
 * stores these values; it does not compare the two passwords or set ErrorMsg itself.
 */
using Catel.Data;
using System;
using System.Runtime.Serialization;

namespace RalleVan.Models
{
    [Serializable]
    public class SecuritySettingsModel : ModelBase
    {
        public SecuritySettingsModel()
        {

        }
        protected SecuritySettingsModel(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public string Username
        {
            get { return GetValue<string>(UsernameProperty); }
            set { SetValue(UsernameProperty, value); }
        }

        public static readonly PropertyData UsernameProperty = RegisterProperty("Username", typeof(string));


        public string Password
        {
            get { return GetValue<string>(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        public static readonly PropertyData PasswordProperty = RegisterProperty("Password", typeof(string));

        /// <summary>
        /// Kept as its own property so the two password entries can be compared, but no equality
        /// between them is enforced here.
        /// </summary>
        public string ReEnteredPassword
        {
            get { return GetValue<string>(ReEnteredPasswordProperty); }
            set { SetValue(ReEnteredPasswordProperty, value); }
        }

        public static readonly PropertyData ReEnteredPasswordProperty = RegisterProperty("ReEnteredPassword", typeof(string));

        public string ErrorMsg
        {
            get { return GetValue<string>(ErrorMsgProperty); }
            set { SetValue(ErrorMsgProperty, value); }
        }

        /// <summary>
        /// ErrorMsg is registered without a default value and is only written by code outside this
        /// model.
        /// </summary>
        public static readonly PropertyData ErrorMsgProperty = RegisterProperty("ErrorMsg", typeof(string));

        public string ForegroundColor
        {
            get { return GetValue<string>(ForegroundColorProperty); }
            set { SetValue(ForegroundColorProperty, value); }
        }

        /// <summary>
        /// ForegroundColor holds a color name as a plain string and starts at "Black"; any
        /// conversion to a brush or color type happens outside this model.
        /// </summary>
        public static readonly PropertyData ForegroundColorProperty = RegisterProperty<string>("ForegroundColor", typeof(string), "Black");
    }
}
