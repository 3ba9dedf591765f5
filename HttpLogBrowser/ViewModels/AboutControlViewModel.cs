/*
 * Supplies what an About view binds to: the running assembly's file version, fixed product, web
 * and support strings, and a list of bundled third-party libraries with their license links.
 * Instances come from Create, which goes through DevExpress ViewModelSource, and the version is
 * read once in the constructor. NavigateUrl hands any of these links to the shell, turning a bare
 * mail address into a mailto link first.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LogUILibrary.ViewModels;
using EvtBaseLibrary;


namespace HttpLogBrowser.ViewModels
{
    [POCOViewModel]
    public class AboutControlViewModel
    {
        public static AboutControlViewModel Create()
        {
            // ViewModelSource builds a runtime subclass of this type, which is why the constructor
            // is protected rather than public.
            return ViewModelSource.Create<AboutControlViewModel>(() => new AboutControlViewModel());
        }

        /// <summary>
        /// Fixed list exposed through Libraries; each entry pairs a library name with its web site
        /// and license link for display.
        /// </summary>
        SoftwareLibrary[] _Libraries = new SoftwareLibrary[]
        {
            new SoftwareLibrary()
            {
                Name = "ua-parser",
                WebSite = "http://www.uaparser.org/",
                LicenseUrl = "https://www.apache.org/licenses/LICENSE-2.0",
            },

            new SoftwareLibrary()
            {
                Name = "Extended WPF Toolkit™ Community Edition",
                WebSite = "http://wpftoolkit.codeplex.com/",
                LicenseUrl = "http://wpftoolkit.codeplex.com/license",
            },
        };

        protected AboutControlViewModel()
        {
            // Reads the version resource of the file the executing assembly was loaded from, so
            // the shown version follows the built file, not any value typed in code.
            FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            VersionNumber = myFileVersionInfo.FileVersion;
        }

        public string WebSiteUrl
        {
            get
            {
                return "https://www.vendor.example";
            }
        }

        public string ProductUrl
        {
            get
            {
                return "https://www.vendor.example/products/httplogbrowser";
            }
        }

        public string SupportUrl
        {
            get
            {
                return "support@vendor.example";
            }
        }

        public int YearCopyRight
        {
            get
            {
                return 2017;
            }
        }

        public string VersionNumber { get; private set; }

        public void NavigateUrl(string url)
        {
            // Example: "support@x" contains '@' and lacks the prefix, so it becomes
            // "mailto:support@x"; a value already starting with "mailto:" in any letter case is
            // left as is.
            if (url.Contains('@') && !url.ToLower().StartsWith("mailto:"))
            {
                url = "mailto:" + url;
            }
            // ProcessStartInfo is given only the link, so the shell chooses the default browser or
            // mail handler to open it.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url));
        }

        public IEnumerable<SoftwareLibrary> Libraries
        {
            get
            {
                return _Libraries;
            }
        }
    }

    public class SoftwareLibrary
    {
        public string Name { get; set; }
        public string WebSite { get; set; }
        public string LicenseUrl { get; set; }
    }
}
