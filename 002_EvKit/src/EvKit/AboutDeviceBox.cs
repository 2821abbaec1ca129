/*
 * Fills this about box from the WPF main window's MainViewModel when the form loads. If the model
 * reports a connection, it builds a version string, picks the firmware label's text and colour,
 * looks up a board name for the board ID in an embedded JSON resource, and writes the other
 * labels. If not connected, the labels keep their designer text. The window icon is set either
 * way, and the remaining handlers are empty.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EvKit.SensorInfrastructure.Logger;
using EvKit.SensorInfrastructure.Interfaces;

namespace EvKit
{
    public partial class AboutDeviceBox : Form
    {
        MainViewModel myModel;
        public AboutDeviceBox()
        {
            InitializeComponent();
        }

        private void AboutDeviceBox_Load(object sender, EventArgs e)
        {
            // Needs a running WPF Application whose MainWindow has a MainViewModel as DataContext;
            // otherwise this cast or member access throws.
            myModel = (MainViewModel)System.Windows.Application.Current.MainWindow.DataContext;
            if (myModel.IsConnected) {                   
                // Example: ProtocolVersion 3, FirmwarePatch 1, FirmwareRelInfo "rc" and a
                // development build give "3.1-rc Development".
                string version = $"{myModel.ProtocolVersion}.{myModel.FirmwarePatch}-{myModel.FirmwareRelInfo}{(myModel.FirmwareIsDevelopmentBuild ? " Development" : "")}";
                // A mismatch takes precedence over VersionWindowVisible; both warning cases paint
                // the label red.
                if (!myModel.ProtocolVersionMismatch)
                {
                    if (myModel.VersionWindowVisible)
                    {
                        protocolLabel.Text =
                        $"Your {myModel.BoardConfig} host adapter board has old firmware version: {version}. Please update!";
                        protocolLabel.ForeColor = Color.Red;
                    }
                    else
                    {
                        protocolLabel.Text =
                        $"Firmware version : {version}";
                    }
                }
                else
                {
                    protocolLabel.Text = $"Firmware version : {version}\n(EVK Mismatch)";
                    protocolLabel.ForeColor = Color.Red;
                }
                // An empty build time hides the row instead of showing a blank value.
                if (myModel.FirmwareBuildTime != "")
                {
                    FirmwareBuildTime.Text = $"Firmware build time : {myModel.FirmwareBuildTime}";
                }
                else
                {
                    FirmwareBuildTime.Visible = false;
                }


                String json = string.Empty;
                var assembly = Assembly.GetExecutingAssembly();
                string boardNamejson = "";

                // The resource is read outside the try below, so only parse and lookup errors are
                // logged.
                using (Stream stream = assembly.GetManifestResourceStream("EvKit.Board_identification.json"))
                using (StreamReader streamReader = new StreamReader(stream))
                {
                    json = streamReader.ReadToEnd();
                }

                try
                {
                    var jsonData = JObject.Parse(json);
                    // If "board_id" is absent, boardid is null and the lookup throws into the
                    // catch; an unknown ID key yields a null name, which interpolates as nothing.
                    var boardid = (JObject)jsonData.SelectToken("board_id");
                    if (myModel.BoardId != "")
                    {
                        boardNamejson = (String)boardid.SelectToken(myModel.BoardId);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Instance.PrintToAppErrorLog("About DeviceBox: Parsing JSON error ", ex, LogMsgType.ERROR);
                }
                
                // boardNamejson stays empty when BoardId is empty or parsing failed.
                BoardIDLabel.Text = $"Board ID : {myModel.BoardId} {boardNamejson}";
                FirmwareLabel.Text = $"Firmware build ID : {myModel.FirmwareVersion}";
                DeviceUID.Text = $"Board UID : {myModel.DeviceUIDVersion}";
            }
            // The path is relative to the process's working directory.
            Icon = new Icon("Resources/BRANORIA.ico");
        }

        private void groupBox1_Enter(object sender, EventArgs e)
        {

        }

        private void label1_Click(object sender, EventArgs e)
        {

        }

        private void aboutDevicePanel_Paint(object sender, PaintEventArgs e)
        {

        }

        private void BoardIDLabel_Click(object sender, EventArgs e)
        {

        }

        private void FirmwareLabel_Click(object sender, EventArgs e)
        {
        }

        private void label1_Click_1(object sender, EventArgs e)
        {

        }

        private void tableLayoutPanel1_Paint(object sender, PaintEventArgs e)
        {

        }
    }
}
