/*
 * Static helpers that write to Android's logcat under the tag ROEDroid and can show debug toasts.
 * Each entry starts with a source name taken from the cls argument. Events are written at info
 * level as "(TYPE)" followed by key-value pairs. Errors are written at error level, preceded by
 * the current target, the user id and the source.
 */
using System;
using System.Text;
using Android.Util;
using Android.Widget;
using Android.App;
using System.Collections.Generic;
using Android.Content;

namespace com.evrenia.roedroid
{
    public class Log
    {
        public enum ErrorClassEnum
        {
            UNCAUGHT,           // UNCAUGHT EXCEPTION
            NONFATAL,           // NONFATAL EXCEPTION WHERE EXECUTION HAS BEEN HANDLED SUCCESSFULLY
            FATAL,              // FATAL EXCEPTION WITH OUTCOMES UNKNOWN
            MEMORY,             // MEMORY HANDLING ERROR
            API,                // API REQUEST ERRORS
            NOTIF,              // NOTIFICATIONS HANDLING ERROR
            STORE,              // STORE HANDLING ERROR
            WEBVIEW,            // WEBVIEW HANDLING ERROR
            ROEREQUEST,         // ROEREQUEST HANDLING ERROR
            FACEBOOK            // FB CONNECT ERROR
        }

        public enum EventTypeEnum
        {
            TERMINATE,          // TERMINATION
            INFO,               // INFORMATIONAL EVENT
            MEMORY,             // MEMORY HANDLING EVENTS
            API,                // API EVENTS
            NOTIF,              // NOTIFICATION EVENTS
            STORE,              // STORE EVENTS
            WEBVIEW,            // WEBVIEW EVENTS
            ROEREQUEST,         // ROE REQUEST EVENTS
            TARGET,             // SETTINGS TARGET CHANGE
            USERLEVEL,          // SETTINGS USERLEVEL CHANGE
            ERROR,              // GENERIC ERROR
            ACTREC              // ACCOUNT RECOVERY
        }

        private static Log _instance = null;
        private static Log Instance
        {
            get
            {
                if (_instance == null) _instance = new Log();

                return _instance;
            }
        }

        public static void Start(Context context, string message)
        {
            Info(context, message);
        }

        public static void End(Context context, string message)
        {
            Info(context, message);
        }

        /// <summary>
        /// Example: Event(EventTypeEnum.API, this) from Media logs "com.evrenia.roedroid.Media:
        /// (API)".
        /// </summary>
        public static void Event(EventTypeEnum eventType, object cls)
        {
            Info(cls, string.Format("({0})", eventType.ToString()));
        }

        /// <summary>
        /// Puts the message under the key message, so Event(NOTIF, this, "Unregistered") logs
        /// "(NOTIF)&lt;message,Unregistered&gt;".
        /// </summary>
        public static void Event(Log.EventTypeEnum eventType, object cls, string message)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic["message"] = message;
            Event(eventType, cls, dic);
        }

        /// <summary>
        /// Pairs appear in the order the dictionary enumerates them.
        /// </summary>
        public static void Event(Log.EventTypeEnum eventType, object cls, Dictionary<string, string> messages)
        {
            Info(cls, string.Format("({0}){1}", eventType.ToString(), Log.ToString(messages)));
        }

        /// <summary>
        /// Example line: "target:Production user:&lt;uid&gt; src:API: &lt;message&gt;
        /// &lt;exception&gt;".
        /// </summary>
        public static void Error(ErrorClassEnum errorClass, object cls, string message, string exception)
        {
                string prefix = string.Format("target:{0} user:{1} src:{2}: ",
                  Settings.Target.ToString(),
                  Settings.UId,
                  ToClassName(cls)
                );
                global::Android.Util.Log.Error("ROEDroid", string.Format("{0}{1} {2}", prefix, message, exception));
        }

        /// <summary>
        /// exception.ToString() includes the type, message and stack trace, so the full trace
        /// reaches the log.
        /// </summary>
        public static void Error(ErrorClassEnum errorClass, object cls, string message, System.Exception exception)
        {
            Log.Error(errorClass, cls, message, exception.ToString());
        }

        public static void Info(object cls, string message)
        {
            global::Android.Util.Log.Info("ROEDroid", string.Format("{0}: {1}", ToClassName(cls), message));
        }

        /// <summary>
        /// Shows nothing unless Settings.ToastTracing is on, and uses the application context, so
        /// no activity is needed.
        /// </summary>
        public static void Toast(string msg)
        {
            if (Settings.ToastTracing)
            {
                Android.Widget.Toast.MakeText(Application.Context.ApplicationContext, msg, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Joins the strings with dots: {"a","b","c"} gives "a.b.c", and an empty array gives "".
        /// The dot depends on the builder's length, so {"","b"} gives "b" with no leading dot.
        /// </summary>
        public static string ToString(string[] a)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string i in a)
            {
                if (sb.Length > 0)
                {
                    sb.AppendFormat(".");
                }
                sb.Append(i);
            }
            return sb.ToString();
        }

        /// <summary>
        /// A string is used as it is; any other object gives its namespace-qualified type name, for
        /// example com.evrenia.roedroid.Media.
        /// </summary>
        static string ToClassName(object o)
        {
            string r = "";
            if (o is string)
            {
                r = o as string;
            }
            else
            {
                r = o.GetType().ToString();
            }
            return r;
        }

        /// <summary>
        /// Appends one "&lt;key,value&gt;" per pair, so {url: x} gives "&lt;url,x&gt;" and an empty
        /// dictionary gives "".
        /// </summary>
        public static string ToString(Dictionary<string, string> d)
        {
            string r = "";
            foreach (KeyValuePair<string, string> kv in d)
            {
                r += string.Format("<{0},{1}>", kv.Key, kv.Value);
            }
            return r;
        }
    }
}
