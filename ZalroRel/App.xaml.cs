/*
 * Starts the WPF application: builds the main window with restricted default settings, loads the
 * alias map, and loads the post-open parameter hooks from an embedded JSON resource. It then walks
 * the command-line arguments to open parameter files and apply the advanced-user switch, and
 * finally shows the window. For unhandled dispatcher exceptions, one specific list-editing message
 * is ignored and any other exception ends the process after a message box.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using ZalroRel.Hooks;
using Newtonsoft.Json;

namespace ZalroRel {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App {

        private void Application_Startup(object sender, StartupEventArgs e) {

            Trace.AutoFlush = true;

            MainWindow mainWindow = new MainWindow();
            mainWindow.AllowUploadWithoutDownload = false;
            mainWindow.AllowUploadVisibility = Visibility.Collapsed;
            mainWindow.AllowHPV1000StandardMenu = false;
            string crmPath = null;
            string hpv900MappingPath = null;

            // Both paths start null, and Path.GetDirectoryName(null) returns null, so this branch
            // runs and each path becomes the executable's folder followed by a backslash.
            if (string.IsNullOrEmpty(Path.GetDirectoryName(crmPath))) {
                // no path or a relative path, use relative to the application
                string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                crmPath = path + "\\" + crmPath;
                hpv900MappingPath = path + "\\" + hpv900MappingPath;
            }

            ParLib.ParUtilities.LoadAliasMap();

            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ZalroRel.Resources.Hooks.PostParFileOpenHooks.json")) {
                using (StreamReader reader = new StreamReader(stream)) {
                    var serializer = new JsonSerializer();
                    var hooks = (List<ParameterHook>) serializer.Deserialize(reader, typeof (List<ParameterHook>));
                    // ToDictionary keys the hooks by ParameterName and throws if two hooks in the
                    // resource share a name.
                    mainWindow.PostParFileOpenHooks = hooks.ToDictionary(h => h.ParameterName);
                }
            }

            // Matches any path ending in .par or .parx; the match is case-sensitive, so an
            // upper-case extension is not accepted.
            Regex re = new Regex(".*\\.parx?$");
            foreach (string arg in Environment.GetCommandLineArgs()) {

                if (File.Exists(arg) && re.IsMatch(arg)) {

                    // Every matching file is opened in argument order, and a file listed before
                    // --advanced-user is opened while the restricted defaults are still in place.
                    mainWindow.Open(arg, true); //Attempt to open as a project

                } else if (arg.StartsWith(@"--")) {
                    switch (arg) {
                        case @"--advanced-user":
                            mainWindow.AllowUploadWithoutDownload = true;
                            mainWindow.AllowUploadVisibility = Visibility.Visible;
                            mainWindow.AllowHPV1000StandardMenu = true;
                            mainWindow.AdvancedUser = true;
                            mainWindow.Title = @"ZalroRel --advanced-user " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
                            break;
                        default:
                            break;
                    }

                }

            }

            mainWindow.Show();
        }

        /**
         * Handles an unexpected exception by informing the user and shutting
         * down the application.
         */
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs args) {
            // This one InvalidOperationException message is marked handled and ignored so the
            // application keeps running; any other exception ends the process with exit code 1.
            if ((args.Exception is System.InvalidOperationException) &&
                ((System.InvalidOperationException) args.Exception).Message == @"'EditItem' is not allowed for this view.") {
                args.Handled = true;
                return;
            }
            MessageBox.Show(@"An unexpected exception has occurred. Shutting down the application.");
            args.Handled = true;

            Environment.Exit(1);
        }

        private static void OnProcessExit(object sender, EventArgs e) {
        }
    }
}
