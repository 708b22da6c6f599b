// Stand-in for the maker's Elretra registration library (ElretraRegistrarLib), which asks the maker's
// licence server. There is no licence server here, so the stand-in always refuses: the state is never
// Registered, a trial has no days left, and sending a registration changes nothing.

using System.Diagnostics;

namespace ElretraRegistrarLib
{
    /// <summary>Licence state.</summary>
    public enum RegistrationStatus
    {
        NotRegistered,
        Trial,
        Registered,
    }

    /// <summary>Registration details and the licence check.</summary>
    public class ElretraRegistrar
    {
        public string firstName = "";
        public string lastName = "";
        public string middleInitial = "";
        public string address1 = "";
        public string address2 = "";
        public string city = "";
        public string state = "";
        public string country = "";
        public string zipcode = "";
        public string emailAddress = "";
        public string phoneNumber = "";
        public string serialNumber = "";
        public bool registerForTrial;

        /// <summary>Days left in a trial: none, no licence server grants one.</summary>
        public int TrialDaysLeft
        {
            get { return 0; }
        }

        /// <summary>Never Registered: no licence server confirms a licence.</summary>
        public RegistrationStatus GetRegistrationState()
        {
            return RegistrationStatus.NotRegistered;
        }

        /// <summary>The serial number the server returned: none.</summary>
        public string GetReturnedSerialNumber()
        {
            return "";
        }

        /// <summary>Sends the details to the licence server; refused, the state stays as it is.</summary>
        public void SendRegistration()
        {
            Trace.WriteLine("Elretra: registration refused (" + (registerForTrial ? "trial" : "serial number") + "): no licence server");
        }
    }
}
