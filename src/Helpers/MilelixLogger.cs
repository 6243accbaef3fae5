/*
 * Sets up the application's NLog logger once, when the class's static field is first initialized.
 * It reads a level name from settings, enables that level and those above it on every loaded rule,
 * and sets global diagnostics context values (extension, version, machine, user, OS) for layouts
 * to use. The version comes from the deployment first, then from settings, and otherwise stays
 * "Unknown". The other helpers turn exceptions and objects into text: FlattenException passes its
 * result through EscapeStringValue so it can be embedded in JSON, and ToJson serializes indented
 * output.
 */
using NLog;
using Newtonsoft.Json;
using System.Deployment.Application;
using System.Runtime.Serialization;
using System.Text;
using System;

namespace DradaTra.Helpers
{
    public class MilelixLogger
    {
        public static Logger LOGGER = GetAppLogger();

        /// <summary>
        /// This field has no initializer, so the value GetAppLogger assigns while LOGGER is being
        /// initialized is not overwritten afterwards.
        /// </summary>
        public static string loggerLEVEL;

        public static Logger GetAppLogger()
        {
            loggerLEVEL = DradaTra.Properties.Settings.Default.LoggerLEVEL;

            // Unknown names and null fall to Trace. "Stopped" maps to Fatal, so Reconfigure adds
            // only Fatal, and levels already on stay on.
            switch (loggerLEVEL)
            {
                case "Trace":
                    Reconfigure(LogLevel.Trace);
                    break;
                case "Stopped":
                    Reconfigure(LogLevel.Fatal);
                    break;
                case "Error":
                    Reconfigure(LogLevel.Error);
                    break;
                default:
                    Reconfigure(LogLevel.Trace);
                    break;
            }

            // The logger is named after this class, because GetAppLogger is declared here.
            Logger Logger = LogManager.GetCurrentClassLogger();
            string version = "Unknown";

            try
            {
                version = DeployedVersion();
            }
            catch (Exception)
            {
                version = "Unknown";
            }

            // The settings version is read only when the deployment lookup threw.
            if(version == "Unknown")
            {
                try
                {
                    version = DradaTra.Properties.Settings.Default.Version;
                }
                catch (Exception)
                {
                    version = "Unknown";
                }
            } 
            // If any of these reads throws, all five context values are overwritten with the
            // placeholder, including those already set.
            try
            {
                GlobalDiagnosticsContext.Set("exten", DradaTra.Properties.Settings.Default.SipUserName);
                GlobalDiagnosticsContext.Set("SoftphoneVersion", version);
                GlobalDiagnosticsContext.Set("MachineName", System.Environment.MachineName);
                GlobalDiagnosticsContext.Set("UserName", System.Environment.UserName);
                GlobalDiagnosticsContext.Set("OSVersion", System.Environment.OSVersion.ToString());
            }
            catch (Exception)
            {
                GlobalDiagnosticsContext.Set("exten", "UnKown");
                GlobalDiagnosticsContext.Set("SoftphoneVersion", "UnKown");
                GlobalDiagnosticsContext.Set("MachineName", "UnKown");
                GlobalDiagnosticsContext.Set("UserName", "UnKown");
                GlobalDiagnosticsContext.Set("OSVersion", "UnKown");
            }             
           
            return Logger;
        }

        /// <summary>
        /// Kept apart so that a runtime without System.Deployment (Mono) fails only this call,
        /// inside the caller's try, and not the whole logger set-up.
        /// </summary>
        private static string DeployedVersion()
        {
            return ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();
        }

        /// <summary>
        /// Unfolds the exception and its first inner exception into a single, formatted message
        /// </summary>
        public static string FlattenException(Exception exception)
        {
            var stringBuilder = new StringBuilder();
            int depth = 0;

            // The loop stops after the exception and its first inner exception. A null exception
            // yields an empty string.
            while (exception != null && depth < 2)
            {
                stringBuilder.AppendLine(exception.ToString());
                stringBuilder.AppendLine(exception.Message);
                stringBuilder.AppendLine(exception.StackTrace);

                exception = exception.InnerException;
                depth++;
            }

            return EscapeStringValue(stringBuilder.ToString());
        }

        /// <summary>
        /// Escapes slash, backslash and double quote with a leading backslash, and control
        /// characters as \uXXXX, so the text can sit inside a JSON string. A null value throws.
        /// </summary>
        public static string EscapeStringValue(string value)
        {
            const char BACK_SLASH = '\\';
            const char SLASH = '/';
            const char DBL_QUOTE = '"';

            // The capacity is only the input length, and escapes make the output longer.
            var output = new StringBuilder(value.Length);

            foreach (char c in value)
            {
                switch (c)
                {
                    case SLASH:
                        output.AppendFormat("{0}{1}", BACK_SLASH, SLASH);
                        break;

                    case BACK_SLASH:
                        output.AppendFormat("{0}{0}", BACK_SLASH);
                        break;

                    case DBL_QUOTE:
                        output.AppendFormat("{0}{1}", BACK_SLASH, DBL_QUOTE);
                        break;

                    default:
                        // JSON allows no raw control characters, line breaks included.
                        if (c < ' ')
                            output.AppendFormat("\\u{0:x4}", (int)c);
                        else
                            output.Append(c);
                        break;
                }
            }

            return output.ToString();
        }

        public static void PreserveStackTrace(Exception e)
        {
            var ctx = new StreamingContext(StreamingContextStates.CrossAppDomain);
            var mgr = new ObjectManager(null, ctx);
            var si = new SerializationInfo(e.GetType(), new FormatterConverter());

            // Copies the exception's serializable state, including its stack trace, into si.
            e.GetObjectData(si, ctx);
            mgr.RegisterObject(e, 1, si);
            // Applies the recorded state back onto the same object. This is the usual way to keep
            // the existing stack trace when e is rethrown later.
            mgr.DoFixups();
        }

        public static void Reconfigure(LogLevel logLevel)
        {
            // Enables the given level and every level above it on each rule; levels already
            // enabled stay on. Throws if no NLog configuration is loaded.
            foreach (var item in LogManager.Configuration.LoggingRules)
            {
                item.EnableLoggingForLevels(logLevel, LogLevel.Fatal);
            }

            // Loggers that were already created pick up the changed rules only after this call.
            LogManager.ReconfigExistingLoggers();
        }

        public static string ToJson(object value)
        {
            // With Ignore, a property that leads back to an object already being serialized is
            // skipped instead of raising an error.
            var setting = new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };

            return JsonConvert.SerializeObject(value, Newtonsoft.Json.Formatting.Indented, setting);            
        }
    }
}
