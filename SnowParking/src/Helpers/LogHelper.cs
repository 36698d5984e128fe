/*
 * Sends failures and usage to App Center: LogError flattens an exception plus optional context
 * into a string dictionary for Crashes.TrackError, and LogEvent passes a name and its properties
 * straight to Analytics.TrackEvent. The private formatters build readable "Class.Method" and
 * message strings, with fallbacks for missing parts.
 */
namespace SnowParking.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Extensions;
    using Microsoft.AppCenter.Analytics;
    using Microsoft.AppCenter.Crashes;

    public static class LogHelper
    {
        #region Public Methods

        public static void Log(Type classType, string methodName, string optionalMessage = "",
            Dictionary<string, string> optionalParameters = null)
        {
        }


        public static void LogError(this Exception exception, string optionalMessage = "",
            Dictionary<string, string> optionalParameters = null)
        {
            var classException = exception.Source.ToString();
            var methodException = exception.TargetSite.ToString();

            // A null dictionary is swapped for an empty one so the Join below always has something
            // to enumerate.
            if (optionalParameters == null)
            {
                optionalParameters = new Dictionary<string, string>();
            }

            var errorAttachment = new Dictionary<string, string>();
            errorAttachment.Add("Class", classException);
            errorAttachment.Add("Method", methodException);
            errorAttachment.Add("OptionalMessage", optionalMessage);
            // Pairs are flattened into one value, for example {tab: Map, id: 7} becomes "tab: Map,
            // id: 7"; an empty dictionary gives an empty string.
            errorAttachment.Add("OptionalParameters", string.Join(", ", optionalParameters.Select(p => p.Key + ": " + p.Value)));
            errorAttachment.Add("StackTrace", exception.StackTrace);

            // The attachment always carries the same five keys, so error reports can be filtered
            // by them.
            Crashes.TrackError(exception, errorAttachment);
        }


        public static void LogEvent(string eventText, Dictionary<string, string> parameters = null)
        {
            // parameters is passed through unchanged, null included.
            Analytics.TrackEvent(eventText, parameters);
        }

        #endregion

        #region Methods

        private static string FormatClassAndMethod(Type classType, string methodName)
        {
            // Missing parts get placeholders, for example (null, "Load") gives
            // "ClassUnknown.Load".
            var className = classType != null && classType.Name.HasValue() ? classType.Name : "ClassUnknown";

            var validMethod = methodName.HasValue() ? methodName : "MethodNameUnknown";

            return className + "." + validMethod;
        }


        private static string FormatClassAndMethod(string classType, string methodName)
        {
            var className = classType.HasValue() ? classType : "ClassUnknown";

            var validMethod = methodName.HasValue() ? methodName : "MethodNameUnknown";

            return className + "." + validMethod;
        }


        private static string FormatException(Exception exception)
        {
            if (exception == null)
            {
                return string.Empty;
            }

            // Outer and inner messages are joined only when both have text; for example "Load
            // failed" with inner "Timeout" gives "Load failed, Timeout", and a blank inner message
            // leaves just the outer one.
            if (exception.InnerException == null || exception.InnerException.Message.HasValue() == false)
            {
                return exception.Message;
            }

            if (exception.Message.HasValue() == false)
            {
                return exception.InnerException.Message;
            }

            return exception.Message + ", " + exception.InnerException.Message;
        }


        private static string FormatOptionals(string optionalMessage = "",
            Dictionary<string, string> optionalParameters = null)
        {
            if (string.IsNullOrWhiteSpace(optionalMessage) && optionalParameters == null)
            {
                return string.Empty;
            }

            if (string.IsNullOrWhiteSpace(optionalMessage))
            {
                return optionalParameters.ToString();
            }

            if (optionalParameters == null)
            {
                return optionalMessage;
            }

            return optionalMessage + ", " + optionalParameters.ToString();
        }

        #endregion
    }
}
