/*
 * String codes grouped by area (general, registration, login, monitor, alert type, carrier, alert)
 * that describe the result of service operations. Each value equals its constant's name, so codes
 * compare by plain string equality and read the same when sent or logged as text.
 */
using System;

namespace BrilaVan.Rest
{
    public static class ServiceErrorCode
    {
        /// <summary>
        /// General Errors
        /// </summary>
        public const string NO_ERROR = "NO_ERROR";
        public const string SERVER_CONNECTION_EXCEPTION = "SERVER_CONNECTION_EXCEPTION";

        /// <summary>
        /// User registration
        /// </summary>
        public const string NOT_SIGNUP = "NOT_SIGNUP";
        public const string SIGNUP_FAILED = "SIGNUP_FAILED";
        /// <summary>
        /// A narrower signup failure than SIGNUP_FAILED, for an email that is already registered.
        /// </summary>
        public const string SIGNUP_FAILED_EMAIL_EXIST = "SIGNUP_FAILED_EMAIL_EXIST";
        /// <summary>
        /// User login
        /// </summary>
        public const string LOGIN_FAILED = "LOGIN_FAILED";
        /// <summary>
        /// Separates a login refused because the email is not yet verified from the general
        /// LOGIN_FAILED.
        /// </summary>
        public const string LOGIN_FAILED_EMAIL_NOT_VERIFIED = "LOGIN_FAILED_EMAIL_NOT_VERIFIED";
        public const string LOGOUT_FAILED = "LOGOUT_FAILED";
        public const string NOT_LOGIN = "NOT_LOGIN";
        public const string RESET_PASSWORD_REQUEST_FAILED = "RESET_PASSWORD_REQUEST_FAILED";
        public const string SET_PASSWORD_FAILED = "SET_PASSWORD_FAILED";

        /// <summary>
        /// Monitor
        /// </summary>
        public const string MONITOR_NO_ID = "MONITOR_NO_ID";
        public const string MONITOR_ALREADY_EXIST = "MONITOR_ALREADY_EXIST";
        public const string MONITOR_RETRIEVE_FAILED = "MONITOR_RETRIEVE_FAILED";
        public const string MONITOR_SAVE_FAILED = "MONITOR_SAVE_FAILED";

        /// <summary>
        /// Alert Type
        /// </summary>
        public const string ALERT_TYPE_RETRIEVE_FAILED = "ALERT_TYPE_RETRIEVE_FAILED";

        /// <summary>
        /// Carrier
        /// </summary>
        public const string CARRIER_RETRIEVE_FAILED = "CARRIER_RETRIEVE_FAILED";

        /// <summary>
        /// Alert
        /// </summary>
        public const string ALERT_SAVE_FAILED = "ALERT_SAVE_FAILED";

    }
}
