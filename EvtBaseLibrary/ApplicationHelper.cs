/*
 * Sets up per-application storage and tracing once at startup. Init stores the names and the
 * portable flag, then InitFolders chooses the data folder and InitLogFile starts a trace log
 * inside it. In portable mode the folder is "Data" beside the executable; otherwise it is
 * ApplicationData\CompanyName\ApplicationName. Every folder is created if missing, and all results
 * are held in static properties.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace EvtBaseLibrary
{
    public class ApplicationHelper
    {
        public static string CompanyName { get; private set; }
        public static string ApplicationName { get; private set; }

        public static void Init(string companyName, string applicationName, bool portableMode = false)
        {
            CompanyName = companyName;
            ApplicationName = applicationName;
            PortableMode = portableMode;
            // InitFolders must run first, because InitLogFile reads ApplicationUserFolder to place
            // Log.txt.
            InitFolders();
            InitLogFile();
        }

        public static string CompanyUserFolder { get; private set; }
        public static string ApplicationUserFolder { get; private set; }


        private static void InitFolders()
        {
            if (portableMode)
            {
                // CompanyUserFolder is only set in the non-portable branch.
                ApplicationUserFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
            }
            else
            {
                CompanyUserFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), CompanyName);
                if (!Directory.Exists(CompanyUserFolder))
                {
                    Directory.CreateDirectory(CompanyUserFolder);
                }
                ApplicationUserFolder = Path.Combine(CompanyUserFolder, ApplicationName);
            }
            if (!Directory.Exists(ApplicationUserFolder))
            {
                Directory.CreateDirectory(ApplicationUserFolder);
            }
        }

        private static void InitLogFile()
        {
            string logFile = Path.Combine(ApplicationUserFolder, "Log.txt");
            // Each call to Init adds another listener to the shared Trace.Listeners collection.
            Trace.Listeners.Add(new TextWriterTraceListener(logFile, "TextListener"));
            // With AutoFlush, each trace write reaches the file at once instead of waiting for a
            // flush.
            Trace.AutoFlush = true;
        }

        private static bool portableMode;

        public static bool PortableMode
        {
            get { return portableMode; }
            set { portableMode = value; }
        }
    }
}
