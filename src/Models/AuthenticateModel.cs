/*
 * Holds the username and password of one connection attempt as Catel registered properties, so
 * each set raises a change notification that bound views follow.
 */
using System;
using Catel.Data;


namespace RalleVan.Models
{
    /// <summary>
    /// The credentials entered for an outgoing connection.
    /// </summary>
    [Serializable]
    public class AuthenticateModel : Catel.Data.ModelBase
    {
        public AuthenticateModel()
        {
        }

        /// <summary>
        /// Used by deserialization: the base restores the registered values from info.
        /// </summary>
        protected AuthenticateModel(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        public string Username
        {
            get { return GetValue<string>(UsernameProperty); }
            set { SetValue(UsernameProperty, value); }
        }

        /// <summary>
        /// The registered name must equal the property name, or change notifications would name the
        /// wrong property.
        /// </summary>
        public static readonly PropertyData UsernameProperty = RegisterProperty("Username", typeof(string));

        public string Password
        {
            get { return GetValue<string>(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        public static readonly PropertyData PasswordProperty = RegisterProperty("Password", typeof(string));
    }
}
