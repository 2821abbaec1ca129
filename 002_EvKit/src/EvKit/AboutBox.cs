/*
 * Fills a fixed about dialog from the application's main view model and from files under the
 * working directory. InitializeComponent must run first so the labels exist. The constructor then
 * replaces their designer placeholder texts, and keeps a placeholder wherever its data source is
 * absent.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace EvKit {
    public class AboutBox : Form {
        private MainViewModel myModel;
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel2;
        private Label Version;
        private Label GitCommit;
        private Label BuildDate;
        private Label configdate;
        private Label regdate;
        private LinkLabel githublink;
        private Label copyright;
        private Label ConfigReaderFileName;
        private IContainer components = null;

        public AboutBox() {
            InitializeComponent();
            // Requires a running WPF application whose main window has a MainViewModel as its
            // DataContext; otherwise the cast or the later member access throws.
            myModel = (MainViewModel)System.Windows.Application.Current.MainWindow.DataContext;
            

            // Get latest available version numbers
            AppVersionData latestVersion = new AppVersionData();
            // With no cloud version, latestVersion stays a default AppVersionData. The version
            // label names it as available only when CompareGUIVersions returns true.
            if (myModel.CloudVersionEVK_MAX != null) {
                latestVersion = myModel.GetAppVersionDataFromVersionString(myModel.CloudVersionEVK_MAX);
            }

            // Update link if item is there
            if (myModel.AboutBoxURL != null && myModel.AboutBoxURL != "") {
                githublink.Text = myModel.AboutBoxURL;
            }

            // Version of this EVK software
            Version.Text = myModel.CompareGUIVersions(myModel.AppVersionInfo, latestVersion, false) ?
                $"Version {myModel.GetAppVersionDataString(myModel.AppVersionInfo)} ({myModel.GetAppVersionDataString(latestVersion)} is available for download)"
                :
                $"Version: {myModel.GetAppVersionDataString(myModel.AppVersionInfo)}";
            Version.ForeColor = System.Drawing.Color.Black;

            GitCommit.Text = $"Git commit: {myModel.GitVersion}";
            BuildDate.Text = $"Build Date: {myModel.BuildDate}";            

            // Date of latest config registry package used:
            string configname = myModel.downloadKeyFileName;
            // These paths are relative to the working directory. Each hash file's text is shown in
            // parentheses after its last write date; a missing file keeps the designer text.
            string configHashpath = $"Configuration/{configname}/CONTENT_HASH_CONFIG.txt";
            string registersHashpath = $"Configuration/{configname}/CONTENT_HASH_REGISTERS.txt";
            if (File.Exists(configHashpath)) {
                configdate.Text = $"Configurations updated: {File.GetLastWriteTime(configHashpath):yyy-MM-dd} ({File.ReadAllText(configHashpath)})";
            }
            if (File.Exists(registersHashpath)) {
                regdate.Text = $"Registers updated: {File.GetLastWriteTime(registersHashpath):yyy-MM-dd} ({File.ReadAllText(registersHashpath)})";
            }

            copyright.Text = "Copyright ® 2017-2023 BRANORIA Semiconductor";
            // The icon is loaded from a relative path, so a missing file makes the constructor
            // throw.
            Icon = new System.Drawing.Icon("Resources/BRANORIA.ico");

            // Doc name of the selected configuration
            string docname = "doc is missing!";
            // The configuration label is shown only when a key name is set and its file exists. A
            // null "doc" value leaves the fallback text.
            if (!string.IsNullOrWhiteSpace(myModel.SelectedConfigKeyName) && File.Exists(myModel.SelectedConfigKeyPath)) {
                dynamic configrunnerobj = myModel.ReadJSON(myModel.SelectedConfigKeyPath, "doc");
                if (configrunnerobj != null) {
                    docname = configrunnerobj;
                }
                ConfigReaderFileName.Text = $"Configuration: {docname}";
            }
            else {
                ConfigReaderFileName.Visible = false;
            }
        }


        public string AssemblyCopyright {
            get
            {
                var attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if (attributes.Length == 0){
                    return "";
                }
                return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }

        /// <summary>
        /// These empty handlers are subscribed in InitializeComponent, so removing one also means
        /// removing its subscription there.
        /// </summary>
        private void tableLayoutPanel1_Paint_1(object sender, PaintEventArgs e) {

        }

        /// <summary>
        /// Shell execution passes the text to the operating system's default handler, so a URL
        /// opens in a browser. The empty check avoids starting a process with no target.
        /// </summary>
        private void githublink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            if (githublink.Text != "") {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(githublink.Text) { UseShellExecute = true });
            }
        }

        private void configdate_Click(object sender, EventArgs e) {

        }

        private void AboutBox_Load(object sender, EventArgs e) {

        }

        private void Version_Click(object sender, EventArgs e) {

        }

        private void regdate_Click(object sender, EventArgs e) {

        }

        private void label1_Click(object sender, EventArgs e) {

        }

        private void tableLayoutPanel2_Paint(object sender, PaintEventArgs e) {

        }

        private void GitCommit_Click(object sender, EventArgs e) {

        }

        private void BuildDate_Click(object sender, EventArgs e) {

        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Nests two single-column tables. The inner one stacks eight labels, with the link row and
        /// the configuration row weighted twice as high as the others.
        /// </summary>
        private void InitializeComponent() {
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.tableLayoutPanel2 = new TableLayoutPanel();
            this.copyright = new Label();
            this.Version = new Label();
            this.GitCommit = new Label();
            this.BuildDate = new Label();
            this.githublink = new LinkLabel();
            this.ConfigReaderFileName = new Label();
            this.configdate = new Label();
            this.regdate = new Label();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 0);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(26, 29);
            this.tableLayoutPanel1.Margin = new Padding(2);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(600, 265);
            this.tableLayoutPanel1.TabIndex = 0;
            this.tableLayoutPanel1.Paint += new PaintEventHandler(this.tableLayoutPanel1_Paint_1);
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 1;
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel2.Controls.Add(this.copyright, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.Version, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.GitCommit, 0, 2);
            this.tableLayoutPanel2.Controls.Add(this.BuildDate, 0, 3);
            this.tableLayoutPanel2.Controls.Add(this.githublink, 0, 4);
            this.tableLayoutPanel2.Controls.Add(this.configdate, 0, 5);
            this.tableLayoutPanel2.Controls.Add(this.regdate, 0, 6);
            this.tableLayoutPanel2.Controls.Add(this.ConfigReaderFileName, 0, 7);
            this.tableLayoutPanel2.Location = new System.Drawing.Point(2, 2);
            this.tableLayoutPanel2.Margin = new Padding(2);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 8;
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 25F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 25F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(600, 265);
            this.tableLayoutPanel2.TabIndex = 0;
            this.tableLayoutPanel2.Paint += new PaintEventHandler(this.tableLayoutPanel2_Paint);
            // 
            // copyright
            // 
            this.copyright.AutoSize = true;
            this.copyright.Dock = DockStyle.Fill;
            this.copyright.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.copyright.Location = new System.Drawing.Point(0, 0);
            this.copyright.Margin = new Padding(0, 0, 2, 0);
            this.copyright.Name = "copyright";
            this.copyright.Size = new System.Drawing.Size(698, 26);
            this.copyright.TabIndex = 0;
            this.copyright.Text = "Copyright";
            // 
            // Version
            // 
            this.Version.AutoSize = true;
            this.Version.Dock = DockStyle.Fill;
            this.Version.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Version.Location = new System.Drawing.Point(0, 26);
            this.Version.Margin = new Padding(0, 0, 2, 0);
            this.Version.Name = "Version";
            this.Version.Size = new System.Drawing.Size(698, 26);
            this.Version.TabIndex = 1;
            this.Version.Text = "Version: ";
            this.Version.Click += new EventHandler(this.Version_Click);
            // 
            // GitCommit
            // 
            this.GitCommit.AutoSize = true;
            this.GitCommit.Dock = DockStyle.Fill;
            this.GitCommit.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.GitCommit.Location = new System.Drawing.Point(0, 52);
            this.GitCommit.Margin = new Padding(0, 0, 2, 0);
            this.GitCommit.Name = "GitCommit";
            this.GitCommit.Size = new System.Drawing.Size(698, 26);
            this.GitCommit.TabIndex = 2;
            this.GitCommit.Text = "Git commit";
            this.GitCommit.Click += new EventHandler(this.GitCommit_Click);
            // 
            // BuildDate
            // 
            this.BuildDate.AutoSize = true;
            this.BuildDate.Dock = DockStyle.Fill;
            this.BuildDate.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BuildDate.Location = new System.Drawing.Point(0, 78);
            this.BuildDate.Margin = new Padding(0, 0, 2, 0);
            this.BuildDate.Name = "BuildDate";
            this.BuildDate.Size = new System.Drawing.Size(698, 26);
            this.BuildDate.TabIndex = 3;
            this.BuildDate.Text = "Build Date";
            this.BuildDate.Click += new EventHandler(this.BuildDate_Click);
            // 
            // githublink
            // 
            this.githublink.AutoSize = true;
            this.githublink.Dock = DockStyle.Fill;
            this.githublink.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.githublink.Location = new System.Drawing.Point(0, 104);
            this.githublink.Margin = new Padding(0, 0, 2, 0);
            this.githublink.Name = "githublink";
            this.githublink.Size = new System.Drawing.Size(698, 53);
            this.githublink.TabIndex = 4;
            this.githublink.TabStop = true;
            this.githublink.Text = "https://platform.example/iot-platform";
            this.githublink.LinkClicked += new LinkLabelLinkClickedEventHandler(this.githublink_LinkClicked);
            // 
            // ConfigReaderFileName
            // 
            this.ConfigReaderFileName.AutoSize = true;
            this.ConfigReaderFileName.Dock = DockStyle.Fill;
            this.ConfigReaderFileName.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ConfigReaderFileName.Location = new System.Drawing.Point(0, 157);
            this.ConfigReaderFileName.Margin = new Padding(0, 0, 2, 0);
            this.ConfigReaderFileName.Name = "ConfigReaderFileName";
            this.ConfigReaderFileName.Size = new System.Drawing.Size(698, 53);
            this.ConfigReaderFileName.TabIndex = 5;
            this.ConfigReaderFileName.Text = "Configuration";
            this.ConfigReaderFileName.Click += new EventHandler(this.label1_Click);
            // 
            // configdate
            // 
            this.configdate.AutoSize = true;
            this.configdate.Dock = DockStyle.Fill;
            this.configdate.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.configdate.Location = new System.Drawing.Point(0, 210);
            this.configdate.Margin = new Padding(0, 0, 2, 0);
            this.configdate.Name = "configdate";
            this.configdate.Size = new System.Drawing.Size(698, 26);
            this.configdate.TabIndex = 6;
            this.configdate.Text = "Configuration date";
            this.configdate.Click += new EventHandler(this.configdate_Click);
            // 
            // regdate
            // 
            this.regdate.AutoSize = true;
            this.regdate.Dock = DockStyle.Fill;
            this.regdate.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.regdate.Location = new System.Drawing.Point(0, 236);
            this.regdate.Margin = new Padding(0, 0, 2, 0);
            this.regdate.Name = "regdate";
            this.regdate.Size = new System.Drawing.Size(698, 29);
            this.regdate.TabIndex = 7;
            this.regdate.Text = "Registers date";
            this.regdate.Click += new EventHandler(this.regdate_Click);
            // 
            // AboutBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(588, 298);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Margin = new Padding(2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutBox";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "BRANORIA EVK";
            this.Load += new EventHandler(this.AboutBox_Load);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);
        }
    }

}
