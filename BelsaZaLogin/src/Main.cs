/*
 * Shows each screen from the server as a toggle button and, when Done is pressed, creates or
 * deletes a sync booking on each screen's primary layer to match the selection. GetValues must run
 * first: it stores the connection and data source, fills screens, builds one button per screen and
 * pre-selects screens that already have the booking. Selection lives only in each button's
 * BackColor, where grey means off and green means on, and donebtn_Click reads those colors back.
 * Closing the form stops a Windows service and ends the process, and Done also ends the process
 * after writing its changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using Valvavel;
using log4net;
using Valvavel.Contracts.Server;
using SolreVan.Configuration;
using AldeVel.Models;
using AldeVel.Models.Base;
using AldeVel.Models.Playlist;
using System.IO;
using Screen = AldeVel.Models.Screen;

namespace BelsaZaLogin
{
    public class Main : Form
    {
        protected static readonly ILog log = LogManager.GetLogger(typeof(Main));

        public int TotalPlayers;
        /// <summary>
        /// One button per screen, added in the same order as screens, so index i here matches
        /// screens[i].
        /// </summary>
        List<Button> CheckedPlayers = new List<Button>();
        public int selectedplayer;
        public string userToken;
        public string path;
        public List<Player> lst;
        public DataSource dataSource;
        /// <summary>
        /// Filled by GetValues and walked by donebtn_Click, so Done depends on GetValues having
        /// run.
        /// </summary>
        public List<Screen> screens;
        /// <summary>
        /// Every server read and write in this form goes through this connection, which GetValues
        /// sets.
        /// </summary>
        private IServerConnection connection;

        private IContainer components;
        private Label label1;
        private Label label2;
        private Button donebtn;
        private FlowLayoutPanel flowLayoutPanel1;
        private Panel panel1;
        private Panel panel2;

        public Main()
        {
            InitializeComponent();
            // Closing the window runs StopService and then ends the process.
            FormClosed += Main_FormClosed;
        }

        /// <summary>
        /// Get values from form 1.
        /// </summary>
        /// <param name="connection">User connection.</param>
        /// <param name="userToken">User connection token.</param>
        /// <param name="path">Sync folder path.</param>
        /// <param name="dataSource">datasource</param>
        public void GetValues(IServerConnection connection, string userToken, string path, DataSource dataSource)
        {
            this.userToken = userToken;
            this.path = path;
            this.dataSource = dataSource;
            this.connection = connection;
            screens = connection.GetResources<Screen>();
            for (int j = 0; j < screens.Count; j++)
            {
                // Each screen is fetched again by Id, and its PrimaryLayerId is read from that
                // copy.
                Screen screenDetails = connection.GetResource<Screen>(screens[j].Id);
                // Only segments inside the fixed date window whose Name equals the sync name
                // exactly count as an existing booking.
                var syncBookings = connection.GetLayerBookingSegments(new List<int> { (int)screenDetails.PrimaryLayerId }, DateTimeOffset.Parse("2016-03-27 00:00"), DateTimeOffset.Parse("2315-04-15 00:00")).Where(segment => segment.Name == "SYNC_FAVOURITE_FOLDER_BOOKING").ToList();
                Button check = new Button();
                check.Font = new Font("Microsoft Sans Serif", 12.25F);
                check.Location = new Point(0, 0);
                check.Margin = new Padding(0, 5, 0, 0);
                check.Padding = new Padding(30, 0, 0, 0);
                check.Text = screens[j].Name;
                // Names are one-based, so the first screen's button is playersButton1.
                check.Name = "playersButton" + (j + 1).ToString();
                check.TextAlign = ContentAlignment.MiddleLeft;
                check.TextImageRelation = TextImageRelation.ImageBeforeText;
                check.FlatAppearance.BorderSize = 0;
                check.FlatStyle = FlatStyle.Flat;
                // The button is 25 pixels narrower than the panel and 40 pixels tall.
                check.Size = new Size(flowLayoutPanel1.Width - 25, 40);
                // Grey #666666 is the "off" color that check_Click and donebtn_Click compare
                // against.
                check.BackColor = ColorTranslator.FromHtml("#666666");
                check.ForeColor = Color.White;
                check.Click += check_Click;
                flowLayoutPanel1.Controls.Add(check);
                CheckedPlayers.Add(check);
                if (syncBookings.Count != 0)
                {
                    // Buttons start grey, so one click turns a screen that already has a sync
                    // booking green. The handler is called directly, since the form may not be
                    // shown yet. The result is the same state a user click would give.
                    check_Click(check, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Form closed operations.
        /// </summary>
        void Main_FormClosed(Object sender, FormClosedEventArgs e)
        {
            // Environment.Exit(0) ends the whole process with exit code 0 once the service stop
            // has been attempted.
            StopService();
            Environment.Exit(0);
        }

        /// <summary>
        /// Check button click operations.
        /// </summary>
        void check_Click(Object sender, EventArgs e)
        {
            // A sender that is not a Button leaves everything unchanged.
            var button = sender as Button;
            if (button != null)
            {
                // Both sides come from the same FromHtml call, so the Color values compare equal.
                // Any non-grey color turns grey, and grey turns green.
                if (button.BackColor != ColorTranslator.FromHtml("#666666"))
                {
                    button.BackColor = ColorTranslator.FromHtml("#666666");
                    button.Image = null;
                    // The 30-pixel left padding keeps the text roughly where it sits beside the
                    // icon in the green state.
                    button.Padding = new Padding(30, 0, 0, 0);
                }
                else
                {
                    button.BackColor = ColorTranslator.FromHtml("#7a9b00");
                    // The icon is loaded from disk on every select. Image.FromFile throws if the
                    // file is missing, and that exception also leaves GetValues when it
                    // pre-selects a button.
                    button.Image = Image.FromFile(Path.Combine(ServerConfiguration.Instance.StorageSettings.Running, "check.ico"));
                    button.ImageAlign = ContentAlignment.MiddleLeft;
                    button.Padding = new Padding(0, 0, 0, 0);
                    button.TextImageRelation = TextImageRelation.ImageBeforeText;
                    button.FlatAppearance.BorderSize = 0;
                    button.FlatStyle = FlatStyle.Flat;
                }
            }
        }

        /// <summary>
        /// Done button click operations.
        /// </summary>
        void donebtn_Click(Object sender, EventArgs e)
        {
            bool anyChosen = false;
            List<int> chosenIndexes = new List<int>();
            List<string> enableScreen = new List<string>();
            List<string> disableScreen = new List<string>();
            for (int i = 0; i < CheckedPlayers.Count; i++)
            {
                // Only the exact green #7a9b00 counts as chosen. Any other color, including grey,
                // puts the screen on the disable list.
                if (CheckedPlayers[i].BackColor == ColorTranslator.FromHtml("#7a9b00"))
                {
                    // chosenIndexes holds the same number of entries as enableScreen, which is why
                    // its Count bounds the index into enableScreen.
                    chosenIndexes.Add(i);
                    enableScreen.Add(CheckedPlayers[i].Text);
                    anyChosen = true;
                }
                else
                {
                    disableScreen.Add(CheckedPlayers[i].Text);
                }
            }
            if (anyChosen)
            {
                // The data source is fetched again to reach its media library folder, whose folder
                // media item becomes the booking content.
                var serverDataSource = connection.GetResource<DataSource>(dataSource.Id);
                var mediaFolder = connection.GetResource<MediaFolder>(serverDataSource.MediaLibraryFolder.Id);
                List<MediaBookingElement> bookingElements = new List<MediaBookingElement>();
                // A single one-hour element plays the folder item. The same mediaBookings list is
                // reused for every booking created below.
                bookingElements.Add(new MediaBookingElement(0, mediaFolder.FolderMediaItem, new TimeSpan(1, 0, 0), null));
                List<MediaBooking> mediaBookings = new List<MediaBooking>();
                mediaBookings.Add(new MediaBooking(0, "synk", new TimeSpan(1, 0, 0), bookingElements, mediaFolder.FolderMediaItem.MediaType));

                // New bookings start at 08:00 local time today and run until a fixed far-future
                // end date.
                DateTime startTime = DateTime.Today;
                startTime = startTime.AddHours(8);
                DateTime endTime = DateTime.Parse("2512-01-01 00:00");

                var players = connection.GetResources<Player>();

                foreach (var screen in screens)
                {
                    bool isAlreadyEnabled = false;
                    // Screens are matched by Name, not Id, so screens sharing a name are treated
                    // together in both this loop and the disable loop.
                    for (int i = 0; i < chosenIndexes.Count; i++)
                    {
                        if (screen.Name == enableScreen[i])
                        {
                            string sync = "SYNC_FAVOURITE_FOLDER_BOOKING";
                            Screen screenDetails = connection.GetResource<Screen>(screen.Id);
                            Player player = connection.GetResource<Player>(screenDetails.Player.Id);
                            List<Layer> layers = new List<Layer>();
                            // Only the player's first screen is inspected. If the player has no
                            // screens or no layers, layers stays empty and no booking is created.
                            if (player.Screens.Count != 0 && player.Screens[0].ScreenLayers.Count != 0)
                            {
                                ScreenLayer primaryLayer = player.Screens[0].ScreenLayers.FirstOrDefault(screenLayer => screenLayer.LayerProfile.ProfileType == LayerProfileTypes.Primary);

                                layers.Add(primaryLayer.Layer);

                                // This reads the primary layer found through the player, not
                                // screenDetails.PrimaryLayerId, which is the id GetValues and the
                                // disable loop use.
                                var syncBookings = connection.GetLayerBookingSegments(new List<int> { (int)layers[0].Id }, DateTimeOffset.Parse("2016-03-27 00:00"), DateTimeOffset.Parse("2315-04-15 00:00")).Where(segment => segment.Name == "SYNC_FAVOURITE_FOLDER_BOOKING").ToList();
                                if (syncBookings.Count != 0)
                                {
                                    if (syncBookings[0].Name == sync)
                                    {
                                        isAlreadyEnabled = true;
                                    }
                                }
                            }
                            // A chosen screen without the booking gets one on its primary layer.
                            if (!isAlreadyEnabled && layers.Count != 0)
                            {
                                // The booking carries the sync name, normal priority and published
                                // status, and targets the one primary layer with the folder media
                                // booking built above.
                                connection.CreateResource(new Booking(sync, BookingPriorityOld.Normal, startTime, endTime, false, TimeSpan.Zero, TimeSpan.Zero, layers, mediaBookings, BookingStatus.Published, "", 0, new TimeSpan(1, 0, 0), ResourceTypes.Layer), false);
                            }
                        }
                    }
                }

                // This second pass removes the booking from screens left unchosen. It runs after
                // the enable pass, so a name on both lists ends with its booking deleted.
                foreach (var screen in screens)
                {
                    for (int i = 0; i < disableScreen.Count; i++)
                    {
                        if (screen.Name == disableScreen[i])
                        {
                            Screen screenDetails = connection.GetResource<Screen>(screen.Id);
                            var syncBookings = connection.GetLayerBookingSegments(new List<int> { (int)screenDetails.PrimaryLayerId }, DateTimeOffset.Parse("2016-03-27 00:00"), DateTimeOffset.Parse("2315-04-15 00:00")).Where(segment => segment.Name == "SYNC_FAVOURITE_FOLDER_BOOKING").ToList();
                            // Only the first matching segment is deleted for each screen.
                            if (syncBookings.Count != 0)
                            {
                                connection.DeleteResource<Booking>(syncBookings[0].Id);
                            }
                        }
                    }
                }
                // MessageBox.Show blocks until it is dismissed, so the process exits only after
                // the user reads the result.
                MessageBox.Show("Selected screens are now connected to your Sync Folder");
            }
            else
            {
                for (int i = 0; i < screens.Count; i++)
                {
                    Screen screenDetails = connection.GetResource<Screen>(screens[i].Id);
                    // This branch runs when nothing is chosen. Like an unchosen screen above, each
                    // screen's first sync booking on its primary layer is deleted.
                    var syncBookings = connection.GetLayerBookingSegments(new List<int> { (int)screenDetails.PrimaryLayerId }, DateTimeOffset.Parse("2016-03-27 00:00"), DateTimeOffset.Parse("2315-04-15 00:00")).Where(segment => segment.Name == "SYNC_FAVOURITE_FOLDER_BOOKING").ToList();
                    if (syncBookings.Count != 0)
                        connection.DeleteResource<Booking>(syncBookings[0].Id);
                }
                MessageBox.Show("No screens are now connected to your Sync Folder");
            }
            // The form is hidden and the process ends right away, in both the chosen and unchosen
            // cases.
            Hide();
            Environment.Exit(0);
        }

        /// <summary>
        /// Stop Synchronize service.
        /// </summary>
        void StopService()
        {
            try
            {
                // The service name is fixed. Reading Status on a service that is not installed
                // throws, which the catch below reports.
                ServiceController service = new ServiceController("BelsaZa 10");
                if (service.Status == ServiceControllerStatus.Running)
                {
                    service.Stop();
                    // Because the check is timeoutSeconds-- > 0, the loop sleeps at most 20 times
                    // (counter values 20 down to 1), about 20 seconds. After that it returns
                    // whether or not the service has stopped.
                    int timeoutSeconds = 20;
                    while ((service.Status == ServiceControllerStatus.Running || service.Status == ServiceControllerStatus.StopPending) && timeoutSeconds-- > 0)
                    {
                        Thread.Sleep(1000);
                        service.Refresh();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is only shown to the user. The caller still goes on to exit the
                // process.
                MessageBox.Show("Could not stop service BelsaZa 10" + Environment.NewLine + Environment.NewLine + ex.Message, "Error");
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here, and the base Form handles the child
            // controls.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the fixed controls and wires donebtn to donebtn_Click. flowLayoutPanel1 flows
        /// top-down without wrapping and scrolls, so the screen buttons from GetValues stack
        /// vertically.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(Main));
            label1 = new Label();
            label2 = new Label();
            donebtn = new Button();
            flowLayoutPanel1 = new FlowLayoutPanel();
            panel1 = new Panel();
            panel2 = new Panel();
            panel1.SuspendLayout();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new Font("MS Reference Sans Serif", 20.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            label1.Location = new Point(58, 60);
            label1.Name = "label1";
            label1.Size = new Size(454, 34);
            label1.TabIndex = 0;
            label1.Text = "You have successfully logged in.";
            label1.TextAlign = ContentAlignment.TopCenter;
            // 
            // label2
            // 
            label2.Font = new Font("Microsoft Sans Serif", 10.25F);
            label2.Location = new Point(31, 113);
            label2.Name = "label2";
            label2.Size = new Size(521, 64);
            label2.TabIndex = 1;
            label2.Text = "You may now select screens you want to connect to your default sync folder. The screens you select will automatically recieve and show all files you drop in the sync folder. ";
            // 
            // donebtn
            // 
            donebtn.Font = new Font("Microsoft Sans Serif", 10.25F);
            donebtn.Location = new Point(468, 400);
            donebtn.Name = "donebtn";
            donebtn.Size = new Size(84, 27);
            donebtn.TabIndex = 2;
            donebtn.Text = "Done";
            donebtn.UseVisualStyleBackColor = true;
            donebtn.Click += donebtn_Click;
            // 
            // flowLayoutPanel1
            // 
            flowLayoutPanel1.AllowDrop = true;
            flowLayoutPanel1.AutoScroll = true;
            flowLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            flowLayoutPanel1.FlowDirection = FlowDirection.TopDown;
            flowLayoutPanel1.Location = new Point(34, 198);
            flowLayoutPanel1.Name = "flowLayoutPanel1";
            flowLayoutPanel1.Size = new Size(518, 164);
            flowLayoutPanel1.TabIndex = 3;
            flowLayoutPanel1.WrapContents = false;
            // 
            // panel1
            // 
            panel1.BackColor = SystemColors.ActiveCaptionText;
            panel1.BackgroundImageLayout = ImageLayout.None;
            panel1.Controls.Add(panel2);
            panel1.Location = new Point(-1, -1);
            panel1.Margin = new Padding(10);
            panel1.Name = "panel1";
            panel1.Size = new Size(590, 41);
            panel1.TabIndex = 5;
            // 
            // panel2
            // 
            panel2.BackgroundImage = global::BelsaZaLogin.Properties.Resources.ss10_sync_logo_01;
            panel2.BackgroundImageLayout = ImageLayout.Center;
            panel2.Location = new Point(6, 3);
            panel2.Name = "panel2";
            panel2.Size = new Size(129, 39);
            panel2.TabIndex = 6;
            // 
            // Main
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(588, 455);
            Controls.Add(panel1);
            Controls.Add(flowLayoutPanel1);
            Controls.Add(donebtn);
            Controls.Add(label2);
            Controls.Add(label1);
            Name = "Main";
            ShowIcon = false;
            Text = "BelsaZa Wizard";
            panel1.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
