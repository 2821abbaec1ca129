namespace EvKit
{
    partial class AboutDeviceBox
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.DeviceGroupBox = new System.Windows.Forms.GroupBox();
            this.aboutDevicePanel = new System.Windows.Forms.Panel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.FirmwareBuildTime = new System.Windows.Forms.Label();
            this.DeviceUID = new System.Windows.Forms.Label();
            this.BoardIDLabel = new System.Windows.Forms.Label();
            this.FirmwareLabel = new System.Windows.Forms.Label();
            this.protocolLabel = new System.Windows.Forms.Label();
            this.errorNotConnected = new System.Windows.Forms.ErrorProvider(this.components);
            this.DeviceGroupBox.SuspendLayout();
            this.aboutDevicePanel.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorNotConnected)).BeginInit();
            this.SuspendLayout();
            // 
            // DeviceGroupBox
            // 
            this.DeviceGroupBox.Controls.Add(this.aboutDevicePanel);
            this.DeviceGroupBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.DeviceGroupBox.Location = new System.Drawing.Point(20, 14);
            this.DeviceGroupBox.Margin = new System.Windows.Forms.Padding(2);
            this.DeviceGroupBox.Name = "DeviceGroupBox";
            this.DeviceGroupBox.Padding = new System.Windows.Forms.Padding(2);
            this.DeviceGroupBox.Size = new System.Drawing.Size(475, 261);
            this.DeviceGroupBox.TabIndex = 0;
            this.DeviceGroupBox.TabStop = false;
            this.DeviceGroupBox.Text = "Host Adapter Board Information";
            this.DeviceGroupBox.Enter += new System.EventHandler(this.groupBox1_Enter);
            // 
            // aboutDevicePanel
            // 
            this.aboutDevicePanel.Controls.Add(this.tableLayoutPanel1);
            this.aboutDevicePanel.Location = new System.Drawing.Point(15, 23);
            this.aboutDevicePanel.Margin = new System.Windows.Forms.Padding(2);
            this.aboutDevicePanel.Name = "aboutDevicePanel";
            this.aboutDevicePanel.Size = new System.Drawing.Size(433, 225);
            this.aboutDevicePanel.TabIndex = 0;
            this.aboutDevicePanel.Paint += new System.Windows.Forms.PaintEventHandler(this.aboutDevicePanel_Paint);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.FirmwareBuildTime, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.DeviceUID, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.BoardIDLabel, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.FirmwareLabel, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.protocolLabel, 0, 0);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(2, 4);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(2);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 5;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(417, 221);
            this.tableLayoutPanel1.TabIndex = 6;
            this.tableLayoutPanel1.Paint += new System.Windows.Forms.PaintEventHandler(this.tableLayoutPanel1_Paint);
            // 
            // FirmwareBuildTime
            // 
            this.FirmwareBuildTime.AutoSize = true;
            this.FirmwareBuildTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FirmwareBuildTime.Location = new System.Drawing.Point(2, 176);
            this.FirmwareBuildTime.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.FirmwareBuildTime.Name = "FirmwareBuildTime";
            this.FirmwareBuildTime.Size = new System.Drawing.Size(185, 24);
            this.FirmwareBuildTime.TabIndex = 4;
            this.FirmwareBuildTime.Text = "Firmware build time :";
            // 
            // DeviceUID
            // 
            this.DeviceUID.AutoSize = true;
            this.DeviceUID.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.DeviceUID.Location = new System.Drawing.Point(2, 88);
            this.DeviceUID.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.DeviceUID.Name = "DeviceUID";
            this.DeviceUID.Size = new System.Drawing.Size(105, 24);
            this.DeviceUID.TabIndex = 5;
            this.DeviceUID.Text = "Board UID :";
            this.DeviceUID.Click += new System.EventHandler(this.label1_Click_1);
            // 
            // BoardIDLabel
            // 
            this.BoardIDLabel.AutoSize = true;
            this.BoardIDLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BoardIDLabel.Location = new System.Drawing.Point(2, 44);
            this.BoardIDLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.BoardIDLabel.Name = "BoardIDLabel";
            this.BoardIDLabel.Size = new System.Drawing.Size(92, 24);
            this.BoardIDLabel.TabIndex = 2;
            this.BoardIDLabel.Text = "Board ID :";
            this.BoardIDLabel.Click += new System.EventHandler(this.BoardIDLabel_Click);
            // 
            // FirmwareLabel
            // 
            this.FirmwareLabel.AutoSize = true;
            this.FirmwareLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FirmwareLabel.Location = new System.Drawing.Point(2, 132);
            this.FirmwareLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.FirmwareLabel.Name = "FirmwareLabel";
            this.FirmwareLabel.Size = new System.Drawing.Size(167, 24);
            this.FirmwareLabel.TabIndex = 3;
            this.FirmwareLabel.Text = "Firmware build ID :";
            this.FirmwareLabel.Click += new System.EventHandler(this.FirmwareLabel_Click);
            // 
            // protocolLabel
            // 
            this.protocolLabel.AutoSize = true;
            this.protocolLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.protocolLabel.Location = new System.Drawing.Point(2, 0);
            this.protocolLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.protocolLabel.Name = "protocolLabel";
            this.protocolLabel.Size = new System.Drawing.Size(170, 24);
            this.protocolLabel.TabIndex = 0;
            this.protocolLabel.Text = "Firmware version : ";
            this.protocolLabel.Click += new System.EventHandler(this.label1_Click);
            // 
            // errorNotConnected
            // 
            this.errorNotConnected.ContainerControl = this;
            // 
            // AboutDeviceBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(533, 292);
            this.Controls.Add(this.DeviceGroupBox);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutDeviceBox";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "BRANORIA EVK";
            this.Load += new System.EventHandler(this.AboutDeviceBox_Load);
            this.DeviceGroupBox.ResumeLayout(false);
            this.aboutDevicePanel.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorNotConnected)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox DeviceGroupBox;
        private System.Windows.Forms.ErrorProvider errorNotConnected;
        private System.Windows.Forms.Panel aboutDevicePanel;
        private System.Windows.Forms.Label protocolLabel;
        private System.Windows.Forms.Label BoardIDLabel;
        private System.Windows.Forms.Label FirmwareLabel;
        private System.Windows.Forms.Label FirmwareBuildTime;
        private System.Windows.Forms.Label DeviceUID;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
    }
}
