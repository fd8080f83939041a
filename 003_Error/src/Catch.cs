/*
 * Records exceptions as JSON text files in a folder for each local date on drive C. Exception
 * writes a record for an exception passed in directly. FirstChanceExceptions has the signature of
 * a first-chance exception handler and writes a record for each exception it does not filter out.
 * Both build their content through Init, which gathers the UTC time, the current HTTP request's
 * server variables and headers when there is one, the host's addresses, the process environment
 * and the exception's text.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Web;
using System.Web.Script.Serialization;
namespace Error
{
    public class Catch
    {
        // Set while this thread writes an exception, so what the handler itself throws does not
        // bring it back.
        [ThreadStatic]
        private static bool writing;
        /// <summary>
        /// Nothing here catches errors, so a failure while gathering data or writing the file
        /// reaches the caller.
        /// </summary>
        public static void Exception(Exception ex)
        {
            Dictionary<string, object> dictionary = Init(ex);
            if (!Directory.Exists("C:/ErrorCatch/" + DateTime.Now.ToString("yyyy-MM-dd") + "/"))
                Directory.CreateDirectory("C:/ErrorCatch/" + DateTime.Now.ToString("yyyy-MM-dd") + "/");
            // File names use the local time to the second plus a random number below 999999, e.g.
            // "14-05-09-123456.txt". Each generator gets its own seed, as generators seeded by
            // the clock give the same number within one tick.
            File.WriteAllText("C:\\ErrorCatch\\" + DateTime.Now.ToString("yyyy-MM-dd") + "\\" + DateTime.Now.ToString("HH-mm-ss") + "-" + new Random(Guid.NewGuid().GetHashCode()).Next(999999) + ".txt", new JavaScriptSerializer().Serialize(dictionary));
        }
        public static void FirstChanceExceptions(object sender, FirstChanceExceptionEventArgs e)
        {
            // Skips exceptions whose message carries the "[SelfException]" marker or whose Source
            // names one of three framework assemblies. It also skips any exception raised on this
            // thread while a record is being written.
            if (writing || e.Exception.Message.Contains("[SelfException]") || e.Exception.Source.Contains("Microsoft.CSharp") || e.Exception.Source.Contains("System.Web") || e.Exception.Source.Contains("mscorlib"))
                return;
            // Set before Init because gathering data and writing the file can throw, and those
            // throws raise this event again on the same thread. The finally block clears it even
            // when writing fails.
            writing = true;
            try
            {
                Dictionary<string, object> dictionary = Init(e.Exception);
                if (!Directory.Exists("C:/ErrorCatch/" + DateTime.Now.ToString("yyyy-MM-dd") + "/"))
                    Directory.CreateDirectory("C:/ErrorCatch/" + DateTime.Now.ToString("yyyy-MM-dd") + "/");
                File.WriteAllText("C:\\ErrorCatch\\" + DateTime.Now.ToString("yyyy-MM-dd") + "\\" + DateTime.Now.ToString("HH-mm-ss") + "-" + new Random(Guid.NewGuid().GetHashCode()).Next(999999) + ".txt", new JavaScriptSerializer().Serialize(dictionary));
            }
            finally
            {
                writing = false;
            }
        }
        private static Dictionary<string, object> Init(Exception ex)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            // Stored in UTC, while the folder and file names use local time, so the two differ by
            // the server's offset.
            dictionary.Add("DateTime", DateTime.Now.ToUniversalTime());
            if (HttpContext.Current != null)
            {
                dictionary.Add("ServerVariables", Error.Catch.ToDictionary(HttpContext.Current.Request.ServerVariables));
                dictionary.Add("Headers", Error.Catch.ToDictionary(HttpContext.Current.Request.Headers));
            }
            IPHostEntry hostEntry = Dns.GetHostEntry(Dns.GetHostName());
            Dictionary<string, string> projectInfo = new Dictionary<string, string>();
            projectInfo.Add("InternalIP", string.Join(",", hostEntry.AddressList.Select(x => x.ToString())));
            dictionary.Add("Project", projectInfo);
            Dictionary<string, string> environmentVariables = new Dictionary<string, string>();
            foreach (System.Collections.DictionaryEntry environmentVariable in System.Environment.GetEnvironmentVariables())
                environmentVariables.Add((string)environmentVariable.Key, (string)environmentVariable.Value);
            dictionary.Add("Environment", environmentVariables);
            // As text (type, message and stack): the serializer refuses a thrown exception itself,
            // whose TargetSite leads into circular reflection objects.
            dictionary.Add("Exception", ex.ToString());
            return dictionary;
        }
        private static Dictionary<string, string> ToDictionary(NameValueCollection nvc)
        {
            // The NameValueCollection indexer joins repeated values with commas, so two "Accept"
            // headers "a" and "b" become the single value "a,b".
            return nvc.AllKeys.ToDictionary(k => k, k => nvc[k]);
        }
    }
}
