/*
 * Starts the application: OnStartup sets Catel defaults, selects the UI language and forces the
 * nested Singleton to be built. It then copies command-line switches into the Singleton's static
 * settings before handing control to the WPF base startup. Singleton keeps process-wide state in
 * static fields. Its one private constructor creates the Ultrasync library, reads the connection
 * manager port from the library's config file (falling back to 8216), and enables TCP connections
 * plus, when possible, IntelSTC connections. ValidateXml checks XML files against a schema and
 * reports problems only through the trace. Application_Exit saves the user settings, including the
 * Language value that SetLanguageDictionary reads.
 */
using System;
using System.IO;
using System.Windows;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Linq;
using System.Xml.XPath;
using TraceTool;
using ElretraUltrasyncLib;

namespace RalleVan
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// On startup descide to use a local or remote database and load it
        /// </summary>
        /// <param name="e"></param>
        protected override void OnStartup(StartupEventArgs e)
        {
            // Create style proxies in case of default styles
            Catel.Windows.StyleHelper.CreateStyleForwardersForDefaultStyles();

            Catel.Windows.Controls.UserControl.DefaultSkipSearchingForInfoBarMessageControlValue = true;

            // Don't validate models because we don't need validation. Users can always validated manually by
            // calling validation or by activating a global validation timer.
            Catel.Data.ModelBase.SuspendValidationForAllModels = true;

            TTrace.Debug.Send("******* Starting Elretra Sync **********");
            
            // Gotta set current dir to load proper language file
            SetLanguageDictionary();                            // Get proper language dictionary

            //  Initialize singleton and LLUS
            Singleton singleton = Singleton.Instance;


            // Singleton.Instance was read above after SetLanguageDictionary made the startup
            // folder current. That order lets the constructor find Config.xsd by its relative
            // name. Because the constructor resets every setting to its default, the switches
            // parsed below are applied after those defaults.
            string[] arguments = Environment.GetCommandLineArgs();
            // arguments[0] is the executable path; it matches no switch and is only traced. The
            // index also moves forward inside the body whenever a switch takes a value.
            for (int i = 0; i < arguments.Length; i++)
            {
                // Every argument that is not a switch's value is traced here; a value is taken
                // with its switch below, so the password never reaches the trace output.
                TTrace.Debug.Send(string.Format("Command Line:  Index: {0}", arguments[i]));
                // Each argument is handled in its own try, so an exception is traced and the loop
                // goes on with the next index.
                try
                {
                    // The checks are separate ifs, not else-if. After a switch's value is
                    // consumed, that same index is also compared against every later switch in
                    // this body.
                    if (arguments[i] == "--username")
                    {
                        // Steps onto the value. If the switch was the last argument, nothing is
                        // assigned and Username keeps the empty string set by the constructor.
                        ++i;
                        if (i < arguments.Length)
                        {
                            TTrace.Debug.Send(string.Format("    Username: {0}", arguments[i]));
                            // For example, "--username admin" traces and stores "admin".
                            Singleton.Username = arguments[i];
                        }
                    }

                    if (arguments[i] == "--sessionguid")
                    {
                        ++i;
                        if (i < arguments.Length)
                        {
                            TTrace.Debug.Send(string.Format("    Sessionguid: {0}", arguments[i]));
                            Singleton.STCsessionguid = arguments[i];
                        }
                    }

                    if (arguments[i] == "--password" || arguments[i] == "--p")      // password
                    {
                        ++i;
                        if (i < arguments.Length)
                        {
                            // Unlike the username and session guid, the password value is stored
                            // without any trace line.
                            Singleton.Password = arguments[i];
                        }
                    }

                    if (arguments[i] == "--device" || arguments[i] == "--d")      // device
                    {
                        ++i;
                        if (i < arguments.Length)
                        {
                            Singleton.Device = arguments[i];
                        }
                    }

                    // Flag switches take no value: being present sets the property to true, and
                    // nothing here sets one back to false. Without --nossl, NoSSL keeps the value
                    // the constructor read from the user settings.
                    if (arguments[i] == "--nossl" || arguments[i] == "--n")      // NOSSL
                    {
                            Singleton.NoSSL = true;
                    }

                    if (arguments[i] == "--stc" || arguments[i] == "--s")      // STC
                    {
                        Singleton.STCOnly = true;
                    }

                    if (arguments[i] == "--connect" || arguments[i] == "--c")      // connect
                    {
                        Singleton.Connect = true;
                    }

                    // The == comparison is ordinal and case-sensitive, so the long forms "--Run"
                    // and "--Systray" only match with these capitals; "--run" is ignored, while
                    // the short forms are lower case.
                    if (arguments[i] == "--Run" || arguments[i] == "--r")      // run
                    {
                        Singleton.Run = true;
                    }

                    if (arguments[i] == "--Systray" || arguments[i] == "--t")      // systray
                    {
                        Singleton.SysTrayOnly = true;
                    }


                    if (arguments[i] == "--stc_client" || arguments[i] == "--l")      // STCclient
                    {
                        Singleton.STCclient = true;
                    }
                }
                catch (Exception e2)
                {
                    // Only the exception message is traced; the argument that caused it is not
                    // included.
                    TTrace.Error.Send("Error processing command Line", e2.Message);
                }
            }

            // The base call raises the Startup event, so its handlers see the settings parsed
            // above.
            base.OnStartup(e);
        }

        /// <summary>
        /// Class that reads the XML Config files to pull out constants
        /// </summary>
        /// 
        public sealed class Singleton
        {
            /// <summary>
            /// Only Disconnected is assigned here, as the initial ConnectState; any other state is
            /// set through the public ConnectState setter.
            /// </summary>
            public enum ConnectionStates
            {
                Disconnected,
                Connecting,
                Authenticating,
                Failed,
                Connected,
            };

            /// <summary>
            /// Built by the static field initializer, which runs the private constructor once. The
            /// explicit static constructor keeps this from happening before the first use of a
            /// static member. Every setting is static, so even a first access such as
            /// Singleton.Username builds the instance first, and the constructor's defaults can
            /// never overwrite a value assigned later.
            /// </summary>
            static readonly Singleton instance = new Singleton();
            /// <summary>
            /// Stays null if the UltrasyncLib constructor throws; the later calls on it in the
            /// constructor then throw and are caught by their own blocks.
            /// </summary>
            static ElretraUltrasyncLib.UltrasyncLib _ultrasynclib;
            /// <summary>
            /// Assigned only if Init and GetCM both succeed.
            /// </summary>
            static ElretraUltrasyncLib.ElretraCM _cm;

            /// <summary>
            /// Becomes true in the constructor only after IntelSTC connections are enabled without
            /// an exception.
            /// </summary>
            static bool _STCAvailable;
            static string _RemotePicturesRoot;
            static string _RemoteVideoRoot;
            static string _RemoteMusicRoot;
            static string _RemoteDocumentsRoot;
            static string _RemoteDesktopRoot;
            static int _AuthenticationTries;
            static bool _STCOnly;
            static bool _NoSSL;
            static string _Username;
            static string _Password;
            static string _Device;
            static bool _Connect;
            static bool _Run;
            static bool _SysTrayOnly;
            static string _STCsessionguid;
            static bool _STCclient;
            static ConnectProgress _ConnectProgress;
            static ConnectionStates _ConnectState;
            static ushort _cmPort;

            /// <summary>
            /// Win32 process error mode; the constructor uses the pair to add flag 1
            /// (SEM_FAILCRITICALERRORS) to the current mode.
            /// </summary>
            [DllImport("kernel32.dll")]
            public static extern uint SetErrorMode(uint uMode);

            [DllImport("kernel32.dll")]
            public static extern uint GetErrorMode();
            
            /// <summary>
            /// Static constructor 
            /// </summary>
            
            static Singleton()
            {
            }

            /// <summary>
            /// Runs three guarded stages in order: create the library, read the port, then
            /// initialise the connection manager. A failure in one stage is traced and the next
            /// stage still runs.
            /// </summary>
            Singleton()
            {
                try
                {
                    // The inner call sets the mode to 1 and returns the previous flags. The outer
                    // call then sets previous | 1, so existing flags are kept and critical-error
                    // dialogs are suppressed.
                    Singleton.SetErrorMode(Singleton.SetErrorMode(1U) | 1U);
                    // First create the ULTRASYNCLIB - this is required to access the Connection manager
                    _ultrasynclib = new UltrasyncLib();
                }
                catch (Exception e1)
                {
                    TTrace.Error.Send("Exception enabling ultrasync", e1.Message);
                }
                
               

                try
                {
                    // Set some default values for connection manager:
                    _STCAvailable       = false;
                    // The defaults are assigned before the config file is read, so an exception
                    // during the read still leaves them in place.
                    _STCOnly            = false;
                    _NoSSL              = RalleVan.Properties.Settings.Default.NoSSL;
                    _Username           = "";
                    _Password           = "";
                    _Device             = "";
                    _Connect            = false;
                    _Run                = false;
                    _SysTrayOnly        = false;
                    _STCsessionguid     = "";
                    _STCclient          = false;
                    _ConnectProgress    = (ConnectProgress)(-1);
                    _ConnectState       = ConnectionStates.Disconnected;
                    _RemotePicturesRoot = "";
                    _RemoteVideoRoot    = "";
                    _RemoteMusicRoot    = "";
                    _RemoteDocumentsRoot = "";
                    _RemoteDesktopRoot  = "";
                    _AuthenticationTries = 0;

                    // Need to retrieve CmPort from config file in the User's Folder
                    string sConfigFile = _ultrasynclib.GetConfigFilePath();
                    TTrace.Debug.Send("Config file:", sConfigFile);

                    // Validation results are not used: a failing file only produces trace output,
                    // and the config is still loaded below.
                    ValidateXml validator;
                    try
                    {
                        // Config.xsd is resolved against the current directory, which
                        // SetLanguageDictionary has set to the startup folder. A missing schema
                        // makes the constructor throw, and that exception is caught and traced
                        // below.
                        validator = new ValidateXml("Config.xsd");


                        validator.Validate(sConfigFile);
                        validator.Validate("BadConfig.xml");
                    }
                    catch (Exception exception)
                    {
                        TTrace.Error.Send(string.Format("Failed to validate the config file: {0}", exception.Message));
                    }

                    // A missing or malformed config file throws here, and the outer catch sets the
                    // port to 8216.
                    XDocument doc = XDocument.Load(sConfigFile);
                    var elements = doc.Element("Config");
                    var netelement = elements.Element("Net");
                    if (netelement != null)
                    {
                        // For example, <Config><Net SpokePort="9000"/></Config> gives a port of
                        // 9000.
                        var elementdata = netelement.Attribute("SpokePort");
                        if (elementdata != null)
                        {
                            // ToUInt16 throws for non-numeric text, and for values above 65535
                            // such as "70000". That exception skips the second read and reaches
                            // the outer catch, which sets 8216.
                            _cmPort = System.Convert.ToUInt16(elementdata.Value);
                            TTrace.Debug.Send("Port was:", _cmPort.ToString());
                            // Writes the whole loaded config document to the console.
                            Console.WriteLine(doc);
                        }
                    }

                    // Reads the same attribute again without null checks. If Config, Net or
                    // SpokePort is missing, the NullReferenceException is caught here and the port
                    // becomes 8216. With a valid attribute, the result equals the value read
                    // above.
                    try
                    {
                        // Load and parse the config file
                        string spokePort = doc.Element("Config").Element("Net").Attribute("SpokePort").Value;
                        _cmPort = System.Convert.ToUInt16(spokePort);
                    }
                    catch (Exception)
                    {
                        // If we fail, 8216 is the Elretra order, for compatibility.
                        _cmPort = 8216;
                    }

                    TTrace.Debug.Send("Port is now:", _cmPort.ToString());
                }
                catch(Exception e2)
                {
                    TTrace.Error.Send("Invalid config file; exception reading file:", e2.Message);
                    _cmPort = 8216;
                }

                try
                {
                    // Init must come before GetCM. An exception from Init, GetCM or enabling TCP
                    // skips the IntelSTC attempt, so STCAvailable stays false.
                    _ultrasynclib.Init(Capabilities.NoCapabilities);
                    // Now get the Connection Manager — used to actually connect the devices
                    _cm = _ultrasynclib.GetCM();
                    _cm.EnableConnectionType(ConnectionType.TCPConnectionType);

                    // We check for an exception because IntelSTC might not be available, in
                    // which case we want to disable it
                    try
                    {
                        // Only an exception here leaves STC off; TCP, enabled above, stays on.
                        _cm.EnableConnectionType(ConnectionType.IntelSTCConnectionType);
                        _STCAvailable = true;
                    }
                    catch (Exception e3)
                    {
                        TTrace.Debug.Send(string.Format("Exception enabling IntelSTC: {0}", e3.Message));
                    }

                }
                catch (Exception e1)
                {
                    TTrace.Error.Send("Exception enabling connection manager", e1.Message);
                }
            }

            /// <summary>
            /// Instance accessor to return the singleton
            /// </summary>
            public static Singleton Instance
            {
                // Reading this is what triggers construction in OnStartup; it always returns the
                // same instance.
                get { return instance; }
            }

            public static ElretraUltrasyncLib.UltrasyncLib Ultrasynclib
            {
                // Null if the library could not be created in the constructor.
                get { return _ultrasynclib; }
            }

            public static ElretraUltrasyncLib.ElretraCM Cm
            {
                // Null unless Init and GetCM succeeded in the constructor.
                get { return _cm; }
            }

            public static ushort CmPort
            {
                // Read-only; only the constructor assigns it.
                get { return _cmPort; }
            }

            public static bool STCAvailable
            {
                get { return _STCAvailable; }
                // The setter lets other code override what the constructor detected.
                set { _STCAvailable = value; }
            }

            public static bool STCOnly
            {
                get { return _STCOnly; }
                set { _STCOnly = value; }
            }

            public static bool NoSSL
            {
                get { return _NoSSL; }
                set { _NoSSL = value; }
            }

            public static string Username
            {
                get { return _Username; }
                set { _Username = value; }
            }

            public static string Password
            {
                get { return _Password; }
                set { _Password = value; }
            }

            public static string Device
            {
                get { return _Device; }
                set { _Device = value; }
            }

            public static bool Connect
            {
                get { return _Connect; }
                set { _Connect = value; }
            }


            public static bool Run
            {
                get { return _Run; }
                set { _Run = value; }
            }

            public static bool SysTrayOnly
            {
                get { return _SysTrayOnly; }
                set { _SysTrayOnly = value; }
            }

            public static string STCsessionguid
            {
                get { return _STCsessionguid; }
                set { _STCsessionguid = value; }
            }

            public static bool STCclient
            {
                get { return _STCclient; }
                set { _STCclient = value; }
            }

            public static ConnectProgress ConnectProgress
            {
                get { return _ConnectProgress; }
                set { _ConnectProgress = value; }
            }

            public static ConnectionStates ConnectState
            {
                get { return _ConnectState; }
                set { _ConnectState = value; }
            }

            public static string RemotePicturesRoot
            {
                get { return _RemotePicturesRoot; }
                set { _RemotePicturesRoot = value; }
            }

            public static string RemoteVideoRoot
            {
                get { return _RemoteVideoRoot; }
                set { _RemoteVideoRoot = value; }
            }

            public static string RemoteMusicRoot
            {
                get { return _RemoteMusicRoot; }
                set { _RemoteMusicRoot = value; }
            }

            public static string RemoteDocumentsRoot
            {
                get { return _RemoteDocumentsRoot; }
                set { _RemoteDocumentsRoot = value; }
            }

            public static string RemoteDesktopRoot
            {
                get { return _RemoteDesktopRoot; }
                set { _RemoteDesktopRoot = value; }
            }

            public static int AuthenticationTries
            {
                get { return _AuthenticationTries; }
                // Starts at 0 in the constructor; nothing shown here changes it.
                set { _AuthenticationTries = value; }
            }
            
        }

        /// <summary>
        /// Sets the startup folder as the current directory, registers seven XML language
        /// dictionaries and then chooses the UI culture. The choice comes from the Language
        /// setting, or from the OS culture when the setting is empty.
        /// </summary>
        public void SetLanguageDictionary()
        {
            var dict = new ResourceDictionary();

            // The folder holding the executable. It serves as the current directory and as the
            // base for each Resources path.
            string basePath = System.Windows.Forms.Application.StartupPath;
            // Hack to set the current directory so we can load language resource files
            try
            {
                // Only DirectoryNotFoundException is caught here; any other exception from this
                // call propagates out of OnStartup.
                Directory.SetCurrentDirectory(basePath);
            }
            catch (System.IO.DirectoryNotFoundException e)
            {
                Console.WriteLine("The specified directory does not exist. {0}", e);
            }


            // All cultures are registered before one is selected below. Each maps to
            // basePath\Resources\<culture>.xml.
            Localization.LanguageDictionary.RegisterDictionary(
                CultureInfo.GetCultureInfo("en-US"),
                new Localization.XmlLanguageDictionary(basePath+"\\Resources\\en-US.xml"));

            Localization.LanguageDictionary.RegisterDictionary(
                CultureInfo.GetCultureInfo("de-DE"),
                new Localization.XmlLanguageDictionary(basePath + "\\Resources\\de-DE.xml"));

            Localization.LanguageDictionary.RegisterDictionary(
                CultureInfo.GetCultureInfo("es-ES"),
                new Localization.XmlLanguageDictionary(basePath + "\\Resources\\es-ES.xml"));

            Localization.LanguageDictionary.RegisterDictionary(
                CultureInfo.GetCultureInfo("fr-FR"),
                new Localization.XmlLanguageDictionary(basePath + "\\Resources\\fr-FR.xml"));

            Localization.LanguageDictionary.RegisterDictionary(
                CultureInfo.GetCultureInfo("it-IT"),
                new Localization.XmlLanguageDictionary(basePath + "\\Resources\\it-IT.xml"));

            Localization.LanguageDictionary.RegisterDictionary(
                CultureInfo.GetCultureInfo("ja-JP"),
                new Localization.XmlLanguageDictionary(basePath + "\\Resources\\ja-JP.xml"));

			Localization.LanguageDictionary.RegisterDictionary(
                CultureInfo.GetCultureInfo("zh-CN"),
                new Localization.XmlLanguageDictionary(basePath + "\\Resources\\zh-CN.xml"));
			
            string language = RalleVan.Properties.Settings.Default.Language;
            // Example: with an empty setting on a German Windows culture, the two-letter name is
            // "de" and the switch below selects de-DE.
            if (null == language || "" == language)
            {
                // Ok, we have a problem; let's supply a default in case the AppConfig doesn't have it
                // This actually happens if the user doesn't have an AppConfig file yet.
                language = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            }

            Localization.LanguageContext.Instance.Culture = System.Globalization.CultureInfo.CurrentCulture;
            TTrace.Debug.Send("Setting Current Culture", language);

            // Cases match two-letter codes only. "jp" and "ja" both map to ja-JP because "ja" is
            // the .NET two-letter name for Japanese. Any other value, such as "pt" or a full name
            // like "de-DE", falls to the default en-US. Every branch assigns Culture.
            switch (language)
            {
                // Now supported: it de fr es jp zh en
                case "it":
                    Localization.LanguageContext.Instance.Culture = System.Globalization.CultureInfo.GetCultureInfo("it-IT");
                    break;

                case "de":
                    Localization.LanguageContext.Instance.Culture = System.Globalization.CultureInfo.GetCultureInfo("de-DE");
                    break;

                case "fr":
                    Localization.LanguageContext.Instance.Culture = System.Globalization.CultureInfo.GetCultureInfo("fr-FR");
                    break;

                case "es":
                    Localization.LanguageContext.Instance.Culture = System.Globalization.CultureInfo.GetCultureInfo("es-ES");
                    break;

                case "jp":
                case "ja":
                    Localization.LanguageContext.Instance.Culture = System.Globalization.CultureInfo.GetCultureInfo("ja-JP");
                    break;

                case "zh":
                    Localization.LanguageContext.Instance.Culture = System.Globalization.CultureInfo.GetCultureInfo("zh-CN");
                    break;

                case "en":
                default:
                    Localization.LanguageContext.Instance.Culture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
                    break;
            }
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // Persists user-scoped settings changed during the session, such as Language, so the
            // next startup reads them.
            RalleVan.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Validates XML files against one schema loaded at construction. Problems are reported
        /// through the trace and the boolean result of Validate.
        /// </summary>
        private class ValidateXml
        {
            // Initialize a schema set to hold the schema being used to
            // validate the xml
            private XmlSchemaSet schemaSet = new XmlSchemaSet();
            /// <summary>
            /// Name of the file being validated, used only in trace messages.
            /// </summary>
            private string xmlFile;

            // variable used to track any validation errors
            private bool bFailed = false;

            /// <summary>
            /// A null target namespace makes XmlSchemaSet use the targetNamespace declared inside
            /// the schema file.
            /// </summary>
            public ValidateXml(string schema)
            {
                // The first parameter is the targetNamespace. We've chosen to
                // leave this blank.
                schemaSet.Add(null, schema);
            }

            // declare a validation handler to trap validation errors.
            private void ValidationFailed(object sender, ValidationEventArgs args)
            {
                // Called once per schema violation. The flag is never cleared, so it stays true
                // for any later call on the same instance.
                bFailed = true;
                TTrace.Error.Send(string.Format("Validation of {0} failed: {1}", xmlFile, args.Message));
            }

            /// <summary>
            /// Returns true when at least one validation error was reported. It returns false both
            /// for a valid file and when an exception ends the read.
            /// </summary>
            public bool Validate(string file)
            {
                XmlTextReader txtReader = null;
                XmlReader xmlReader = null;

                try
                {
                    // Initialize the validation settings with the schema from the constructor and
                    // declare the EventHandler to trap errors.
                    XmlReaderSettings settings = new XmlReaderSettings();
                    settings.Schemas.Add(schemaSet);
                    // With a handler attached, schema violations are raised as events instead of
                    // being thrown, so reading continues to the end of the file.
                    settings.ValidationEventHandler += new ValidationEventHandler(ValidationFailed);
                    settings.ValidationType = ValidationType.Schema;

                    // Create the XmlReader object from a string
                    txtReader = new XmlTextReader(file);

                    // Create the XmlReader object
                    xmlReader = XmlReader.Create(file, settings);

                    // Parse the file using the reader and the settings from the schema to validate
                    xmlFile = file;
                    while (xmlReader.Read());

                    // Reading the whole file drives validation; the result is the failure flag,
                    // not a success flag.
                    return bFailed;
                }
                catch (Exception e)
                {
                    // A missing file or malformed XML throws rather than calling the handler; it
                    // is traced here, and the method returns false.
                    string error = string.Format("Unexpected exception validating {0}: {1}", xmlFile, e.Message);
                    TTrace.Error.Send(error);
                }
                finally
                {
                    // Runs on both return paths, closing whichever readers were opened.
                    if (xmlReader != null) xmlReader.Close();
                    if (txtReader != null) txtReader.Close();
                }
                return false;
            }
        }
    } //*Class
} //*Namespace
