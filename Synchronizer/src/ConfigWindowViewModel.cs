/*
 * Backs the configuration window: each dependency property is a bindable field, and each command
 * object receives this model and calls back into its methods. ConnectToServer stores the typed
 * host and credentials in the shared ServerConfiguration instance, probes the server, restarts the
 * local Windows service around a new connection, and loads the folders whose data sources belong
 * to ModuleName. Save then reconciles SynchFolderList with those data sources, creating one per
 * new folder and deleting any whose path is no longer listed. Save relies on the connection and
 * matchingDataSources that a successful ConnectToServer leaves behind, and sets Reload only when
 * every step succeeds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Synchronizer.Commands;
using Synchronizer.Controls;
using System.Windows.Threading;
using System.ServiceProcess;
using Microsoft.Win32;
using System.IO;
using Valvavel.Utils.EncryptionTools;
using AldeVel.Models.Settings;
using AldeVel.Models;
using System.Threading;
using Valvavel.Server.Configuration;
using System.Net;

namespace Synchronizer {
    public class ConfigWindowViewModel : System.Windows.DependencyObject {
        /// <summary>
        /// Becomes true only at the end of a fully successful Save, and ConfigWindow.ShouldReload
        /// reads it after the window closes.
        /// </summary>
        public bool Reload;
        private readonly System.Windows.Threading.Dispatcher _currentDispatcher;
        private string userToken;
        public ICommand OpenFolderBrowserCommand { get; set; }
        public ICommand OpenSynchFolderBrowserCommand { get; set; }
        public ICommand LoginCommand { get; set; }
        public ICommand DeleteSynchFolderCommand { get; set; }
        public ICommand ManuallyTypePathCommand { get; set; }
        public string ServerIP {
            get { return (string)GetValue(ServerIPProperty); }
            set { SetValue(ServerIPProperty, value); }
        }
        /// <summary>
        /// Connecting builds its address from the stored port in ServerConfiguration, not from this
        /// field.
        /// </summary>
        public string Port {
            get { return (string)GetValue(PortProperty); }
            set { SetValue(PortProperty, value); }
        }
        public string UserName {
            get { return (string)GetValue(UserNameProperty); }
            set { SetValue(UserNameProperty, value); }
        }
        public string Password {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }
        public string SynchInterval {
            get { return (string)GetValue(SynchIntervalProperty); }
            set { SetValue(SynchIntervalProperty, value); }
        }
        public string SynchTimeAhead {
            get { return (string)GetValue(SynchTimeAheadProperty); }
            set { SetValue(SynchTimeAheadProperty, value); }
        }
        public string WorkingDirectory {
            get { return (string)GetValue(WorkingDirectoryProperty); }
            set { SetValue(WorkingDirectoryProperty, value); }
        }
        public string LogLevel {
            get { return (string)GetValue(LogLevelProperty); }
            set { SetValue(LogLevelProperty, value); }
        }
        /// <summary>
        /// Status text for the user; every outcome of ConnectToServer except a thrown exception
        /// writes it.
        /// </summary>
        public string SynchInfo {
            get { return (string)GetValue(SynchInfoProperty); }
            set { SetValue(SynchInfoProperty, value); }
        }
        public string LoginMode {
            get { return (string)GetValue(LoginModeProperty); }
            set { SetValue(LoginModeProperty, value); }
        }
        public bool Autostart {
            get { return (bool)GetValue(AutostartProperty); }
            set { SetValue(AutostartProperty, value); }
        }
        /// <summary>
        /// Becomes true only after a complete successful login, and nothing in this class sets it
        /// back to false.
        /// </summary>
        public bool IsConnected {
            get { return (bool)GetValue(IsConnectedProperty); }
            set { SetValue(IsConnectedProperty, value); }
        }
        public ObservableCollection<FileInfo> SynchFolderList {
            get { return (ObservableCollection<FileInfo>)GetValue(SynchFolderListProperty); }
            set { SetValue(SynchFolderListProperty, value); }
        }
        public FileInfo SelectedFolder {
            get { return (FileInfo)GetValue(SelectedFolderProperty); }
            set { SetValue(SelectedFolderProperty, value); }
        }

        /// <summary>
        /// One dialog instance serves both folder browsers, so the last chosen path is the starting
        /// point of the next browse.
        /// </summary>
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
        /// <summary>
        /// Data sources of this server's service whose Module equals ModuleName, as loaded at the
        /// last successful login; Save compares against this list and does not refresh it after
        /// creating or deleting.
        /// </summary>
        private List<DataSource> matchingDataSources = new List<DataSource>();
        /// <summary>
        /// Module name used both to filter existing data sources at login and to pick the plugin
        /// whose template new data sources are built from.
        /// </summary>
        private static string ModuleName = "Synchronized Folder";

        public static readonly DependencyProperty ServerIPProperty =
            DependencyProperty.Register("ServerIP", typeof(string), typeof(ConfigWindowViewModel), new UIPropertyMetadata(""));
        public static readonly DependencyProperty PortProperty =
            DependencyProperty.Register("Port", typeof(string), typeof(ConfigWindowViewModel), new UIPropertyMetadata(""));
        public static readonly DependencyProperty UserNameProperty =
            DependencyProperty.Register("UserName", typeof(string), typeof(ConfigWindowViewModel), new UIPropertyMetadata("admin"));
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.Register("Password", typeof(string), typeof(ConfigWindowViewModel), new UIPropertyMetadata("ValvaVel"));
        public static readonly DependencyProperty SynchIntervalProperty =
            DependencyProperty.Register("SynchInterval", typeof(string), typeof(ConfigWindowViewModel), new UIPropertyMetadata(""));
        public static readonly DependencyProperty SynchTimeAheadProperty =
            DependencyProperty.Register("SynchTimeAhead", typeof(string), typeof(ConfigWindowViewModel), new UIPropertyMetadata(""));
        public static readonly DependencyProperty WorkingDirectoryProperty =
            DependencyProperty.Register("WorkingDirectory", typeof(string), typeof(ConfigWindowViewModel), new UIPropertyMetadata(""));
        public static readonly DependencyProperty LogLevelProperty =
            DependencyProperty.Register("LogLevel", typeof(string), typeof(ConfigWindowViewModel), new UIPropertyMetadata("INFO"));
        public static readonly DependencyProperty SynchInfoProperty =
            DependencyProperty.Register("SynchInfo", typeof(string), typeof(ConfigWindowViewModel), new UIPropertyMetadata("Please login above before adding folders."));
        public static readonly DependencyProperty LoginModeProperty =
            DependencyProperty.Register("LoginMode", typeof(string), typeof(ConfigWindowViewModel), new UIPropertyMetadata("PWD"));
        public static readonly DependencyProperty AutostartProperty =
            DependencyProperty.Register("Autostart", typeof(bool), typeof(ConfigWindowViewModel), new UIPropertyMetadata(false));
        public static readonly DependencyProperty IsConnectedProperty =
            DependencyProperty.Register("IsConnected", typeof(bool), typeof(ConfigWindowViewModel), new UIPropertyMetadata(false));
        /// <summary>
        /// The default collection here is a single instance held by the metadata; ConnectToServer
        /// assigns a fresh collection on each successful login.
        /// </summary>
        public static readonly DependencyProperty SynchFolderListProperty =
            DependencyProperty.Register("SynchFolderList", typeof(ObservableCollection<FileInfo>), typeof(ConfigWindowViewModel), new UIPropertyMetadata(new ObservableCollection<FileInfo>()));
        public static readonly DependencyProperty SelectedFolderProperty =
            DependencyProperty.Register("SelectedFolder", typeof(FileInfo), typeof(ConfigWindowViewModel), new UIPropertyMetadata(null));

        /// <summary>
        /// Null until ConnectToServer creates it; Save needs it as soon as any folder or data
        /// source has to be checked.
        /// </summary>
        private Valvavel.Contracts.Server.IServerConnection connection { get; set; }
        /// <summary>
        /// Service resource for this server's Identifier; once set it stays set, so later logins
        /// skip the polling loop that fetches it.
        /// </summary>
        private AldeVel.Models.Service mediaService;
        private AldeVel.Models.Service datasources;

        /// <summary>
        /// Commands are wired first, then host and credentials are pre-filled from the stored
        /// configuration, replacing the property defaults.
        /// </summary>
        public ConfigWindowViewModel() {
            _currentDispatcher = Dispatcher.CurrentDispatcher;
            OpenFolderBrowserCommand = new OpenFolderBrowserCommand(this);
            OpenSynchFolderBrowserCommand = new OpenSynchFolderBrowserCommand(this);
            LoginCommand = new LoginCommand(this);
            DeleteSynchFolderCommand = new DeleteSynchFolderCommand(this);
            ManuallyTypePathCommand = new ManuallyTypePathCommand(this);

            ServerIP = ServerConfiguration.Instance.ServerConnectionSettings.Host;
            UserName = ServerConfiguration.Instance.ServerConnectionSettings.UserName;
            Password = ServerConfiguration.Instance.ServerConnectionSettings.Password;
        }

        /// <summary>
        /// Runs on the calling thread and blocks it with sleeps: up to about 20 seconds while the
        /// service stops, plus up to 15 seconds of connection polling. Each failure writes
        /// SynchInfo and returns with IsConnected unchanged, and an exception from any step ends in
        /// a single message box.
        /// </summary>
        public void ConnectToServer() {
            // The service is stopped before settings are rewritten and started again only after
            // the connection is started, so every early return before StartService leaves it
            // stopped.
            StopService();
            try {
                // The typed values are saved before the server is probed, so they persist even
                // when the login then fails.
                ServerConfiguration.Instance.ServerConnectionSettings.UserName = UserName;
                ServerConfiguration.Instance.ServerConnectionSettings.Password = Password;
                ServerConfiguration.Instance.ServerConnectionSettings.Host = ServerIP;
                ServerConfiguration.Instance.Save();

                // Connect
                this.connection = new Valvavel.Utils.Client.ServerConnection("SyncConfigConnection");
                var baseAddress = ServerConfiguration.Instance.ServerConnectionSettings.Protocol + "://" +
                                    ServerConfiguration.Instance.ServerConnectionSettings.Host + ":" + ServerConfiguration.Instance.ServerConnectionSettings.Port;
                try {
                    // Reachability probe against /auth with a 5 second timeout. HttpWebRequest
                    // normally throws WebException for 4xx and 5xx replies, so both the status
                    // check and the catch lead to the same message.
                    var request = (HttpWebRequest)HttpWebRequest.Create(baseAddress + "/auth");
                    request.Method = "GET";
                    request.Timeout = 5000;
                    var response = (HttpWebResponse)request.GetResponse();
                    response.Close();
                    if ((int)response.StatusCode >= 400) {
                        SynchInfo = "Failed to connect to server, please verify server";
                        return;
                    }
                }
                catch (Exception) {
                    SynchInfo = "Failed to connect to server, please verify server";
                    return;
                }
                this.connection.Start(ServerConfiguration.Instance.ServerSettings.Identifier, baseAddress,
                                ServerConfiguration.Instance.ServerConnectionSettings.UserName,
                                ServerConfiguration.Instance.ServerConnectionSettings.Password);

                StartService();

                // A single 15 second deadline covers both waits below, so time spent waiting for
                // readiness shortens the wait for the service resource.
                DateTime timeout = DateTime.Now.AddSeconds(15);
                // Polls every 100 ms, so about 150 checks at most before giving up.
                while (!connection.IsConnectionReady && timeout > DateTime.Now) { Thread.Sleep(100); }
                if (!connection.IsConnectionReady) {
                    SynchInfo = "Failed to connect to server, please verify host name. " +
                                "In some special cases, you might need to change connection settings. " +
                                "This can be done manually by editing the config file.";
                    return;
                }
                // Skipped entirely when mediaService is already set from an earlier call.
                while (mediaService == null && timeout > DateTime.Now) {
                    mediaService = connection.GetResource<AldeVel.Models.Service>(ServerConfiguration.Instance.ServerSettings.Identifier, true);
                    Thread.Sleep(100);
                }
                if (mediaService == null) {
                    SynchInfo = "This BelsaZa 10 is not yet registered on the server. Please wait for it to register and try to login again.";
                    return;
                }

                Encryption.HashLogin(UserName.Trim(), Password.Trim());
                var userEnv = connection.GetUserEnvironment();
                // The environment's user must match the typed name exactly, including case, before
                // the account type is checked.
                if (userEnv.User.Username == UserName) {
                    var user = connection.GetResource<User>(userEnv.User.Id, true);
                    // Only a SiteAdmin account is accepted, and a user resource that cannot be
                    // fetched is rejected the same way.
                    if (user == null || user.UserType != UserTypes.SiteAdmin) {
                        SynchInfo = "Sync must use a site admin account.";
                        return;
                    }

                    datasources = connection.GetResource<AldeVel.Models.Service>(mediaService.Id, true);
                    datasources = connection.GetResource<AldeVel.Models.Service>(ServerConfiguration.Instance.ServerSettings.Identifier, true);
                    // The list is rebuilt from the server, so folders added before this login are
                    // discarded.
                    SynchFolderList = new ObservableCollection<FileInfo>();
                    // Only data sources of this service whose Module equals ModuleName count as
                    // synchronized folders.
                    matchingDataSources = datasources.DataSources.Where(a => a.Module == ModuleName).ToList();
                    foreach (var dataSource in matchingDataSources) {
                        var resource = connection.GetResource<DataSource>(dataSource.Id, true);
                        // Sources with an empty or missing Path stay in matchingDataSources but
                        // are not listed, so the next Save finds no folder for them and deletes
                        // them.
                        var value = resource.Settings.GetValue("Path");

                        if (!String.IsNullOrEmpty(value)) {
                            SynchFolderList.Add(new FileInfo(value));
                        }
                    }

                    IsConnected = true;
                    SynchInfo = "You're are now logged in. BelsaZa 10 will upload all the content (including subfolders) in the following folders to Valvavel Media Library.";
                }
                else {
                    SynchInfo = "Failed to login with username " + UserName;
                }
            }
            catch (Exception e) {
                MessageBox.Show(e.Message + ". Please verify login credentials.", "Error");
            }
        }

        /// <summary>
        /// Returns true with the value's string form when the named value exists under key,
        /// otherwise false with value set to null.
        /// </summary>
        private bool GetRegistryValue(RegistryKey key, string name, out string value) {
            value = null;
            var registryValue = key.GetValue(name);
            if (registryValue != null) {
                value = registryValue.ToString();
                return true;
            }
            return false;
        }

        internal bool CanSave() {
            return true;
        }

        /// <summary>
        /// Runs on the UI thread and makes server calls for every folder and data source. It
        /// returns false at the first failed create or delete, leaving earlier creations and
        /// deletions in place, and any exception ends in a message box and false.
        /// </summary>
        public bool Save() {
            // The credentials that ConnectToServer saved, not the current fields, are used for the
            // user lookup and for new data sources.
            var username = ServerConfiguration.Instance.ServerConnectionSettings.UserName;
            var password = ServerConfiguration.Instance.ServerConnectionSettings.Password;
            try {
                // The stored connection settings are written and saved only when a value differs
                // from what is already stored.
                if (ServerConfiguration.Instance.ServerConnectionSettings.Host != ServerIP ||
                    ServerConfiguration.Instance.ServerConnectionSettings.UserName != username ||
                    ServerConfiguration.Instance.ServerConnectionSettings.Password != password) {

                    ServerConfiguration.Instance.ServerConnectionSettings.Host = ServerIP;
                    ServerConfiguration.Instance.ServerConnectionSettings.UserName = username;
                    ServerConfiguration.Instance.ServerConnectionSettings.Password = password;
                    ServerConfiguration.Instance.Save();
                }
                // First pass: each listed folder with no matching data source gets a new one.
                // Paths are compared after ToUpper, so C:\Data and c:\data match.
                foreach (var folder in SynchFolderList) {
                    bool wasFound = false;
                    foreach (var dataSource in matchingDataSources) {
                        // Each comparison fetches the source again from the server, so 3 folders
                        // against 4 sources can cost up to 12 calls.
                        var resource = connection.GetResource<DataSource>(dataSource.Id, true);
                        if ((resource.Settings.GetValue("Path") ?? "").ToUpper() == folder.FullName.ToUpper()) {
                            wasFound = true;
                            break;
                        }
                    }
                    // Because matchingDataSources is not updated after a create, a folder listed
                    // twice gets two data sources.
                    if (!wasFound) {
                        DataSource datasource = new DataSource();
                        datasource.Name = folder.Name;
                        datasource.Description = "Data source created from BelsaZa 10.";
                        datasource.Identifier = Guid.NewGuid().ToString();
                        // One hour between synchronizations.
                        datasource.SynchFrequency = new TimeSpan(1, 0, 0);
                        datasource.IsActive = true;
                        // If no user has that name, Find returns null and reading Id throws, which
                        // the outer catch turns into a false return.
                        int userId = connection.GetResources<User>().Find(a => a.Username == username).Id;
                        datasource.User = connection.GetResource<User>(userId, true);
                        datasource.UserPassword = password;
                        datasource.Service = connection.GetResource<AldeVel.Models.Service>(ServerConfiguration.Instance.ServerSettings.Identifier, true);
                        // First throws when the service has no plugin for ModuleName, which
                        // likewise ends in the catch.
                        var plugin = datasource.Service.Plugins.First(a => a.ModuleName == ModuleName);
                        datasource.Module = plugin.ModuleName;
                        datasource.DataType = InputDataTypes.Text;
                        // Settings start from the plugin's template, and only Path is filled in,
                        // with the folder's full name.
                        var settings = new BaseSettings(plugin.SettingsTemplate);
                        settings.SetValue("Path", folder.FullName);
                        datasource.Settings = settings;
                        // A null result stops at this folder, and sources created for earlier
                        // folders remain on the server.
                        var created = connection.CreateResource<DataSource>(datasource, true, "");
                        if (created == null) {
                            MessageBox.Show("Failed to save datasource for path \"" + folder.FullName + "\".");
                            return false;
                        }
                    }
                }
                // Second pass: each loaded source whose Path matches no listed folder is deleted,
                // using the same case-insensitive comparison.
                foreach (var dataSource in matchingDataSources) {
                    var datasource = connection.GetResource<DataSource>(dataSource.Id, true);
                    var settings = datasource.Settings;
                    var wasFound = false;
                    foreach (var folder in SynchFolderList) {
                        if ((settings.GetValue("Path") ?? "").ToUpper() == folder.FullName.ToUpper()) {
                            wasFound = true;
                            break;
                        }
                    }
                    if (!wasFound) {
                        var deleted = connection.DeleteResource<DataSource>(dataSource.Id, false);
                        if (!deleted) {
                            MessageBox.Show("Failed to delete datasource for path \"" + settings.GetValue("Path") + "\" with error: " + deleted.ToString());
                            return false;
                        }
                    }
                }
                // Reached only when both passes finish without a failure.
                Reload = true;
                return true;
            }
            catch (Exception exc) {
                MessageBox.Show("Check fields " + exc);
                return false;
            }
        }


        /// <summary>
        /// Stops the service, waiting up to about 20 seconds, and then starts it again.
        /// </summary>
        private void RestartService() {
            StopService();
            StartService();
        }
        /// <summary>
        /// Acts only on a running service. After the stop request it refreshes the status once per
        /// second until the service leaves Running and StopPending or 20 checks pass; a service
        /// that takes 5 seconds to stop is waited on about 5 times. Failures, such as a missing
        /// service or lacking rights, show a message box instead of throwing.
        /// </summary>
        private void StopService() {
            try {
                ServiceController sc = new ServiceController("BelsaZa 10");
                if (sc.Status == ServiceControllerStatus.Running) {
                    sc.Stop();
                    int counter = 20;
                    while ((sc.Status == ServiceControllerStatus.Running || sc.Status == ServiceControllerStatus.StopPending) && (counter-- > 0)) {
                        System.Threading.Thread.Sleep(1000);
                        sc.Refresh();
                    }
                }
            }
            catch (Exception exc) {
                MessageBox.Show("Could not stop service BelsaZa 10" + Environment.NewLine + Environment.NewLine +
                    exc.Message, "Error");
            }
        }

        /// <summary>
        /// Requests a start without waiting for the service to reach Running, and leaves a running
        /// service alone.
        /// </summary>
        private void StartService() {
            try {
                ServiceController sc = new ServiceController("BelsaZa 10");
                if (sc.Status != ServiceControllerStatus.Running) {
                    sc.Start();
                }
            }
            catch (Exception exc) {
                MessageBox.Show("Could not start service BelsaZa 10" + Environment.NewLine + Environment.NewLine +
                   exc.Message, "Error");
            }
        }

        /// <summary>
        /// The dialog result is ignored, so a cancelled dialog writes back whatever path the dialog
        /// already held.
        /// </summary>
        internal void OpenFolderBrowser() {
            folderBrowserDialog.ShowDialog();
            WorkingDirectory = folderBrowserDialog.SelectedPath;
        }
        /// <summary>
        /// Adds a folder only on OK with a non-empty path.
        /// </summary>
        internal void OpenSynchFolderBrowser() {
            folderBrowserDialog.ShowNewFolderButton = true;
            var result = folderBrowserDialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK && !string.IsNullOrEmpty(folderBrowserDialog.SelectedPath)) {
                var path = folderBrowserDialog.SelectedPath;
                // If the UNC lookup throws, the local path is kept. A different result, such as
                // for a drive mapped to a network share, is offered to the user, and answering No
                // keeps the mapped path.
                try {
                    path = UNCPathing.GetUNCPath(folderBrowserDialog.SelectedPath);
                }
                catch { }
                if (path != folderBrowserDialog.SelectedPath) {
                    if (MessageBoxResult.No == MessageBox.Show("This looks like a mapped drive. We strongly recommend that instead use the UNC path (" + path + "). Do you want to add the UNC-path instead of the mapped drive path? (Recommended)", "UNC path", MessageBoxButton.YesNo)) {
                        path = folderBrowserDialog.SelectedPath;
                    }
                }
                // No duplicate check is made before adding.
                SynchFolderList.Add(new FileInfo(path));
            }
        }

        /// <summary>
        /// The dialog reports its result only through textBox1; cancelling empties it, so empty
        /// text means nothing is added.
        /// </summary>
        internal void ManuallyTypePath() {
            var manuallyAddPathWindow = new ManuallyAddPathWindow();
            manuallyAddPathWindow.ShowDialog();
            if (!string.IsNullOrEmpty(manuallyAddPathWindow.textBox1.Text)) {
                var path = manuallyAddPathWindow.textBox1.Text;
                // Same UNC handling as OpenSynchFolderBrowser: a failed lookup keeps the typed
                // text, and so does answering No.
                try {
                    path = UNCPathing.GetUNCPath(manuallyAddPathWindow.textBox1.Text);
                }
                catch { }
                if (path != manuallyAddPathWindow.textBox1.Text) {
                    if (MessageBoxResult.No == MessageBox.Show("Do you want to use the UNC-path (\"" + path + "\")? This is recommended.", "UNC path", MessageBoxButton.YesNo)) {
                        path = manuallyAddPathWindow.textBox1.Text;
                    }
                }
                SynchFolderList.Add(new FileInfo(path));
            }
        }
    }
}
