/*
 * A wizard dialog that switches a SQL Server instance to SQL Server authentication and then
 * creates a login on it. The user names a server, and Next on the connect page checks the
 * connection and permissions; this also fills the shared Server field that every later step reads.
 * The configuration page changes the security mode and restarts the service on background threads,
 * then marshals the control updates back to the form. The login page creates the login and adds
 * server roles. Finish starts a verifier executable if one sits next to the application.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Cobra.UpsizeLib.Helpers;
using Cobra.UpsizeLib;
using System.Diagnostics;
using System.IO;
using Cobra.ChangeSQLAuthentication.Helper;
using Cobra.ChangeSQLAuthentication.Properties;
using DevExpress.XtraWizard;

namespace Cobra.ChangeSQLAuthentication
{
    public class DlgChangeSQLAuth : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>
        /// Placed in tbNewLogin on load. That box is read-only, so this is the login name that gets
        /// created.
        /// </summary>
        private const string LoginProposal = "cobra";

        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraWizard.WizardControl wizardControl1;
        private DevExpress.XtraWizard.WelcomeWizardPage welcomeWizardPage1;
        private DevExpress.XtraWizard.WizardPage pageConnect;
        private DevExpress.XtraWizard.CompletionWizardPage completionWizardPage1;
        private DevExpress.XtraEditors.ComboBoxEdit cbSQLServers;
        private DevExpress.XtraEditors.SimpleButton btCheckConnection;
        private DevExpress.XtraEditors.LabelControl lblSQLServer;
        private DevExpress.XtraEditors.LabelControl lblDescriptionChooseSQLServer;
        private DevExpress.XtraWizard.WizardPage pageCreateLogin;
        private DevExpress.XtraEditors.TextEdit tbNewPassword;
        private DevExpress.XtraWizard.WizardPage pageRestartServer;
        private DevExpress.XtraEditors.TextEdit tbNewLogin;
        private DevExpress.XtraEditors.LabelControl labelControl2;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.LabelControl labelControl3;
        private DevExpress.XtraEditors.MarqueeProgressBarControl progressBar;
        private DevExpress.XtraEditors.SimpleButton btStart;
        private DevExpress.XtraEditors.LabelControl labelControl4;
        private DevExpress.XtraEditors.LabelControl labelControl13;
        private DevExpress.XtraEditors.PictureEdit pictureEdit3;
        private DevExpress.XtraEditors.LabelControl labelControl14;
        private DevExpress.XtraEditors.LabelControl labelControl6;
        private DevExpress.XtraEditors.SimpleButton btCreateLogin;
        private DevExpress.XtraEditors.PictureEdit pictureEdit1;
        private DevExpress.XtraEditors.LabelControl labelControl5;
        private DevExpress.XtraEditors.TextEdit tbNewPasswordReplay;
        private DevExpress.XtraEditors.LabelControl labelControl7;
        private DevExpress.XtraEditors.LabelControl labelControl8;

        /// <summary>
        /// Server Settings
        /// </summary>
        private SQLServerInfo Server;

        /// <summary>
        /// Holds the result of the last TryConnect call that returned normally. If the call throws,
        /// the previous value stays.
        /// </summary>
        private bool ConnectionEstablished;
        /// <summary>
        /// The thread running DoWork. RestartServer aborts it on failure so the success updates at
        /// the end of DoWork never run.
        /// </summary>
        private System.Threading.Thread MainWorkerThread;

        public DlgChangeSQLAuth()
        {
            InitializeComponent();
            // Marks whether the server list has been loaded. cbSQLServers_ButtonPressed unboxes
            // this as a bool, so it must hold a bool before the first button press.
            this.cbSQLServers.Tag = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            DevExpress.Utils.SuperToolTip superToolTip1 = new DevExpress.Utils.SuperToolTip();
            DevExpress.Utils.ToolTipTitleItem toolTipTitleItem1 = new DevExpress.Utils.ToolTipTitleItem();
            DevExpress.Utils.ToolTipItem toolTipItem1 = new DevExpress.Utils.ToolTipItem();
            DevExpress.Utils.SuperToolTip superToolTip2 = new DevExpress.Utils.SuperToolTip();
            DevExpress.Utils.ToolTipTitleItem toolTipTitleItem2 = new DevExpress.Utils.ToolTipTitleItem();
            DevExpress.Utils.ToolTipItem toolTipItem2 = new DevExpress.Utils.ToolTipItem();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DlgChangeSQLAuth));
            this.wizardControl1 = new DevExpress.XtraWizard.WizardControl();
            this.welcomeWizardPage1 = new DevExpress.XtraWizard.WelcomeWizardPage();
            this.pictureEdit1 = new DevExpress.XtraEditors.PictureEdit();
            this.labelControl6 = new DevExpress.XtraEditors.LabelControl();
            this.pageConnect = new DevExpress.XtraWizard.WizardPage();
            this.cbSQLServers = new DevExpress.XtraEditors.ComboBoxEdit();
            this.btCheckConnection = new DevExpress.XtraEditors.SimpleButton();
            this.lblSQLServer = new DevExpress.XtraEditors.LabelControl();
            this.lblDescriptionChooseSQLServer = new DevExpress.XtraEditors.LabelControl();
            this.completionWizardPage1 = new DevExpress.XtraWizard.CompletionWizardPage();
            this.labelControl7 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl13 = new DevExpress.XtraEditors.LabelControl();
            this.pictureEdit3 = new DevExpress.XtraEditors.PictureEdit();
            this.labelControl14 = new DevExpress.XtraEditors.LabelControl();
            this.pageCreateLogin = new DevExpress.XtraWizard.WizardPage();
            this.labelControl5 = new DevExpress.XtraEditors.LabelControl();
            this.tbNewPasswordReplay = new DevExpress.XtraEditors.TextEdit();
            this.btCreateLogin = new DevExpress.XtraEditors.SimpleButton();
            this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.tbNewLogin = new DevExpress.XtraEditors.TextEdit();
            this.tbNewPassword = new DevExpress.XtraEditors.TextEdit();
            this.pageRestartServer = new DevExpress.XtraWizard.WizardPage();
            this.labelControl4 = new DevExpress.XtraEditors.LabelControl();
            this.progressBar = new DevExpress.XtraEditors.MarqueeProgressBarControl();
            this.btStart = new DevExpress.XtraEditors.SimpleButton();
            this.labelControl8 = new DevExpress.XtraEditors.LabelControl();
            ((System.ComponentModel.ISupportInitialize)(this.wizardControl1)).BeginInit();
            this.wizardControl1.SuspendLayout();
            this.welcomeWizardPage1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureEdit1.Properties)).BeginInit();
            this.pageConnect.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbSQLServers.Properties)).BeginInit();
            this.completionWizardPage1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureEdit3.Properties)).BeginInit();
            this.pageCreateLogin.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tbNewPasswordReplay.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tbNewLogin.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tbNewPassword.Properties)).BeginInit();
            this.pageRestartServer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.progressBar.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // wizardControl1
            // 
            this.wizardControl1.Controls.Add(this.welcomeWizardPage1);
            this.wizardControl1.Controls.Add(this.pageConnect);
            this.wizardControl1.Controls.Add(this.completionWizardPage1);
            this.wizardControl1.Controls.Add(this.pageCreateLogin);
            this.wizardControl1.Controls.Add(this.pageRestartServer);
            this.wizardControl1.Name = "wizardControl1";
            this.wizardControl1.Pages.AddRange(new DevExpress.XtraWizard.BaseWizardPage[] {
            this.welcomeWizardPage1,
            this.pageConnect,
            this.pageRestartServer,
            this.pageCreateLogin,
            this.completionWizardPage1});
            this.wizardControl1.Text = "";
            this.wizardControl1.WizardStyle = DevExpress.XtraWizard.WizardStyle.WizardAero;
            this.wizardControl1.FinishClick += new System.ComponentModel.CancelEventHandler(this.wizardControl1_FinishClick);
            this.wizardControl1.NextClick += new DevExpress.XtraWizard.WizardCommandButtonClickEventHandler(this.wizardControl1_NextClick);
            this.wizardControl1.CancelClick += new System.ComponentModel.CancelEventHandler(this.wizardControl1_CancelClick);
            // 
            // welcomeWizardPage1
            // 
            this.welcomeWizardPage1.Controls.Add(this.pictureEdit1);
            this.welcomeWizardPage1.Controls.Add(this.labelControl6);
            this.welcomeWizardPage1.Name = "welcomeWizardPage1";
            this.welcomeWizardPage1.Size = new System.Drawing.Size(555, 279);
            this.welcomeWizardPage1.Text = "Herzlich willkommen";
            // 
            // pictureEdit1
            // 
            this.pictureEdit1.EditValue = global::Cobra.ChangeSQLAuthentication.Properties.Resources.application_server;
            this.pictureEdit1.Location = new System.Drawing.Point(14, 17);
            this.pictureEdit1.Name = "pictureEdit1";
            this.pictureEdit1.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.pictureEdit1.Size = new System.Drawing.Size(283, 257);
            this.pictureEdit1.TabIndex = 1;
            // 
            // labelControl6
            // 
            this.labelControl6.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelControl6.Appearance.Options.UseFont = true;
            this.labelControl6.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelControl6.Location = new System.Drawing.Point(315, 17);
            this.labelControl6.Name = "labelControl6";
            this.labelControl6.Size = new System.Drawing.Size(226, 143);
            this.labelControl6.TabIndex = 0;
            this.labelControl6.Text = resources.GetString("labelControl6.Text");
            // 
            // pageConnect
            // 
            this.pageConnect.Controls.Add(this.cbSQLServers);
            this.pageConnect.Controls.Add(this.btCheckConnection);
            this.pageConnect.Controls.Add(this.lblSQLServer);
            this.pageConnect.Controls.Add(this.lblDescriptionChooseSQLServer);
            this.pageConnect.Name = "pageConnect";
            this.pageConnect.Size = new System.Drawing.Size(555, 279);
            this.pageConnect.Text = "1. Verbindung zum SQL Server herstellen";
            // 
            // cbSQLServers
            // 
            this.cbSQLServers.Location = new System.Drawing.Point(120, 106);
            this.cbSQLServers.Name = "cbSQLServers";
            this.cbSQLServers.Size = new System.Drawing.Size(222, 20);
            toolTipTitleItem1.Appearance.Options.UseImage = true;
            toolTipTitleItem1.Text = "SQL-Server Namen eingeben";
            toolTipItem1.LeftIndent = 6;
            toolTipItem1.Text = "Geben Sie hier den Server Namen ein, auf dem sich der SQL-Server befindet (z.B. DataServer).\r\n\r\nSQL-Server Instanzen werden wie folgt angegeben (Beispiel): MeinServer\\SQLEXPRESS\r\n";
            superToolTip1.Items.Add(toolTipTitleItem1);
            superToolTip1.Items.Add(toolTipItem1);
            this.cbSQLServers.SuperTip = superToolTip1;
            this.cbSQLServers.TabIndex = 36;
            this.cbSQLServers.ButtonPressed += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this.cbSQLServers_ButtonPressed);
            // 
            // btCheckConnection
            // 
            this.btCheckConnection.Location = new System.Drawing.Point(362, 103);
            this.btCheckConnection.Name = "btCheckConnection";
            this.btCheckConnection.Size = new System.Drawing.Size(117, 25);
            toolTipTitleItem2.Appearance.Image = ((System.Drawing.Image)(resources.GetObject("resource.Image")));
            toolTipTitleItem2.Appearance.Options.UseImage = true;
            toolTipTitleItem2.Image = ((System.Drawing.Image)(resources.GetObject("toolTipTitleItem3.Image")));
            toolTipTitleItem2.Text = "Eingaben prüfen";
            toolTipItem2.LeftIndent = 6;
            toolTipItem2.Text = resources.GetString("toolTipItem3.Text");
            superToolTip2.Items.Add(toolTipTitleItem2);
            superToolTip2.Items.Add(toolTipItem2);
            this.btCheckConnection.SuperTip = superToolTip2;
            this.btCheckConnection.TabIndex = 33;
            this.btCheckConnection.Text = "Verbindungstest";
            this.btCheckConnection.Click += new System.EventHandler(this.btCheckConnection_Click);
            // 
            // lblSQLServer
            // 
            this.lblSQLServer.Location = new System.Drawing.Point(24, 109);
            this.lblSQLServer.Name = "lblSQLServer";
            this.lblSQLServer.Size = new System.Drawing.Size(62, 13);
            this.lblSQLServer.TabIndex = 28;
            this.lblSQLServer.Text = "Servername:";
            // 
            // lblDescriptionChooseSQLServer
            // 
            this.lblDescriptionChooseSQLServer.Location = new System.Drawing.Point(29, 12);
            this.lblDescriptionChooseSQLServer.Name = "lblDescriptionChooseSQLServer";
            this.lblDescriptionChooseSQLServer.Size = new System.Drawing.Size(450, 65);
            this.lblDescriptionChooseSQLServer.TabIndex = 27;
            this.lblDescriptionChooseSQLServer.Text = resources.GetString("lblDescriptionChooseSQLServer.Text");
            // 
            // completionWizardPage1
            // 
            this.completionWizardPage1.Controls.Add(this.labelControl8);
            this.completionWizardPage1.Controls.Add(this.labelControl7);
            this.completionWizardPage1.Controls.Add(this.labelControl13);
            this.completionWizardPage1.Controls.Add(this.pictureEdit3);
            this.completionWizardPage1.Controls.Add(this.labelControl14);
            this.completionWizardPage1.Name = "completionWizardPage1";
            this.completionWizardPage1.Size = new System.Drawing.Size(555, 279);
            this.completionWizardPage1.Text = "Zusammenfassung";
            // 
            // labelControl7
            // 
            this.labelControl7.Appearance.Image = global::Cobra.ChangeSQLAuthentication.Properties.Resources.Square_Green_16_n_p;
            this.labelControl7.Appearance.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.labelControl7.Appearance.Options.UseImage = true;
            this.labelControl7.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelControl7.ImageAlignToText = DevExpress.XtraEditors.ImageAlignToText.LeftTop;
            this.labelControl7.Location = new System.Drawing.Point(38, 74);
            this.labelControl7.Name = "labelControl7";
            this.labelControl7.Size = new System.Drawing.Size(466, 20);
            this.labelControl7.TabIndex = 16;
            this.labelControl7.Text = "Sie können sich nun mit dem Login";
            // 
            // labelControl13
            // 
            this.labelControl13.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelControl13.Appearance.Options.UseFont = true;
            this.labelControl13.Location = new System.Drawing.Point(18, 252);
            this.labelControl13.Name = "labelControl13";
            this.labelControl13.Size = new System.Drawing.Size(356, 13);
            this.labelControl13.TabIndex = 10;
            this.labelControl13.Text = "Klicken Sie auf \"Fertigstellen\", um den Assistenten zu beenden.";
            // 
            // pictureEdit3
            // 
            this.pictureEdit3.EditValue = global::Cobra.ChangeSQLAuthentication.Properties.Resources.check_128;
            this.pictureEdit3.Location = new System.Drawing.Point(444, 0);
            this.pictureEdit3.Name = "pictureEdit3";
            this.pictureEdit3.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.pictureEdit3.Properties.SizeMode = DevExpress.XtraEditors.Controls.PictureSizeMode.Stretch;
            this.pictureEdit3.Size = new System.Drawing.Size(60, 58);
            this.pictureEdit3.TabIndex = 9;
            // 
            // labelControl14
            // 
            this.labelControl14.Appearance.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelControl14.Appearance.Options.UseFont = true;
            this.labelControl14.Location = new System.Drawing.Point(18, 24);
            this.labelControl14.Name = "labelControl14";
            this.labelControl14.Size = new System.Drawing.Size(408, 16);
            this.labelControl14.TabIndex = 8;
            this.labelControl14.Text = "Die SQL Server Authentifizierung wurde erfolgreich umgestellt.";
            // 
            // pageCreateLogin
            // 
            this.pageCreateLogin.Controls.Add(this.labelControl5);
            this.pageCreateLogin.Controls.Add(this.tbNewPasswordReplay);
            this.pageCreateLogin.Controls.Add(this.btCreateLogin);
            this.pageCreateLogin.Controls.Add(this.labelControl3);
            this.pageCreateLogin.Controls.Add(this.labelControl2);
            this.pageCreateLogin.Controls.Add(this.labelControl1);
            this.pageCreateLogin.Controls.Add(this.tbNewLogin);
            this.pageCreateLogin.Controls.Add(this.tbNewPassword);
            this.pageCreateLogin.Name = "pageCreateLogin";
            this.pageCreateLogin.Size = new System.Drawing.Size(555, 279);
            this.pageCreateLogin.Text = "2. SQL Server Login erstellen";
            // 
            // labelControl5
            // 
            this.labelControl5.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelControl5.Location = new System.Drawing.Point(107, 176);
            this.labelControl5.Name = "labelControl5";
            this.labelControl5.Size = new System.Drawing.Size(71, 26);
            this.labelControl5.TabIndex = 7;
            this.labelControl5.Text = "Passwort \r\nWiederholung:";
            // 
            // tbNewPasswordReplay
            // 
            this.tbNewPasswordReplay.Location = new System.Drawing.Point(184, 182);
            this.tbNewPasswordReplay.Name = "tbNewPasswordReplay";
            this.tbNewPasswordReplay.Properties.PasswordChar = '*';
            this.tbNewPasswordReplay.Size = new System.Drawing.Size(232, 20);
            this.tbNewPasswordReplay.TabIndex = 3;
            // 
            // btCreateLogin
            // 
            this.btCreateLogin.Location = new System.Drawing.Point(449, 179);
            this.btCreateLogin.Name = "btCreateLogin";
            this.btCreateLogin.Size = new System.Drawing.Size(80, 23);
            this.btCreateLogin.TabIndex = 4;
            this.btCreateLogin.Text = "Login erstellen";
            this.btCreateLogin.Click += new System.EventHandler(this.btCreateLogin_Click);
            // 
            // labelControl3
            // 
            this.labelControl3.Location = new System.Drawing.Point(3, 13);
            this.labelControl3.Name = "labelControl3";
            this.labelControl3.Size = new System.Drawing.Size(361, 26);
            this.labelControl3.TabIndex = 4;
            this.labelControl3.Text = "Bitte geben Sie nun einen Benutzernamen (Login) als auch ein Passwort an.\r\nDieser Benutzer wird im SQL Server neu erzeugt.\r\n";
            // 
            // labelControl2
            // 
            this.labelControl2.Location = new System.Drawing.Point(107, 146);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new System.Drawing.Size(48, 13);
            this.labelControl2.TabIndex = 3;
            this.labelControl2.Text = "Passwort:";
            // 
            // labelControl1
            // 
            this.labelControl1.Location = new System.Drawing.Point(107, 99);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(29, 13);
            this.labelControl1.TabIndex = 2;
            this.labelControl1.Text = "Login:";
            // 
            // tbNewLogin
            // 
            this.tbNewLogin.Location = new System.Drawing.Point(184, 96);
            this.tbNewLogin.Name = "tbNewLogin";
            this.tbNewLogin.Properties.ReadOnly = true;
            this.tbNewLogin.Size = new System.Drawing.Size(232, 20);
            this.tbNewLogin.TabIndex = 1;
            // 
            // tbNewPassword
            // 
            this.tbNewPassword.Location = new System.Drawing.Point(184, 143);
            this.tbNewPassword.Name = "tbNewPassword";
            this.tbNewPassword.Properties.PasswordChar = '*';
            this.tbNewPassword.Size = new System.Drawing.Size(232, 20);
            this.tbNewPassword.TabIndex = 2;
            // 
            // pageRestartServer
            // 
            this.pageRestartServer.Controls.Add(this.labelControl4);
            this.pageRestartServer.Controls.Add(this.progressBar);
            this.pageRestartServer.Controls.Add(this.btStart);
            this.pageRestartServer.Name = "pageRestartServer";
            this.pageRestartServer.Size = new System.Drawing.Size(555, 279);
            this.pageRestartServer.Text = "2. SQL Server konfigurieren";
            // 
            // labelControl4
            // 
            this.labelControl4.Location = new System.Drawing.Point(29, 18);
            this.labelControl4.Name = "labelControl4";
            this.labelControl4.Size = new System.Drawing.Size(451, 26);
            this.labelControl4.TabIndex = 2;
            this.labelControl4.Text = "Klicken Sie nun auf Start um die SQL Server-Authentifizierung umzustellen und den SQL Server \r\ndanach neu zu starten.";
            // 
            // progressBar
            // 
            this.progressBar.EditValue = "";
            this.progressBar.Enabled = false;
            this.progressBar.Location = new System.Drawing.Point(30, 75);
            this.progressBar.Name = "progressBar";
            this.progressBar.Properties.ShowTitle = true;
            this.progressBar.Size = new System.Drawing.Size(374, 30);
            this.progressBar.TabIndex = 1;
            // 
            // btStart
            // 
            this.btStart.Location = new System.Drawing.Point(420, 75);
            this.btStart.Name = "btStart";
            this.btStart.Size = new System.Drawing.Size(93, 30);
            this.btStart.TabIndex = 0;
            this.btStart.Text = "Start";
            this.btStart.Click += new System.EventHandler(this.btStart_Click);
            // 
            // labelControl8
            // 
            this.labelControl8.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelControl8.Appearance.Options.UseFont = true;
            this.labelControl8.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelControl8.Location = new System.Drawing.Point(18, 125);
            this.labelControl8.Name = "labelControl8";
            this.labelControl8.Size = new System.Drawing.Size(526, 104);
            this.labelControl8.TabIndex = 17;
            this.labelControl8.Text = resources.GetString("labelControl8.Text");
            // 
            // DlgChangeSQLAuth
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(615, 441);
            this.Controls.Add(this.wizardControl1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "DlgChangeSQLAuth";
            this.Text = "cobra - Tool zur SQL Server-Authentifizierung";
            this.Load += new System.EventHandler(this.DlgChangeSQLAuth_Load);
            ((System.ComponentModel.ISupportInitialize)(this.wizardControl1)).EndInit();
            this.wizardControl1.ResumeLayout(false);
            this.welcomeWizardPage1.ResumeLayout(false);
            this.welcomeWizardPage1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureEdit1.Properties)).EndInit();
            this.pageConnect.ResumeLayout(false);
            this.pageConnect.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbSQLServers.Properties)).EndInit();
            this.completionWizardPage1.ResumeLayout(false);
            this.completionWizardPage1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureEdit3.Properties)).EndInit();
            this.pageCreateLogin.ResumeLayout(false);
            this.pageCreateLogin.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tbNewPasswordReplay.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tbNewLogin.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tbNewPassword.Properties)).EndInit();
            this.pageRestartServer.ResumeLayout(false);
            this.pageRestartServer.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.progressBar.Properties)).EndInit();
            this.ResumeLayout(false);
        }

        private void btCheckConnection_Click(object sender, EventArgs e)
        {
            // Rebuilds Server from the current text, so a server name edited after an earlier
            // check is the one tested.
            SetSQLServerConnectionSettings();
            //testing if connection could be established
            CheckConnectionAndPermission(true);
        }

        /// <summary>
        /// Check connection settings
        /// </summary>
        private void SetSQLServerConnectionSettings()
        {
            // Each call replaces the previous Server object. The name in the combo box at the last
            // check or Next is what the restart and login steps use.
            this.Server = new SQLServerInfo(String.Empty, String.Empty, true, String.Empty, string.Empty);
            this.Server.ServerName = this.cbSQLServers.Text;
            this.Server.SQLServerSecurity = false;
        }

        /// <summary>
        /// Try to check connection
        /// </summary>
        /// <returns></returns>
        private bool CheckConnection()
        {
            try
            {
                // Any exception from the connect attempt is turned into a false result below, so
                // callers only ever see true or false.
                this.ConnectionEstablished = SQLServerConnector.TryConnect(Server.ServerName, Server.SQLServerSecurity, Server.Username, Server.Password);
                return ConnectionEstablished;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Check if Permisson is Ok
        /// </summary>
        /// <returns></returns>
        private bool CheckPermissons()
        {
            return UserHelper.CheckPermissons(Server);
        }

        /// <summary>
        /// Check Connection and Permission and show Message
        /// </summary>
        /// <returns></returns>
        private bool CheckConnectionAndPermission(bool showSuccessMessage)
        {
            try
            {
                // The finally block restores the cursor on every path, including the swallowed
                // exception.
                this.Cursor = Cursors.WaitCursor;

                bool connectionOk = CheckConnection();
                bool permissonOk = false;
                bool result = false;

                // Permissions are checked only once a connection works, so the user sees at most
                // one failure message per call.
                if (connectionOk)
                {
                    permissonOk = this.CheckPermissons();

                    if (permissonOk)
                    {
                        // Only the success message depends on the flag. Both failure messages
                        // always appear, so the silent check from NextClick still explains why the
                        // page did not advance.
                        if (showSuccessMessage)
                            DevExpress.XtraEditors.XtraMessageBox.Show(this, string.Format("{0}{1}{2}", Properties.Resources.MSG_CONNECTION_ESTABLISHED, System.Environment.NewLine, Properties.Resources.MSG_PERMISSIONSOK), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        result = true;
                    }
                    else
                    {
                        DevExpress.XtraEditors.XtraMessageBox.Show(this, string.Format(Properties.Resources.ERROR_NOPERMISSION, System.Environment.NewLine), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        result = false;
                    }
                }
                else
                {
                    DevExpress.XtraEditors.XtraMessageBox.Show(this, string.Format(Properties.Resources.MSG_NO_CONNECTION, Environment.NewLine), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    result = false;
                }

                return result;
            }
            catch (Exception)
            {
                // An exception here returns false without any message, and the wizard stays on the
                // page.
                return false;
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        #region Start and Config SQL Server

        private void btStart_Click(object sender, EventArgs e)
        {
            this.pageRestartServer.AllowNext = true;
            DoServerConfig();
        }

        /// <summary>
        /// Config Server Security and start Server
        /// </summary>
        private void DoServerConfig()
        {
            // Start and Next are disabled while the work runs. Only the worker threads turn them
            // back on, through Invoke.
            this.progressBar.Enabled = true;
            this.btStart.Enabled = false;
            this.pageRestartServer.AllowNext = false;

            // The work runs off the UI thread so the form stays responsive while the marquee bar
            // animates.
            MainWorkerThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.DoWork));
            MainWorkerThread.Start();
        }

        /// <summary>
        /// Main Worker
        /// </summary>
        private void DoWork()
        {
            // RestartServer runs on a second thread and this thread blocks in Join. A failure
            // there aborts this thread while it waits, so the finish updates below run only on
            // success.
            System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ThreadStart(this.RestartServer));
            t.Start();
            t.Join();

            //finish label
            this.progressBar.Invoke(new MethodInvoker(delegate() { progressBar.Enabled = false; progressBar.Text = Resources.FINISH; }));
            this.btStart.Invoke(new MethodInvoker(delegate() { btStart.Enabled = false; }));
            this.pageRestartServer.Invoke(new MethodInvoker(delegate()
            {
                // On success Next is enabled and Back is locked, and Start stays disabled, so the
                // configuration cannot be run a second time from this page.
                this.pageRestartServer.AllowCancel = true;
                this.pageRestartServer.AllowNext = true;
                this.pageRestartServer.AllowBack = false;
            }));
        }

        /// <summary>
        /// Restart Server
        /// </summary>
        private void RestartServer()
        {
            try
            {
                // The mode change comes before the restart so the restarted service runs with the
                // new authentication mode.
                SecurityModeSwitch.ChangeSecurityModeToSQL(this.Server);
                ServiceHelper.RestartService(this.Server);
            }
            catch (Exception ex)
            {
                // The catch re-enables Start so the user can retry, and it keeps Next off. It
                // shows the exception text on the UI thread.
                this.MainWorkerThread.Abort();
                this.btStart.Invoke(new MethodInvoker(delegate() { btStart.Enabled = true; }));
                this.progressBar.Invoke(new MethodInvoker(delegate() { progressBar.Enabled = false; }));
                this.pageRestartServer.Invoke(new MethodInvoker(delegate()
                {
                    this.pageRestartServer.AllowCancel = true;
                    this.pageRestartServer.AllowNext = false;
                    this.pageRestartServer.AllowBack = false;

                }));
                this.Invoke(new MethodInvoker(delegate()
                {
                    DevExpress.XtraEditors.XtraMessageBox.Show(this, ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }));
            }
        }

        #endregion Start and Config SQL Server

        /// <summary>
        /// Get SQL Server names
        /// </summary>
        private void cbSQLServers_ButtonPressed(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e)
        {
            try
            {
                // The enumeration runs at most once. The finally block sets the flag even after an
                // exception or an empty list, and later presses only open the existing dropdown.
                if ((bool)this.cbSQLServers.Tag == false)
                {
                    this.Cursor = Cursors.WaitCursor;

                    List<string> list = SQLServerEnumerator.GetAvailableSqlServers();
                    if (list != null)
                    {
                        foreach (string item in list)
                        {
                            this.cbSQLServers.Properties.Items.Add(item);
                        }

                        // The first entry is selected and the list is opened only when at least
                        // one server was found. Otherwise the typed text is left as it is.
                        if (this.cbSQLServers.Properties.Items.Count > 0)
                        {
                            this.cbSQLServers.SelectedIndex = 0;
                            this.cbSQLServers.ShowPopup();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                this.Cursor = Cursors.Default;
                this.cbSQLServers.Tag = true;
            }
        }

        private void DlgChangeSQLAuth_Load(object sender, EventArgs e)
        {
            // The default server is a named instance on the local machine. For example, a machine
            // called PC1 gives "PC1\SQLEXPRESS".
            this.cbSQLServers.Text = System.Environment.MachineName + "\\SQLEXPRESS";
            this.tbNewLogin.Text = LoginProposal;
        }

        private void btCreateLogin_Click(object sender, EventArgs e)
        {
            try
            {
                // The login and the password must not be blank after trimming. The repeat check
                // compares the untrimmed texts exactly, and the untrimmed values are passed on.
                if (String.IsNullOrEmpty(this.tbNewLogin.Text.Trim()))
                {
                    DevExpress.XtraEditors.XtraMessageBox.Show(this, "Bitte geben Sie einen Benutzernamen ein!", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }
                if (String.IsNullOrEmpty(this.tbNewPassword.Text.Trim()))
                {
                    DevExpress.XtraEditors.XtraMessageBox.Show(this, "Bitte geben Sie ein Passwort ein!", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }
                if (!String.Equals(this.tbNewPassword.Text, this.tbNewPasswordReplay.Text))
                {
                    DevExpress.XtraEditors.XtraMessageBox.Show(this, "Die Passwörter stimmen nicht überein!", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }

                this.Cursor = Cursors.WaitCursor;

                // The login is created first and then each role is added in turn. If a role call
                // throws, the login already exists, the button stays enabled and Next stays off.
                UserHelper.CreateLogin(this.Server, this.tbNewLogin.Text, this.tbNewPassword.Text);
                UserHelper.AddServerRoleToLogin(this.Server, this.tbNewLogin.Text, "sysadmin");
                UserHelper.AddServerRoleToLogin(this.Server, this.tbNewLogin.Text, "dbcreator");
                UserHelper.AddServerRoleToLogin(this.Server, this.tbNewLogin.Text, "bulkadmin ");

                // Disabling the button prevents a second creation attempt. Next is opened only
                // after every call above has succeeded.
                this.btCreateLogin.Enabled = false;
                this.pageCreateLogin.AllowNext = true;
            }
            catch (Exception ex)
            {
                DevExpress.XtraEditors.XtraMessageBox.Show(this, ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }


        private void wizardControl1_NextClick(object sender, WizardCommandButtonClickEventArgs e)
        {
            // Leaving the connect page repeats the check without the success message. Setting
            // e.Handled keeps the wizard on this page.
            if (e.Page == this.pageConnect)
            {
                SetSQLServerConnectionSettings();
                if (!CheckConnectionAndPermission(false))
                {
                    e.Handled = true;
                    return;
                }
                else
                {
                    // After a good check, Next on the configuration page stays locked until the
                    // Start work completes.
                    this.pageRestartServer.AllowNext = false;
                }
            }
            else if (e.Page == this.pageRestartServer)
            {
                // The login page can neither go back nor advance until btCreateLogin_Click
                // succeeds.
                this.pageCreateLogin.AllowNext = false;
                this.pageCreateLogin.AllowBack = false;
            }
            else if (e.Page == this.pageCreateLogin)
            {
                // The summary text is filled from a resource format: {0} is the login name and {1}
                // is the server name from the shared Server object.
                this.labelControl7.Text = string.Format(Properties.Resources.SUMMARY, this.tbNewLogin.Text, Server.ServerName);
            }
        }

        private void wizardControl1_CancelClick(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing here ends the dialog with Cancel whatever page is shown, even while a worker
            // thread may still be running.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void wizardControl1_FinishClick(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The verifier is launched before the dialog closes with OK.
            StartADLTool();

            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        #region Start ADL Tool

        private void StartADLTool()
        {
            // The verifier is looked up in the application's startup folder. If the file is not
            // there, Finish simply closes the dialog.
            string fullPath = Path.Combine(Application.StartupPath, "SystemADLVerifier.exe");
            if (File.Exists(fullPath))
            {
                Process myProcess = new Process();
                myProcess.StartInfo.FileName = fullPath;
                myProcess.StartInfo.UseShellExecute = false;
                myProcess.StartInfo.RedirectStandardOutput = true;
                myProcess.StartInfo.RedirectStandardError = true;
                // The process is not waited for, so the dialog closes right after it starts.
                myProcess.Start();
            }
        }

        #endregion Start ADL Tool
    }

}
