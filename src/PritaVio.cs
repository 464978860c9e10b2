/*
 * Plain data holders describe an action seen on the computer, with its certificate entries and a
 * nested request whose flags start out true. An application context subclass holds a process-wide
 * static list of strings. Apart from field defaults, nothing here has behavior.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security;
using System.Security.Principal;
using System.Windows.Forms;

namespace PritaVio
{
    public class EvroRiaAction
    {
        public string fullpath;
        public string policyid;
        public string username;
        public int actionid;
        public string hash;
        public string processName;

        public List<EvroRiaCert> certs;
        public string actionType = "execute";
        public string applicationName = "";
        public string sha256 = "";
        public string applicationId;
        /// <summary>
        /// This is read once, when each instance is built, so an action keeps the computer id that
        /// was current at that moment.
        /// </summary>
        public string computerId = Program.ComputerId;
        public DateTime datetime;
        public bool logAction;
        public string serialNumber = "";
        public string deviceType = "";
        /// <summary>
        /// Each action gets its own request object, so editing one action's request never changes
        /// another's.
        /// </summary>
        public EvroRiaRequest requestDetails = new EvroRiaRequest();

    }

    public class EvroRiaRequest
    {
        public string Message = "";
        public bool AdminIsPresent = true;
        public bool RequestPermission = true;
        public bool IngoreNotifications = true;
        public int UploadFile = 1;
    }

    public class EvroRiaCert
    {
        public string sha;
        public string subject;
    }

    class EvroRiaContext : ApplicationContext
    {
        public static List<string> ExcludeNotifications = new List<string>();
    }
}
