/*
 * Stores the registration form's data (names, email, serial number, remaining days, a message, a
 * cancel flag and the button caption) as Catel registered properties. Every read and write goes
 * through the base class's property storage and change notification. The public constructor
 * replaces the button caption with localized text. Objects rebuilt by the serialization
 * constructor skip that step and keep the stored or default caption.
 */
using System;
using System.Runtime.Serialization;
using Catel.Data;
using Catel.MVVM;

namespace RalleVan.Models
{
    /// <summary>
    /// Model class holding the user data used to register the program
    /// </summary>
    [Serializable]
    public class RegistrationModel : ModelBase
    {
        public RegistrationModel()
        {
            // Runs after the static registrations, so it overwrites the "Register" default from
            // ButtonStringProperty with whatever the current language dictionary returns for this
            // key.
            ButtonString = Localization.LanguageDictionary.Current.Translate<string>("128","Text");
        }

        /// <summary>
        /// Used by .NET binary serialization; it does not call the translation, so a deserialized
        /// model shows its saved caption.
        /// </summary>
        protected RegistrationModel(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public static readonly PropertyData FirstNameProperty = RegisterProperty("FirstName", typeof(string));
        public string FirstName
        {
            get { return GetValue<string>(FirstNameProperty); }
            set { SetValue(FirstNameProperty, value); }
        }

        public static readonly PropertyData LastNameProperty = RegisterProperty("LastName", typeof(string));
        public string LastName
        {
            get { return GetValue<string>(LastNameProperty); }
            set { SetValue(LastNameProperty, value); }
        }

        public static readonly PropertyData EmailProperty = RegisterProperty("Email", typeof(string));
        public string Email
        {
            get { return GetValue<string>(EmailProperty); }
            set { SetValue(EmailProperty, value); }
        }

        public static readonly PropertyData SerialNumberProperty = RegisterProperty("SerialNumber", typeof(string));
        public string SerialNumber
        {
            get { return GetValue<string>(SerialNumberProperty); }
            set { SetValue(SerialNumberProperty, value); }
        }

        public static readonly PropertyData DaysLeftProperty = RegisterProperty("DaysLeft", typeof(int));
        public int DaysLeft
        {
            get { return GetValue<int>(DaysLeftProperty); }
            set { SetValue(DaysLeftProperty, value); }
        }

        public static readonly PropertyData EnterMsgProperty = RegisterProperty("EnterMsg", typeof(string));
        public string EnterMsg
        {
            get { return GetValue<string>(EnterMsgProperty); }
            set { SetValue(EnterMsgProperty, value); }
        }

        /// <summary>
        /// Registered with false as its default, so a new model counts as not cancelled until
        /// something sets the flag.
        /// </summary>
        public static readonly PropertyData CancelledProperty = RegisterProperty<bool>("Cancelled", typeof(bool), false);
        public bool Cancelled
        {
            get { return GetValue<bool>(CancelledProperty); }
            set { SetValue(CancelledProperty, value); }
        }

        public static readonly PropertyData ButtonStringProperty = RegisterProperty<string>("ButtonString", typeof(string), "Register");
        public string ButtonString
        {
            get { return GetValue<string>(ButtonStringProperty); }
            set { SetValue(ButtonStringProperty, value); }
        }
    }
}
