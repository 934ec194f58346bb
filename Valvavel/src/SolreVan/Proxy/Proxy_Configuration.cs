using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SolreVan.Configuration;
using QuataVel;

namespace SolreVan.Proxy
{
    /// <summary>
    /// Dialog that edits the proxy fields of a ServerSettings object in place. Load maps UseProxy
    /// and ProxyAddress onto three modes: IE when the proxy is on with no address, Custom when an
    /// address is set, and No Proxy otherwise. The shared CheckedChanged handler enables or clears
    /// the detail fields for the chosen mode, and Save writes the mode back, blanking the fields it
    /// does not use. Cancel closes without touching the settings.
    /// </summary>
    public class Proxy_Configuration : Form
    {
        /// <summary>
        /// Held by reference: Save changes this object directly, so the caller sees the new values
        /// after the form closes.
        /// </summary>
        private ServerSettings ServerConf;
        private IContainer components;
        private Label label1;
        private Label label2;
        private Label label3;
        private TextBox txt_proxyUrl;
        private TextBox txt_UserName;
        private TextBox txt_Password;
        private Button btn_cancel;
        private Button btn_save;
        private Label label5;
        private CheckBox chk_ProxyBypassOnLocal;
        private RadioButton radioButton_IE;
        private RadioButton radioButton_NO;
        private RadioButton radioButton_CUSTOM;

        public Proxy_Configuration(ServerSettings config)
        {
            InitializeComponent();
            ServerConf = config;
        }
        
        private void Proxy_Configuration_Load(object sender, EventArgs e)
        {
            // Setting Checked fires radioButton_CheckedChanged, which clears the text boxes for
            // non-custom modes. The text boxes are therefore filled only after the radio buttons are
            // set.
            radioButton_IE.Checked = ServerConf.UseProxy && String.IsNullOrEmpty(ServerConf.ProxyAddress);
            radioButton_CUSTOM.Checked = ServerConf.UseProxy && !String.IsNullOrEmpty(ServerConf.ProxyAddress);
            radioButton_NO.Checked = !ServerConf.UseProxy;
            txt_proxyUrl.Text = ServerConf.ProxyAddress;
            txt_UserName.Text = ServerConf.ProxyUserName;
            txt_Password.Text = ServerConf.ProxyPassword;
            // Set last, after any prefill by CheckedChanged from ProxyUtils, so the stored value
            // is what the checkbox shows.
            chk_ProxyBypassOnLocal.Checked = ServerConf.ProxyBypassOnLocal;
        }

        private void btn_save_Click(object sender, EventArgs e)
        {
            // IE and No Proxy both blank the address and credentials; IE also copies the system
            // bypass flag from ProxyUtils, while No Proxy leaves ProxyBypassOnLocal unchanged.
            ServerConf.UseProxy = !radioButton_NO.Checked;
            if (radioButton_IE.Checked)
            {
                ServerConf.ProxyAddress = "";
                ServerConf.ProxyPassword = "";
                ServerConf.ProxyUserName = "";
                ServerConf.ProxyBypassOnLocal = ProxyUtils.BypassOnLocal;
            }
            else if (radioButton_CUSTOM.Checked)
            {
                ServerConf.ProxyBypassOnLocal = chk_ProxyBypassOnLocal.Checked;
                ServerConf.ProxyAddress = txt_proxyUrl.Text;
                ServerConf.ProxyPassword = txt_Password.Text;
                ServerConf.ProxyUserName = txt_UserName.Text;
            }
            else
            {
                ServerConf.ProxyAddress = "";
                ServerConf.ProxyPassword = "";
                ServerConf.ProxyUserName = "";
            }
            
            Close();
        }

        private void btn_cancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Runs for each radio change, including the button being unchecked, so it reads the
        /// current Custom state rather than the sender. Custom enables the fields and, when
        /// ProxyUtils reports a proxy, fills only the empty ones; the bypass flag is prefilled only
        /// together with an empty URL. Other modes clear and disable the fields.
        /// </summary>
        private void radioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButton_CUSTOM.Checked)
            {
                txt_proxyUrl.Enabled = true;
                txt_UserName.Enabled = true;
                txt_Password.Enabled = true;
                chk_ProxyBypassOnLocal.Enabled = true;
                if (ProxyUtils.HasProxy)
                {
                    if (String.IsNullOrEmpty(txt_proxyUrl.Text))
                    {
                        txt_proxyUrl.Text = ProxyUtils.ProxyUrl;
                        chk_ProxyBypassOnLocal.Checked = ProxyUtils.BypassOnLocal;
                    }
                    if (String.IsNullOrEmpty(txt_UserName.Text))
                    {
                        txt_UserName.Text = ProxyUtils.UserName;
                    }
                    if (String.IsNullOrEmpty(txt_Password.Text))
                    {
                        txt_Password.Text = ProxyUtils.Password;
                    }
                }
            }
            else
            {
                txt_proxyUrl.Text = "";
                txt_UserName.Text = "";
                txt_Password.Text = "";
                txt_proxyUrl.Enabled = false;
                txt_UserName.Enabled = false;
                txt_Password.Enabled = false;
                chk_ProxyBypassOnLocal.Enabled = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the controls, wires all three radio buttons to the shared handler, and hooks
        /// Load to Proxy_Configuration_Load.
        /// </summary>
        private void InitializeComponent()
        {
            label1 = new Label();
            label2 = new Label();
            label3 = new Label();
            txt_proxyUrl = new TextBox();
            txt_UserName = new TextBox();
            txt_Password = new TextBox();
            btn_cancel = new Button();
            btn_save = new Button();
            label5 = new Label();
            chk_ProxyBypassOnLocal = new CheckBox();
            radioButton_IE = new RadioButton();
            radioButton_NO = new RadioButton();
            radioButton_CUSTOM = new RadioButton();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(13, 37);
            label1.Name = "label1";
            label1.Size = new Size(49, 13);
            label1.TabIndex = 0;
            label1.Text = "Proxy Url";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(13, 91);
            label2.Name = "label2";
            label2.Size = new Size(53, 13);
            label2.TabIndex = 1;
            label2.Text = "Password";
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new Point(13, 64);
            label3.Name = "label3";
            label3.Size = new Size(58, 13);
            label3.TabIndex = 2;
            label3.Text = "User name";
            // 
            // txt_proxyUrl
            // 
            txt_proxyUrl.Location = new Point(130, 34);
            txt_proxyUrl.Name = "txt_proxyUrl";
            txt_proxyUrl.Size = new Size(166, 20);
            txt_proxyUrl.TabIndex = 3;
            // 
            // txt_UserName
            // 
            txt_UserName.Location = new Point(130, 61);
            txt_UserName.Name = "txt_UserName";
            txt_UserName.Size = new Size(166, 20);
            txt_UserName.TabIndex = 4;
            // 
            // txt_Password
            // 
            txt_Password.Location = new Point(130, 88);
            txt_Password.Name = "txt_Password";
            txt_Password.Size = new Size(166, 20);
            txt_Password.TabIndex = 5;
            // 
            // btn_cancel
            // 
            btn_cancel.Location = new Point(221, 135);
            btn_cancel.Name = "btn_cancel";
            btn_cancel.Size = new Size(75, 23);
            btn_cancel.TabIndex = 8;
            btn_cancel.Text = "Cancel";
            btn_cancel.UseVisualStyleBackColor = true;
            btn_cancel.Click += btn_cancel_Click;
            // 
            // btn_save
            // 
            btn_save.Location = new Point(140, 135);
            btn_save.Name = "btn_save";
            btn_save.Size = new Size(75, 23);
            btn_save.TabIndex = 9;
            btn_save.Text = "Save";
            btn_save.UseVisualStyleBackColor = true;
            btn_save.Click += btn_save_Click;
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new Point(13, 115);
            label5.Name = "label5";
            label5.Size = new Size(109, 13);
            label5.TabIndex = 10;
            label5.Text = "Proxy bypass on local";
            // 
            // chk_ProxyBypassOnLocal
            // 
            chk_ProxyBypassOnLocal.AutoSize = true;
            chk_ProxyBypassOnLocal.Location = new Point(130, 115);
            chk_ProxyBypassOnLocal.Name = "chk_ProxyBypassOnLocal";
            chk_ProxyBypassOnLocal.Size = new Size(15, 14);
            chk_ProxyBypassOnLocal.TabIndex = 11;
            chk_ProxyBypassOnLocal.UseVisualStyleBackColor = true;
            // 
            // radioButton_IE
            // 
            radioButton_IE.AutoSize = true;
            radioButton_IE.Location = new Point(16, 13);
            radioButton_IE.Name = "radioButton_IE";
            radioButton_IE.Size = new Size(35, 17);
            radioButton_IE.TabIndex = 12;
            radioButton_IE.TabStop = true;
            radioButton_IE.Text = "IE";
            radioButton_IE.UseVisualStyleBackColor = true;
            radioButton_IE.CheckedChanged += radioButton_CheckedChanged;
            // 
            // radioButton_NO
            // 
            radioButton_NO.AutoSize = true;
            radioButton_NO.Location = new Point(108, 13);
            radioButton_NO.Name = "radioButton_NO";
            radioButton_NO.Size = new Size(68, 17);
            radioButton_NO.TabIndex = 13;
            radioButton_NO.TabStop = true;
            radioButton_NO.Text = "No Proxy";
            radioButton_NO.UseVisualStyleBackColor = true;
            radioButton_NO.CheckedChanged += radioButton_CheckedChanged;
            // 
            // radioButton_CUSTOM
            // 
            radioButton_CUSTOM.AutoSize = true;
            radioButton_CUSTOM.Location = new Point(199, 13);
            radioButton_CUSTOM.Name = "radioButton_CUSTOM";
            radioButton_CUSTOM.Size = new Size(89, 17);
            radioButton_CUSTOM.TabIndex = 14;
            radioButton_CUSTOM.TabStop = true;
            radioButton_CUSTOM.Text = "Custom Proxy";
            radioButton_CUSTOM.UseVisualStyleBackColor = true;
            radioButton_CUSTOM.CheckedChanged += radioButton_CheckedChanged;
            // 
            // Proxy_Configuration
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(308, 177);
            Controls.Add(radioButton_CUSTOM);
            Controls.Add(radioButton_NO);
            Controls.Add(radioButton_IE);
            Controls.Add(chk_ProxyBypassOnLocal);
            Controls.Add(label5);
            Controls.Add(btn_save);
            Controls.Add(btn_cancel);
            Controls.Add(txt_Password);
            Controls.Add(txt_UserName);
            Controls.Add(txt_proxyUrl);
            Controls.Add(label3);
            Controls.Add(label2);
            Controls.Add(label1);
            Name = "Proxy_Configuration";
            Text = "Proxy_Configuration";
            Load += Proxy_Configuration_Load;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
