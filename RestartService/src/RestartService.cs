/*
 * A command-line helper that controls a Windows service through sc and starts bundled node apps
 * and a browser. Main first configures logging from an embedded template. It then puts the
 * installation directory into a static field, taking it from the service's executable path found
 * through WMI, or else from this executable's location. Finally it dispatches on the first
 * argument. Every service action goes through RunServiceConfig, which runs sc against one fixed
 * service name, gathers its output into a shared static string and reports whether a given
 * substring appears.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using System.IO;
using System.Diagnostics;
using System.Net.NetworkInformation;
using log4net;
using log4net.Config;
using log4net.Repository.Hierarchy;
using log4net.Core;
using System.Text;

namespace RestartService
{
    public class RestartService
    {
        private static TimeSpan waitTimeout = new TimeSpan(0, 10, 0);
        private static String msiUpgradeCode = "{EEC5C3B8-4D69-47BB-BF78-5288D53D6E3D}";
        /// <summary>
        /// Key name of the service. It is used both for the WMI lookup and as the target of every
        /// sc command.
        /// </summary>
        private const String serviceName = "BelsaZa 10";

        [DllImport("msi.dll", EntryPoint = "MsiEnumRelatedProducts")]
        static extern uint MsiEnumRelatedProducts(string UpgradeCode, uint Reserved, uint Index, [Out] StringBuilder ProductCode);

        /// <summary>
        /// Set once in Main before any command runs. Install, upgrade and the node launchers build
        /// their paths from it.
        /// </summary>
        private static string _serviceInstallationDir = null;

        /// <summary>
        /// Stays null until InitLogger runs, so InitLogger has to be the first call. Every other
        /// method logs through this field.
        /// </summary>
        protected static ILog log = null;

        /// <summary>
        /// With no arguments only the logger is set up and nothing else happens. Any exception from
        /// a command is caught below and logged together with the arguments, so the process still
        /// exits normally.
        /// </summary>
        public static void Main(string[] args)
        {
            InitLogger();
            bool serviceInstalled = true;

            DateTime currentDateTime = DateTime.MinValue;
            TimeSpan serviceStopTimeout = new TimeSpan(0, 0, 10);
            
            if (args.Length > 0)
            {
                try
                {
                    try
                    {
                        // When the service is not found, ServiceName returns null or throws, and
                        // the directory lookup then throws, so control lands in this catch.
                        _serviceInstallationDir = new DirectoryInfo(ServicePath(serviceName)).FullName;
                    }
                    catch
                    {
                        if (args[0].ToLower() == "/upgrade")
                        {
                            log.Info("Could not browse Services. Use parent directory instead.");
                            // For /upgrade the fallback is the parent of this executable's folder,
                            // e.g. an exe in C:\App\tools gives C:\App.
                            _serviceInstallationDir = new DirectoryInfo(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)).Parent.FullName;
                        }
                    }
                    if (String.IsNullOrEmpty(_serviceInstallationDir))
                    {
                        // For every other command the fallback is this executable's own folder.
                        _serviceInstallationDir = new DirectoryInfo(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)).FullName;                        
                    }
                    log.Info($"ServiceInstallationDir: {_serviceInstallationDir}");
                    switch (args[0].ToLower())
                    {
                        // Order matters here. The stop waits up to serviceStopTimeout (10 s,
                        // polling every 500 ms), the pauses give the service time to settle, and
                        // the msi runs only while the service is down.
                        case "/upgrade":
                            if (serviceInstalled)
                            {
                                StopService(serviceStopTimeout.Ticks);
                                System.Threading.Thread.Sleep(2000);
                                UpgradeService(args);
                                System.Threading.Thread.Sleep(2000);
                                StartService();
                            }
                            else
                            {
                                log.Warn("Could not fins old service. Can´t update");
                            };
                            break;

                        case "/restart":
                            StopService();
                            System.Threading.Thread.Sleep(2000);
                            StartService();
                            break;

                        case "/stop":
                            StopService();
                            break;
                        
                        case "/start":
                            StartService();
                            break;

                        // The service is started right after install unless /nostart appears among
                        // the arguments.
                        case "/install":
                            InstallService(args);
                            StartService(args);
                            break;

                        case "/uninstall":
                            UnInstallService();
                            break;

                        case "/browse":
                            Browse(args);
                            break;

                        // Expected form is /node <relative app path> [entry point] [port].
                        case "/node":
                            Config(args);
                            break;

                        case "/serverinstaller":
                            StartServerInstaller();
                            break;

                        case "/serverinstaller-advanced":
                            StartServerInstallerAdvanced();
                            break;
                    }
                }
                catch (Exception ex)
                {
                    String allArgs = "";
                    if (args != null && args.Length > 0)
                    {
                        foreach (string a in args)
                        {
                            allArgs = allArgs + ", " + a;
                        }
                    }
                    log.Info("Failed to run with argument " + allArgs);
                    log.Error(ex.Message);
                }
            }
        }
        private static void StartServerInstaller()
        {
            StartNodeApp(Path.Combine(_serviceInstallationDir, "tools\\serverinstallerservice\\index.js"), 3005, "/");
        }
        
        private static void StartServerInstallerAdvanced()
        {
            StartNodeApp(Path.Combine(_serviceInstallationDir, "tools\\serverinstallerservice\\index.js"), 3005, "/#/advanced");
        }

        private static void Config(string[] args)
        {
            int port = 5000;
            if (args.Length < 2)
            {
                log.Error("Missing application parameter");
                return;
            }
            // Forward slashes are turned into backslashes before joining, e.g. "app/index.js"
            // becomes <installDir>\app\index.js.
            var appPath = Path.Combine(_serviceInstallationDir, args[1].Replace("/","\\"));
            if (!File.Exists(appPath))
            {
                log.Warn("Wrong application path");
                return;
            }
            log.Info("Application =" + appPath);

            String entryPoint = "/";
            try
            {
                // If no entry point is given, args[2] throws, the empty catch swallows it, and "/"
                // stays in place.
                entryPoint = args[2];
            } catch { }
            
            
            log.Info("Entrypoint=" + entryPoint);
            if (args.Length > 3)
            {
                log.Debug("Trying to read port from arguments");
                Int32.TryParse(args[3], out port);
            }

            StartNodeApp(appPath, port, entryPoint);

        }

        /// <summary>
        /// Runs &lt;installDir&gt;\tools\node\node.exe on the app, giving it the port through the
        /// PORT environment variable. It optionally opens the browser once the app reports ready,
        /// then blocks until node exits. Any exception from starting or waiting is swallowed.
        /// </summary>
        private static void StartNodeApp(String appPath, int port, String entryPoint = "/", bool openBrowser = true)
        {
            var serviceDir = new DirectoryInfo(_serviceInstallationDir).FullName;

            var nodePath = Path.Combine(serviceDir, "tools", "node");
            log.Debug($"look for node in folder {nodePath}");
            if (!Directory.Exists(nodePath))
            {
                log.Warn("Failed to locate node. Can´t start node server. Check installation");
                return;
            } 

            log.Info("Find node project folder");
            // The URLs below are built with the port the caller passed, which node gets as PORT.

            var appInfo = new FileInfo(appPath);
            if (!appInfo.Exists)
            {
                log.Error("Cant find node application");
                return;
            }
            var appDir = appInfo.Directory;

            // The entry point is normalised so that "#/advanced" and "/#/advanced" both give the
            // same URL.
            if (!entryPoint.StartsWith("/"))
            {
                entryPoint = "/" + entryPoint;
            }

            var indexPath = $"http://localhost:{port}{entryPoint}";
            var readyPath = $"http://localhost:{port}/ready";
            log.Info($"StartUrl={indexPath}");

            try { 
                var nodeExeFile = Path.Combine(nodePath, "node.exe");
                log.Info($"Starting node: {nodeExeFile}");

                var process = new Process();
                // Only the file name after the last backslash is passed to node. It resolves
                // because the working directory is set to the app's folder on the next line.
                process.StartInfo = new ProcessStartInfo(nodeExeFile, appPath.Substring((appPath.LastIndexOf("\\")) + 1));
                process.StartInfo.WorkingDirectory = appDir.FullName;
                process.StartInfo.EnvironmentVariables["PORT"] = port.ToString();
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardInput = false;
                if (log.IsDebugEnabled)
                {
                    process.StartInfo.RedirectStandardOutput = false;
                    process.OutputDataReceived += new DataReceivedEventHandler(NodeProcess_OutputDataReceived);
                }
                if (log.IsErrorEnabled)
                {
                    process.StartInfo.RedirectStandardError = false;
                    process.ErrorDataReceived += new DataReceivedEventHandler(NodeProcess_ErrorDataReceived);
                }
                process.Start();
                process.Refresh();
                if (openBrowser)
                {
                    log.Info("! DO NOT CLOSE THIS WINDOW UNTIL YOU ARE DONE CONFIGURING !");
                    log.Info("Please wait, app will be launched in browser shortly...");
                    // Blocks for up to 60 s before opening the URL through the shell's default
                    // handler. The sleep afterwards gives the browser time to start before this
                    // thread waits on node.
                    WaitForReadyEndpoint(readyPath);
                    System.Diagnostics.Process.Start(indexPath);
                    System.Threading.Thread.Sleep(5000);
                }
                // Keeps this console process alive for as long as the node server runs.
                process.WaitForExit();
            }
            catch (Exception)
            {
                // do nothing
            }
        }

        /// <summary>
        /// Polls the address about once a second, each request with a 2 s timeout, until it gets
        /// HTTP 200 or 60 s pass. Errors and non-OK answers just lead to another try. A timeout is
        /// only logged, so the caller carries on either way.
        /// </summary>
        private static void WaitForReadyEndpoint(String readyAddress)
        {
            DateTime deadline = DateTime.UtcNow.AddSeconds(60);
            while (DateTime.UtcNow < deadline)
            {
                try
                {
                    var request = WebRequest.Create(readyAddress);
                    request.Timeout = 2000;
                    using (var response = (HttpWebResponse)request.GetResponse())
                    {
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            log.Info("Ready endpoint responded successfully");
                            return;
                        }
                    }
                }
                catch { }
                System.Threading.Thread.Sleep(1000);
            }
            log.Warn("Timed out waiting for ready endpoint, will open browser anyway");
        }

        private static void NodeProcess_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            log.Info(e.Data);
        }

        private static void NodeProcess_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            log.Info(e.Data);
        }

    

        /// <summary>
        /// Opens args[1] in the registered http browser, or in "iexplore" when none is found. A
        /// value that does not start with "http" is treated as a path relative to this executable's
        /// folder, e.g. "docs/help.html" becomes &lt;exeDir&gt;\docs\help.html.
        /// </summary>
        private static void Browse(string[] args)
        {
            if (args.Length > 1)
            {
                String url = args[1];
                String browserPath = GetBrowserPath();
                if (browserPath == String.Empty)
                {
                    browserPath = "iexplore";
                }
                log.Info("Start url " + url + "with browser " + browserPath);
                if (!url.StartsWith("http"))
                {
                    url = Path.Combine(new DirectoryInfo(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)).FullName, url.Replace("/","\\"));
                }
                var process = new Process();
                process.StartInfo = new ProcessStartInfo(browserPath);
                process.StartInfo.Arguments = "\"" + url + "\"";
                process.Start();
            }
        }

        /// <summary>
        /// Reads the default value of the http open command from the registry and reduces it to the
        /// executable path. For example, "C:\B\b.exe" -- "%1" is lowercased and stripped of quotes,
        /// then cut after the last ".exe" to give c:\b\b.exe. Any registry or null-value exception
        /// returns an empty string.
        /// </summary>
        private static String GetBrowserPath()
        {
            String browserPath = String.Empty;
            Microsoft.Win32.RegistryKey key = null;
            try
            {
                key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("HTTP\\shell\\open\\command",false); 
                if (key == null)
                {
                    key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
                    "Software\\Microsoft\\Windows\\Shell\\Associations\\UrlAssociations\\http", false); ; 
                }
  
                if (key != null)
                {
                    browserPath = key.GetValue(null).ToString().ToLower().Replace("\"", "");
                    if (!browserPath.EndsWith("exe"))
                    {
                        browserPath = browserPath.Substring(0, browserPath.LastIndexOf(".exe") + 4);
                    }
                    key.Close();
                }
            }
            catch 
            {
                return String.Empty;
            }

            return browserPath;
        }
        /// <summary>
        /// args[1] is the msi path. A missing file is only logged, and msiexec is still started.
        /// The msi is deleted after msiexec exits, whatever its result.
        /// </summary>
        private static void UpgradeService(string[] args)
        {

            FileInfo msiFile = new FileInfo(args[1]);
            log.Debug("Installing new Valvavel Sync...");

            try
            {
                msiFile.Refresh();
                
                if (!msiFile.Exists)
                {
                    log.Error("New msi-file does not exist, this should never happend");
                }

                Process msiexec = new Process();
                msiexec.StartInfo.RedirectStandardOutput = true;
                msiexec.StartInfo.RedirectStandardError = true;
                msiexec.StartInfo.UseShellExecute = false;
                msiexec.StartInfo.CreateNoWindow = true;
                msiexec.StartInfo.Verb = "runas";             
                msiexec.StartInfo.FileName = "msiexec.exe";
                
                String logPath = Path.Combine(new DirectoryInfo(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)).FullName, "upgrade.log");
                var logFileInfo = new FileInfo(logPath);

                if (!logFileInfo.Directory.Exists)
                {
                    logFileInfo.Directory.Create();
                }
                log.Debug("Logging the installation to: " + logPath);
                // Quiet install (/qn) with a verbose log next to this executable. TARGETDIR and
                // INSTALLDIR both point at the current installation directory, so the upgrade
                // lands in place, and the KEEP_SERVICE=1 property is passed to the package.
                msiexec.StartInfo.Arguments = "/i \"" + msiFile.FullName + "\" /L*v \"" + logPath + "\" /qn TARGETDIR=\"" + _serviceInstallationDir + "\" INSTALLDIR=\"" + _serviceInstallationDir + "\" KEEP_SERVICE=1";
                log.Info("msi arguments: " + msiexec.StartInfo.Arguments);
                msiexec.Start();
                msiexec.WaitForExit();
                log.Info("Deleting msi file...");
                msiFile.Delete();
                log.Info("New Valvavel Sync installed");
            }
            catch (Exception ex)
            {
                log.Error("Failed to install new Valvavel Sync with exception: " + ex);
            }
        }

        /// <summary>
        /// Does nothing if sc already knows the service. Otherwise it registers
        /// &lt;installDir&gt;\&lt;args[1]&gt; to start automatically. Success is judged by
        /// "SUCCESS" appearing in sc's output.
        /// </summary>
        private static void InstallService(string[] args)
        {
            if (ServiceInstalled())
            {
                log.Info("Service Valvavel Sync 10 is already installed, will do nothing.");
                return;
            }

            log.Info("Register servcie");
            bool serviceRegistered = RunServiceConfig("create", String.Format("binPath= \"{0}\" start= auto", Path.Combine(_serviceInstallationDir, args[1])), "SUCCESS");

            if (serviceRegistered)
            {
                log.Info("Set fail options");
                //If the service crashes try to restart the service, lets hope this works.
                serviceRegistered = RunServiceConfig("failure", "reset= 0 actions= restart/60000", "SUCCESS");
            }
            if (serviceRegistered)
            {
                log.Info("Service Valvavel Sync 10 is now installed.");
            }
            else
            {
                log.Warn("Failed to install service.");
            }
        }

        private static string GetBinPath()
        {
            string binPath = System.Reflection.Assembly.GetExecutingAssembly().Location;

            log.Info("BinPath: " + binPath);

            return binPath;				
        }
        /// <summary>
        /// Stops the service without waiting for it to reach the stopped state, then deletes it.
        /// Nothing happens when the service is not installed.
        /// </summary>
        private static void UnInstallService()
        {

            if (ServiceInstalled())
            {
                StopService();
                log.Info("Uninstalling service Valvavel Sync 10");
                if (RunServiceConfig("delete", "", "SUCCESS"))
                {
                    log.Info("Service Valvavel Sync 10 is uninstalled");
                }
                else
                {
                    log.Info("Failed to remove service Valvavel Sync 10");
                }
            }
        }

        /// <summary>
        /// Recreates RestartService.config next to this executable on every run. It fills the
        /// embedded template's [LOG_DIR] with that folder and [LOG_LEVEL] with DEBUG, then points
        /// log4net at the file and assigns the static log field.
        /// </summary>
        public static void InitLogger()
        {
            DirectoryInfo parentDirectory = null;              

            parentDirectory = new DirectoryInfo(new DirectoryInfo(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)).FullName);
           
            FileInfo logConfig = null;

            logConfig = new FileInfo(Path.Combine(parentDirectory.FullName, "RestartService.config"));
        
            if (logConfig.Exists)
            {
                logConfig.Delete();
            }

            // Get properties from config file
            string logFile = Properties.Resources.log;

            // replace the parameters
            logFile = logFile.Replace("[LOG_DIR]", parentDirectory.FullName);
            logFile = logFile.Replace("[LOG_LEVEL]", "DEBUG");

            // Write the new config file
            FileStream fileStream = logConfig.Create();

            StreamWriter streamWriter = new StreamWriter(fileStream);

            streamWriter.Write(logFile);

            // Fulush and close this file
            streamWriter.Close();
            // Both streams are closed before log4net reads the file, so the whole config is
            // written to disk first.
            fileStream.Close();

            // Config the logger 
            log4net.Config.XmlConfigurator.Configure(logConfig);

            // Get an instance of the logger
            log = log4net.LogManager.GetLogger(typeof(RestartService));

            log.Info("Logger initialized and started with Log level: DEBUG");
            log.Info("***********************************************************");
            log.Info("Running RestartService version: " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
            log.Info("***********************************************************");

        }

        /// <summary>
        /// Directory of the service executable, e.g. C:\App for a PathName of "C:\App\svc.exe".
        /// </summary>
        public static string ServicePath(string serviceName)
        {
            return Path.GetDirectoryName(ServiceName(serviceName));
        }

        /// <summary>
        /// Returns the service's registered PathName without its first and last characters. This
        /// assumes the path is wrapped in quotes, e.g. "C:\App\svc.exe" becomes C:\App\svc.exe.
        /// </summary>
        public static String ServiceName(string serviceName)
        {
            String serviceInstallationDirectory = null;
            // The match is on the service's key name ("BelsaZa 10"). If several services match,
            // the last one wins.
            using (var searcher = new ManagementObjectSearcher("SELECT * from Win32_Service where Name =\"" + serviceName + "\""))
            {
                foreach (ManagementObject serviceObject in searcher.Get())
                {
                    serviceInstallationDirectory = serviceObject["PathName"].ToString();
                }
            }

            if (serviceInstallationDirectory == null)
            {
                try
                {
                    // A failure to write to the event log is swallowed. Execution then falls
                    // through to the Substring below with a null value.
                    EventLog.WriteEntry("RestartService", "Could not find service named: " + serviceName);
                    log.Info("Could not find service named: " + serviceName);
                    return null;
                }
                catch
                {
                }
            }

            serviceInstallationDirectory = serviceInstallationDirectory.Substring(1, serviceInstallationDirectory.Length - 2);
            return serviceInstallationDirectory;
        }
        /// <summary>
        /// Treats the service as installed unless the sc query output contains the text "1060".
        /// </summary>
        private static Boolean ServiceInstalled()
        {
            return (RunServiceConfig("query", "", "1060") == false);
        }

        /// <summary>
        /// The "!" prefix makes RunServiceConfig return true when the output does not contain
        /// "STOPPED".
        /// </summary>
        private static Boolean ServiceRunning()
        {
            return RunServiceConfig("query", "", "!STOPPED");
        }

        /// <summary>
        /// Passing " " as the match makes the result true whenever sc printed any text with a space
        /// in it. With ticks &gt; 0 the call then polls ServiceRunning every 500 ms until the
        /// service stops or the time runs out. For example, 10 s is 100,000,000 ticks, which allows
        /// about 20 polls.
        /// </summary>
        private static Boolean StopService(Int64 ticks=0)
        {
            log.Info("StoppingService Valvavel Sync 10");
            bool serviceStopped = RunServiceConfig("stop", "", " ");
            if (ticks > 0)
            {
                DateTime serviceTimeout = DateTime.UtcNow.Add(new TimeSpan(ticks));
                while (ServiceRunning() && serviceTimeout > DateTime.UtcNow)
                {
                    System.Threading.Thread.Sleep(500);
                }
            }
            return serviceStopped;
        }

        private static Boolean StartService(string[] args = null) {
            Boolean startService = true;
            if (args != null)
            {
                log.Info("Check if we also should start the service");
                // Case-insensitive search for /nostart anywhere in the arguments. Array.Find
                // returns null when nothing matches, which leaves startService true.
                startService = Array.Find(args, element => element.ToLower().Equals("/nostart")) == null;

            }

            if (startService)
            {
                log.Info("Starting service Valvavel Sync 10");
                return RunServiceConfig("start", "", " ");
            }
            else
            {
                log.Info("Don´t start service");
                return false;
            }
        }

        /// <summary>
        /// Shared between RunServiceConfig and process_OutputDataReceived. It holds the output of
        /// the most recent sc call only.
        /// </summary>
        private static String result = "";
        /// <summary>
        /// Runs sc synchronously and returns whether the collected output contains matchString. A
        /// leading "!" inverts the test. If sc cannot be started, the exception is logged and the
        /// match runs against the empty result.
        /// </summary>
        private static Boolean RunServiceConfig(string command, string arguments, string matchString = "SUCCESS")
        {
            // Cleared first so that output from an earlier sc call cannot satisfy this match.
            result = "";
            using (var process = new Process())
            {
                try
                {
                    ProcessStartInfo psi = process.StartInfo;
                    psi.FileName = "sc";
                    psi.RedirectStandardOutput = true;
                    psi.UseShellExecute = false;
                    process.OutputDataReceived += new DataReceivedEventHandler(process_OutputDataReceived);

                    // Every sc call targets the fixed service name, quoted because it contains
                    // spaces, e.g. "query \"BelsaZa 10\" ".
                    psi.Arguments = String.Format("{0} \"{1}\" {2}", command, serviceName, arguments);
                    log.Info("Run sc with arguments " + psi.Arguments);

                    psi.CreateNoWindow = true;
                    psi.WindowStyle = ProcessWindowStyle.Hidden;

                    process.Start();
                    // Asynchronous reading can only begin after Start. The parameterless
                    // WaitForExit then also waits until the redirected output has been fully
                    // delivered to the handler.
                    process.BeginOutputReadLine();
                    log.Info("Read output from command");
                    process.WaitForExit();
                    int exit = process.ExitCode;
                    process.Close();

                }
                catch (Exception ex)
                {
                    log.Error("Failed to run command sucessfully. Got Error ", ex);
                }
                finally
                {
                    process.OutputDataReceived -= new DataReceivedEventHandler(process_OutputDataReceived);
                }
            }


            log.Info(result);
            if (matchString.StartsWith("!"))

            {
                matchString = matchString.Substring(1);
                return !result.Contains(matchString);
            }
            else
            {
                return result.Contains(matchString);
            }
        }

        /// <summary>
        /// Collects the ports of all active TCP listeners. It returns startPort if that port is
        /// free, or else the first free port in startPort+1 to startPort+499. For example, with
        /// 5000 and 5001 busy, a start of 5000 gives 5002. Any failure surfaces as one generic
        /// exception.
        /// </summary>
        public static int GetFreePort(int startPort)
        {

            try
            {
                IPEndPoint[] endPoints;
                List<int> portArray = new List<int>();

                IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();

                //getting active connections
                endPoints = properties.GetActiveTcpListeners();
                foreach (IPEndPoint item in endPoints)
                {
                    portArray.Add(item.Port);
                }
                foreach (int port in new int[] { startPort })
                {
                    if (!portArray.Exists(a => a == port)) return port;
                }
                for (int i = startPort + 1; i < startPort + 500; i++)
                {
                    if (!portArray.Exists(a => a == i)) return i;
                }
                throw new Exception("Failed to find free port");
            }
            catch (Exception)
            {
                throw new Exception("Failed to find free port");
            }
        }
        /// <summary>
        /// Appends each output line with no separator, so a check like "SUCCESS" or "STOPPED" works
        /// on the joined text. The final null Data at end of stream adds nothing.
        /// </summary>
        static void process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            result = result + e.Data;
        }
    }
}
