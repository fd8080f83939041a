using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Cyvanor.Pritenia.Shared.Data.Cache;
using RestSharp;

namespace Cyvanor.Pritenia.Shared.Data.Helpers
{
    /// <summary>
    /// Logging, error messages, cache lifetimes and response checks shared by the service and the add-in.
    /// </summary>
    public static class Helpers
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger("f");
        private static bool unauthorizedLogged;

        /// <summary>
        /// Writes the event to the add-in's log.
        /// </summary>
        public static void TrackEvent(string eventName, string message)
        {
            logger.Info(eventName + ": " + message);
        }

        /// <summary>
        /// Logs the error under its message id and, when showMessage is set, shows it to the user
        /// with the id in the caption.
        /// </summary>
        public static void ErrorMessage(string message, string messageId, string functionName, bool showMessage = true)
        {
            logger.Error("Message ID:" + messageId + " " + functionName + ": " + message);
            if (showMessage)
            {
                ShowMessage(message, "Message ID:" + messageId + " " + functionName);
            }
        }

        /// <summary>
        /// Tells the user that Business Central cannot be reached.
        /// </summary>
        public static void NotConnected()
        {
            TrackEvent("NotConnected", "Business Central could not be reached");
            ShowMessage("There is no connection to Business Central. Check the network and the add-in's configuration.", "Message ID:400");
        }

        public static bool IsConnected()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        public static DateTime GetExpireTime()
        {
            return GetExpireTime(ExpireTime.Medium);
        }

        public static DateTime GetExpireTime(ExpireTime expireTime)
        {
            switch (expireTime)
            {
                case ExpireTime.Five:
                case ExpireTime.FiveMinutes:
                    return DateTime.Now.AddMinutes(5);
                case ExpireTime.Minutes10:
                    return DateTime.Now.AddMinutes(10);
                case ExpireTime.Minutes30:
                    return DateTime.Now.AddMinutes(30);
                case ExpireTime.ThirtyFiveMinutes:
                    return DateTime.Now.AddMinutes(35);
                case ExpireTime.Minutes60:
                case ExpireTime.SixtyMinutes:
                case ExpireTime.Medium:
                    return DateTime.Now.AddMinutes(60);
                case ExpireTime.ThreeHours:
                    return DateTime.Now.AddHours(3);
                case ExpireTime.Long:
                    return DateTime.Now.AddHours(8);
                case ExpireTime.Day:
                    return DateTime.Now.AddDays(1);
                case ExpireTime.VeryLong:
                    return DateTime.Now.AddDays(7);
                default:
                    return DateTime.Now.AddMonths(1);
            }
        }

        /// <summary>
        /// True when Business Central refused the call for want of a valid token, so the caller
        /// fetches a new one and repeats the call.
        /// </summary>
        public static bool IsUnauthorized(this IRestResponse response)
        {
            return IsUnauthorized(response, true);
        }

        /// <summary>
        /// As the extension, and callable without a receiver. With onlyShowOnce the refusal is
        /// logged the first time only.
        /// </summary>
        public static bool IsUnauthorized(IRestResponse response, bool onlyShowOnce = true)
        {
            if (response == null || response.StatusCode != HttpStatusCode.Unauthorized)
            {
                return false;
            }
            if (!onlyShowOnce || !unauthorizedLogged)
            {
                unauthorizedLogged = true;
                TrackEvent("Unauthorized", response.ResponseUri + " refused the token");
            }
            return true;
        }

        public static string ComputeSha256Hash(this string rawData)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(rawData));
                StringBuilder builder = new StringBuilder();
                foreach (byte b in bytes)
                {
                    builder.Append(b.ToString("x2"));
                }
                return builder.ToString();
            }
        }

        private static void ShowMessage(string message, string caption)
        {
            try
            {
                MessageBox.Show(message, caption);
            }
            catch (Exception ex)
            {
                // Without a desktop (a service or a test run) no box can be shown; the log keeps the message.
                logger.Warn(caption + " could not be shown: " + ex.Message);
            }
        }
    }
}
