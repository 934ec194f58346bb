/*
 * Runs RunElevated.exe under mono and checks its exit codes and the file a shell-script target
 * writes. Drives the proxy dialog through its private control fields and checks what it saves into
 * ServerSettings and WebRequest.DefaultWebProxy. The process-wide proxy is restored afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using AldeVel.Models.Settings;
using SolreVan.Configuration;
using SolreVan.Proxy;
using Xunit;

namespace Backend.Tests
{
    [Collection("Service")]
    public class ToolsAndDialogTests
    {
        private static int RunElevated(string arguments)
        {
            // Starts mono directly rather than through the shell; after up to 30 s of waiting, the
            // exit code is read.
            var process = Process.Start(new ProcessStartInfo("mono", Path.Combine(ServiceRun.Folder, "RunElevated.exe") + " " + arguments) { UseShellExecute = false });
            process.WaitForExit(30000);
            return process.ExitCode;
        }

        [Fact]
        public void RunElevatedStartsTheTargetBesideItWithTheRestOfTheArgumentsAndWaitsOnlyWithWait()
        {
            var output = Path.GetTempFileName();
            var target = "target-" + Guid.NewGuid() + ".sh";
            // The script sleeps a second, then writes each argument in brackets, so "[one][two and
            // three]" shows a quoted argument stayed whole.
            File.WriteAllText(Path.Combine(ServiceRun.Folder, target), "#!/bin/sh\nsleep 1\nprintf '[%s]' \"$@\" > " + output + "\n");
            // The script needs the execute bit to be started as a target.
            Process.Start("chmod", "+x " + Path.Combine(ServiceRun.Folder, target)).WaitForExit();
            try
            {
                // With /wait, RunElevated returns only after the target ends, so the output
                // already exists.
                Assert.Equal(0, RunElevated("/wait " + target + " one \"two and three\""));
                Assert.Equal("[one][two and three]", File.ReadAllText(output));

                File.Delete(output);
                // Without /wait it returns at once; the output appears only after the script's
                // one-second sleep.
                Assert.Equal(0, RunElevated(target + " three"));
                Assert.False(File.Exists(output));
                Wait.Until(() => File.Exists(output) && File.ReadAllText(output) == "[three]", 10);

                // A missing target still gives exit code 0 with /wait.
                Assert.Equal(0, RunElevated("/wait missing-" + target + " four"));
            }
            finally
            {
                File.Delete(Path.Combine(ServiceRun.Folder, target));
            }
        }

        /// <summary>
        /// Reads a private instance field by its name through reflection, since the dialog's
        /// controls are not public.
        /// </summary>
        private static T Control<T>(Form form, string name) =>
            (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

        [Fact]
        public void ProxyDialogSavesACustomProxyAndNoProxyIntoTheServiceSettings()
        {
            // Saving changes the process-wide default proxy, so the original is kept for
            // restoring.
            var systemProxy = WebRequest.DefaultWebProxy;
            var settings = new ServerSettings { Settings = new BaseSettings() };
            try
            {
                using (var dialog = new Proxy_Configuration(settings))
                {
                    dialog.Show();
                    Control<RadioButton>(dialog, "radioButton_CUSTOM").Checked = true;
                    Control<TextBox>(dialog, "txt_proxyUrl").Text = "http://proxy.local:3128";
                    Control<TextBox>(dialog, "txt_UserName").Text = "alice";
                    Control<TextBox>(dialog, "txt_Password").Text = "secret";
                    Control<CheckBox>(dialog, "chk_ProxyBypassOnLocal").Checked = false;
                    Control<Button>(dialog, "btn_save").PerformClick();
                }
                Assert.Equal((true, "http://proxy.local:3128", "alice", "secret", false),
                    (settings.UseProxy, settings.ProxyAddress, settings.ProxyUserName, settings.ProxyPassword, settings.ProxyBypassOnLocal));
                // The password entry is stored with Type "password".
                Assert.Equal("password", settings.Settings.GetValues().Single(s => s.Name == "ProxyPassword").Type);
                Assert.Equal(new Uri("http://proxy.local:3128"), ((WebProxy)WebRequest.DefaultWebProxy).Address);

                using (var dialog = new Proxy_Configuration(settings))
                {
                    dialog.Show();
                    // A reopened dialog shows the saved custom choice.
                    Assert.True(Control<RadioButton>(dialog, "radioButton_CUSTOM").Checked);
                    Control<RadioButton>(dialog, "radioButton_NO").Checked = true;
                    // Choosing no proxy clears the URL box before saving.
                    Assert.Equal("", Control<TextBox>(dialog, "txt_proxyUrl").Text);
                    Control<Button>(dialog, "btn_save").PerformClick();
                }
                Assert.Equal((false, "", ""), (settings.UseProxy, settings.ProxyAddress, settings.ProxyUserName));
                // Saving with no proxy sets the process-wide default proxy to null.
                Assert.Null(WebRequest.DefaultWebProxy);
            }
            finally
            {
                WebRequest.DefaultWebProxy = systemProxy;
            }
        }
    }
}
