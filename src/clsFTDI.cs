/*
 * Wraps one FTDI device handle, static and so shared by every clsFTDI instance, behind open,
 * close, write and read calls that each return the driver status. LSI_Open must succeed before the
 * others: it opens by description, resets, sets timeouts, switches bit mode and sends a setup
 * frame, closing the handle again if any later step fails. LSI_Write turns a short write into
 * FT_OTHER_ERROR, and LSI_Read waits for a reply to settle before draining it into the caller's
 * buffer.
 */
using System;
using FTD2XX_NET;
using System.Diagnostics;

namespace PCL6115_EV2S
{
    class clsFTDI
    {
        public static FTDI ftHandle = new FTDI();

        public FTDI.FT_STATUS LSI_Open(string description)
        {
            FTDI.FT_STATUS ftStatus;

            ftStatus = ftHandle.OpenByDescription(description);
            // Success is judged by IsOpen rather than by the returned status; on failure the
            // status is passed back and nothing is left open.
            if (ftHandle.IsOpen == false) {
              Debug.WriteLine("Error: FTDI.OpenByDescription! [ " + ftStatus.ToString() + " ]");
              return ftStatus;
            }

            ftStatus = ftHandle.ResetDevice();
            if (ftStatus != FTDI.FT_STATUS.FT_OK) {
              Debug.WriteLine("Error: FTDI.ResetDevice! [ " + ftStatus.ToString() + " ]");
              // From here on the handle is open, so each failing step closes it before returning,
              // letting a later open start fresh.
              ftHandle.Close();
              return ftStatus;
            }
            // These driver timeouts bound single Read and Write calls; LSI_Read also keeps its own
            // 1000 ms limit on waiting for a reply.
            UInt32 readTimeout  = 1000;
            UInt32 writeTimeout = 1000;
            ftStatus = ftHandle.SetTimeouts(readTimeout, writeTimeout);
            if (ftStatus != FTDI.FT_STATUS.FT_OK) {
              Debug.WriteLine("Error: FTDI.SetTimeouts! [ " + ftStatus.ToString() + " ]");
              ftHandle.Close();
              return ftStatus;
            }
            byte mask = 0x00;
            byte mode = 0x02;              // MPSSE
            ftStatus = ftHandle.SetBitMode(mask, mode);
            if (ftStatus != FTDI.FT_STATUS.FT_OK) {
              Debug.WriteLine("Error: FTDI.SetBitMode! [ " + ftStatus.ToString() + " ]");
              ftHandle.Close();
              return ftStatus;
            }

            // A three-byte frame is sent once after the mode switch, before any LSI_Write.
            byte[] writeArray = new byte[3] { 0x86, 0x02, 0x00};
            Int32 numBytesToWrite = 3;
            UInt32 numBytesWritten = 0;
            ftStatus = ftHandle.Write(writeArray, numBytesToWrite, ref numBytesWritten);
            if (ftStatus != FTDI.FT_STATUS.FT_OK) {
              Debug.WriteLine("Error: FTDI.Write! [ " + ftStatus.ToString() + " ]");
              ftHandle.Close();
              return ftStatus;
            }
            return ftStatus;
        }

        public FTDI.FT_STATUS LSI_Close()
        {
            FTDI.FT_STATUS ftStatus;

            ftStatus = ftHandle.Close();
            // Both branches return the driver status; a handle still open after Close is only
            // logged.
            if (ftHandle.IsOpen) {
              Debug.WriteLine("Error: FTDI.Close! [" + ftStatus.ToString() + "]");
              return ftStatus;
            }
            return ftStatus;
        }

        public FTDI.FT_STATUS LSI_Write(byte[] dataBuffer, Int32 numBytesToWrite)
        {
            FTDI.FT_STATUS ftStatus;             // FT_STATUS IS_TYPE
            UInt32         numBytesWritten = 0;  // UINT_TYPE

            ftStatus = ftHandle.Write(dataBuffer, numBytesToWrite, ref numBytesWritten);
            if( ftStatus != FTDI.FT_STATUS.FT_OK) {
              Debug.WriteLine("Error: FTDI.Write! [ " + ftStatus.ToString() + " ]");
              return ftStatus;
            }else if( numBytesToWrite != numBytesWritten ) {
              Debug.WriteLine("Error: FTDI.Write! [ numBytesToWrite: " + numBytesToWrite.ToString() + " /= numBytesWritten: " + numBytesWritten.ToString() + " ]");
              return FTDI.FT_STATUS.FT_OTHER_ERROR;
            }
            
            return ftStatus;
        }

        public FTDI.FT_STATUS LSI_Read(ref byte[] dataBuffer, ref UInt32 numBytesRead)
        {
            FTDI.FT_STATUS ftStatus;
            UInt32 rxBytes  = 0;
            UInt32 lastRxBytes = 0;
            UInt32 totalBytesRead = 0;
            int    startTime = Environment.TickCount;

            // Polls every 10 ms until the count is non-zero and unchanged between two polls. For
            // example, counts 0, 6, 6 leave the loop with 6 bytes after about 30 ms. With no reply
            // within the 1000 ms read timeout, it fails.
            do{
              System.Threading.Thread.Sleep(10);
              lastRxBytes = rxBytes;
              ftStatus = ftHandle.GetRxBytesAvailable(ref rxBytes);
              if( ftStatus != FTDI.FT_STATUS.FT_OK ) {
                Debug.WriteLine("Error: FTDI.GetRxBytesAvailable! [" + ftStatus.ToString() + "]");
                return(ftStatus);
              }
              // The timeout counts from entry and only fires while nothing has arrived; once bytes
              // trickle in, the loop waits for the count to stop changing however long that takes.
              if( rxBytes == 0 && Environment.TickCount - startTime >= 1000 ) {
                Debug.WriteLine("Error: FTDI.GetRxBytesAvailable! [ no reply ]");
                return(FTDI.FT_STATUS.FT_OTHER_ERROR);
              }
            }while( lastRxBytes != rxBytes || rxBytes == 0 );
            
            // dataBuffer must hold all the bytes that arrive. Reading repeats until none remain
            // queued, each read placed after the one before.
            byte[] readBuffer = new byte[dataBuffer.Length];
            do{
              System.Threading.Thread.Sleep(0);
              lastRxBytes = rxBytes;
              // Asks for exactly the count last reported as waiting; numBytesRead gives how many
              // actually came.
              ftStatus = ftHandle.Read(readBuffer, lastRxBytes, ref numBytesRead);
              if( ftStatus != FTDI.FT_STATUS.FT_OK ) {
                Debug.WriteLine("Error: FTDI.Read! [" + ftStatus.ToString() + "]");
                return(ftStatus);
              }
              Array.Copy(readBuffer, 0, dataBuffer, totalBytesRead, numBytesRead);
              totalBytesRead += numBytesRead;
              ftStatus = ftHandle.GetRxBytesAvailable(ref rxBytes);
              if( ftStatus != FTDI.FT_STATUS.FT_OK ) {
                Debug.WriteLine("Error: FTDI.GetRxBytesAvailable! [" + ftStatus.ToString() + "]");
                return(ftStatus);
              }
            }while( rxBytes != 0 );
            // The caller sees the total over all passes, not just the final read.
            numBytesRead = totalBytesRead;
            
            return ftStatus;
        }

    }
}
