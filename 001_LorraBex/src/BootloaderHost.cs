/*
 * Drives a device update through BootloaderSession and reports each step to MainWindow's log and
 * progress bar. EnterBootloaderMode logs the silicon id and revision from the device's reply.
 * VerifyFlash asks the device for each flash array's row range and rejects any parsed row outside
 * it. GetMetaData notes when metadata is missing, Program writes and checks every row and then the
 * whole application, and ExitBootloaderMode resets the device. Failures are raised as exceptions
 * rather than returned, so a failing step stops whatever sequence calls these methods.
 */
using System;
using System.Collections.Generic;

namespace LorraBex
{
    class BootloaderHost
    {
        BootloaderSession session;
        MainWindow mainWindow;
        HexDataFile hexData;

        public BootloaderHost(MainWindow mainWindow, BootloaderSession session, HexDataFile data)
        {
            this.session = session;
            this.mainWindow = mainWindow;
            hexData = data;
        }

        public void EnterBootloaderMode()
        {
            PSOC5BootloaderEnterResp response = session.EnterBootloader();
            mainWindow.AppendToLogView("Initialising bootloader");
            // Radix 16 prints lowercase hex with no leading zeros, so 46 shows as "2e".
            mainWindow.AppendToLogView("Silicon ID: 0x" + Convert.ToString(response.JtagId, 16) + ", revision: " + response.DeviceRevision);
        }

        public void VerifyFlash()
        {
            mainWindow.AppendToLogView("Verify flash");
            foreach (KeyValuePair<byte, List<HexDataFile.Row>> kvp in hexData.Rows)
            {
                byte arrayId = kvp.Key;
                PSOC5BootloaderGetFlashSizeResp flashSize = session.GetFlashSize(arrayId);
                mainWindow.AppendToLogView("Array Id: " + arrayId + " first row " + flashSize.FirstRow + ", Last row " + flashSize.LastRow);
                foreach (HexDataFile.Row r in kvp.Value)
                {
                    // A row id below FirstRow or above LastRow targets rows the device does not
                    // report for this array, so the whole file is rejected before any writing.
                    if (r.RowId < flashSize.FirstRow || r.RowId > flashSize.LastRow)
                        throw new System.Exception("Flash verification failed");
                }
            }
            // The bar's maximum is the number of rows parsed from the file, which is the value
            // Program's per-row counter reaches on the last row.
            mainWindow.SetProgessBarDefault(0, (int)hexData.GetTotalRowCount());
        }

        public void GetMetaData()
        {
            mainWindow.AppendToLogView("Checking metadata");
            var metaDataRdsp = session.GetMetaData();
            if (metaDataRdsp.Status != 0x00)
                mainWindow.AppendToLogView("Metadata not availabe");
        }

        public void Program()
        {
            int rowcount = 0;
            // Each row goes out in 25-byte pieces; a 128-byte row is sent as five 25-byte data
            // chunks, then the last 3 bytes go with the program-row command.
            int ChunkSize = 0x19;
            mainWindow.AppendToLogView("Programming started");
            foreach (KeyValuePair<byte, List<HexDataFile.Row>> kvp in hexData.Rows)
            {
                byte arrayId = kvp.Key;
                foreach (HexDataFile.Row r in kvp.Value)
                {
                    rowcount++;
                    session.Program(arrayId, r.RowId, r.RowData, ChunkSize);
                    // The device's checksum for the row is compared with the one HexDataFile
                    // computed from the row's bytes, and a mismatch stops before any further rows.
                    PSOC5BootloaderCheckSumResp rowCheckSumRDSP = session.GetRowChecksum(arrayId, r.RowId);
                    if (rowCheckSumRDSP.CheckSum != r.CheckSum)
                        throw new Exception("Programming failed");
                    mainWindow.UpdateProgessBar(rowcount);
                }
            }
            mainWindow.AppendToLogView("Programming ended");
            mainWindow.AppendToLogView("Verify application");
            PSOC5BootloaderCheckSumResp applicationChecksum = session.GetApplicationChecksum();
            // Any nonzero application checksum counts as success; only zero throws.
            if (applicationChecksum.CheckSum > 0)
                mainWindow.AppendToLogView("Verification succeed");
            else
                throw new Exception("Verification failed");
        }

        public void ExitBootloaderMode()
        {
            mainWindow.AppendToLogView("Reset device");
            session.ExitBootloader();
        }
    }
}
