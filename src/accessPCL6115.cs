using System;
using System.Runtime.InteropServices;
using FTD2XX_NET;

namespace PCL6115_EV2S
{
    /// <summary>
    /// Writes and commands are queued in PileUpBuffer and go out together only when SendUsb runs. A
    /// read sends whatever is already queued ahead of its own frame, in the same transfer, or just
    /// before it when the buffer has no room left for the frame.
    /// </summary>
    public class accessPCL6115
    {
        // Structure for WORD access
        [StructLayout(LayoutKind.Explicit)]
        public struct TBytes
        {
            /// <summary>
            /// Byte0 shares offset 0 with the low byte of Word on little-endian Windows. For
            /// example, Word 0x80001D40 gives Byte0 0x40, Byte1 0x1D, Byte2 0x00 and Byte3 0x80.
            /// </summary>
            [FieldOffset(0)]
            public byte Byte0;          //Low byte
            [FieldOffset(1)]
            public byte Byte1;
            [FieldOffset(2)]
            public byte Byte2;
            [FieldOffset(3)]
            public byte Byte3;          //High byte
            [FieldOffset(0)]
            public uint Word;
        };
        // variables
        private clsFTDI             hFTDI = new clsFTDI();
        private FTDI.FT_STATUS      ftStatus = new FTDI.FT_STATUS();
        private const int           BUFFER_MAX = 1024;		// for buffer size
        /// <summary>
        /// Holds the outgoing queue, and each reply read into it overwrites it from index 0.
        /// </summary>
        private byte[]              PileUpBuffer = new byte[BUFFER_MAX];
        /// <summary>
        /// Count of queued bytes. SendUsb, ClearBuffer and every read reset it to zero.
        /// </summary>
        private int                 PileUpindex = 0;
        /// <summary>
        /// Once set, every later Write_REG and Write_COM is dropped until SendUsb or ClearBuffer
        /// clears it, so a batch that overflows loses its tail.
        /// </summary>
        private bool                BuffOver = false;
        /// <summary>
        /// Only Open sets this and only Close clears it.
        /// </summary>
        public bool                 PCL6115EV_on = false;
        /// <summary>
        /// While true, reads, Write_REG and InitPCL6115STK do nothing and Close is allowed.
        /// Write_COM and SendUsb do not check it.
        /// </summary>
        public bool                 PCL6115EV_stop = false;
        // bit pattern of serial communication
        //  Read command
        public byte RRMV   = 0xd0;
        public byte RRFL   = 0xd1;
        public byte RRFH   = 0xd2;
        public byte RRUR   = 0xd3;
        public byte RRDR   = 0xd4;
        public byte RRMG   = 0xd5;
        public byte RRDP   = 0xd6;
        public byte RRMD   = 0xd7;
        public byte RRIP   = 0xd8;
        public byte RRUS   = 0xd9;
        public byte RRDS   = 0xda;
        public byte RRENV1 = 0xdc;
        public byte RRENV2 = 0xdd;
        public byte RRENV3 = 0xde;
        public byte RRENV4 = 0xdf;
        public byte RRCUN1 = 0xe3;
        public byte RRCUN2 = 0xe4;
        public byte RRCMP1 = 0xe7;
        public byte RRCMP2 = 0xe8;
        public byte RRCMP3 = 0xe9;
        public byte RRCMP4 = 0xea;
        public byte RRIRQ  = 0xec;
        public byte RRLTC1 = 0xed;
        public byte RRLTC2 = 0xee;
        public byte RRLTC3 = 0xef;
        public byte RRLTC4 = 0xf0;
        public byte RRSTS  = 0xf1;
        public byte RREST  = 0xf2;
        public byte RRIST  = 0xf3;
        public byte RRPLS  = 0xf4;
        public byte RRSPD  = 0xf5;
        public byte RRSDC  = 0xf6;
        //  Read and clear command
        public byte RPRMV  = 0xc0;
        public byte RPRFL  = 0xc1;
        public byte RPRFH  = 0xc2;
        public byte RPRUR  = 0xc3;
        public byte RPRDR  = 0xc4;
        public byte RPRMG  = 0xc5;
        public byte RPRDP  = 0xc6;
        public byte RPRMD  = 0xc7;
        public byte RPRIP  = 0xc8;
        public byte RPRUS  = 0xc9;
        public byte RPRDS  = 0xca;
        public byte RRGPM  = 0xfa;
        public byte RRGPD  = 0xfb;
        //  Write command
        public byte WRMV   = 0x90;
        /// <summary>
        /// Each write code is its read code minus 0x40, e.g. RRFL 0xd1 and WRFL 0x91.
        /// </summary>
        public byte WRFL   = 0x91;
        public byte WRFH   = 0x92;
        public byte WRUR   = 0x93;
        public byte WRDR   = 0x94;
        public byte WRMG   = 0x95;
        public byte WRDP   = 0x96;
        public byte WRMD   = 0x97;
        public byte WRIP   = 0x98;
        public byte WRUS   = 0x99;
        public byte WRDS   = 0x9a;
        public byte WRENV1 = 0x9c;
        public byte WRENV2 = 0x9d;
        public byte WRENV3 = 0x9e;
        public byte WRENV4 = 0x9f;
        public byte WRCUN1 = 0xa3;
        public byte WRCUN2 = 0xa4;
        public byte WRCMP1 = 0xa7;
        public byte WRCMP2 = 0xa8;
        public byte WRCMP3 = 0xa9;
        public byte WRCMP4 = 0xaa;
        public byte WRIRQ  = 0xac;
        public byte WREST  = 0xb2;
        public byte WRIST  = 0xb3;
        //  Preset and counter wrte command
        public byte WPRMV  = 0x80;
        /// <summary>
        /// Each code here is its read-and-clear code minus 0x40, e.g. RPRFL 0xc1 and WPRFL 0x81.
        /// </summary>
        public byte WPRFL  = 0x81;
        public byte WPRFH  = 0x82;
        public byte WPRUR  = 0x83;
        public byte WPRDR  = 0x84;
        public byte WPRMG  = 0x85;
        public byte WPRDP  = 0x86;
        public byte WPRMD  = 0x87;
        public byte WPRIP  = 0x88;
        public byte WPRUS  = 0x89;
        public byte WPRDS  = 0x8a;
        public byte WRGPM  = 0xba;
        public byte WRGPD  = 0xbb;


        // Function
        #region Function - [ Open ]
        /*********************************************************************
        * Function   : Open
		* Description: Check PCL6115-EV and Open Serial Port
		* Parameter
		*   parm01  : None
		*   parm02  :
		* Return Value : -1 : PCL6115-EV not found 
		* 				 0 : PCL6115-EV found
		* Input Value  :
		*********************************************************************/
        public int Open()
        {
            FTDI.FT_STATUS ftStatus = FTDI.FT_STATUS.FT_OK;
            // Opening is attempted on every call. Once the port is marked open, the status is
            // ignored and 0 is returned.
            ftStatus = hFTDI.LSI_Open("GARVIRIO PCL6115-EV Serial access");
            if (PCL6115EV_on == false) {    // no port open
                if( ftStatus != FTDI.FT_STATUS.FT_OK ){
                    return (-1);
                }else{
                    PCL6115EV_on = true;    // port open
                }
            }
            return (0);
        }
        #endregion /* #region Function - [ Open ] */

        #region Function - [ Close ]
        /*********************************************************************
        * Function   : Close
		* Description: Close Serial port
		* Parameter
		*   parm01  : None
		*   parm02  :
		* Return Value : None 
		* Input Value  :
		*********************************************************************/
        public void Close()
        {
            // Refused while an operation runs, so the handle stays open underneath it.
            if(PCL6115EV_on == true && PCL6115EV_stop == true){
                hFTDI.LSI_Close();
                PCL6115EV_on = false;
            }
        }
        #endregion /* #region Function - [ Close ] */

        #region Function - [ Read_STATUS ]
        /*********************************************************************
        * Function   : Read_STATUS
		* Description: Read status register
		* Parameter
		*   parm01  :[out]MainStatus : Main Status
		*   parm02  :[out]SubStatus  : Sub Status
		*   parm03  :
		* Return Value : FT_STATUS 
		* Input Value  :
		*********************************************************************/
        public FTDI.FT_STATUS Read_STATUS( ref uint MainStatus, ref uint SubStatus )
        {
            FTDI.FT_STATUS ftStatus = FTDI.FT_STATUS.FT_OK;
            uint	numBytesRead = 0;
            if(PCL6115EV_on == false || PCL6115EV_stop == true){
                return( FTDI.FT_STATUS.FT_OTHER_ERROR );
            }
            if(PileUpindex + 24 > BUFFER_MAX){	// no room behind the queue: send it first
                SendUsb();
            }
			//	read status register
            PileUpBuffer[PileUpindex++] = 0x80;
            PileUpBuffer[PileUpindex++] = 0x00;
            PileUpBuffer[PileUpindex++] = 0x0b;
            PileUpBuffer[PileUpindex++] = 0x35;
            PileUpBuffer[PileUpindex++] = 0x02;
            PileUpBuffer[PileUpindex++] = 0x00;
            PileUpBuffer[PileUpindex++] = 0x11;
            PileUpBuffer[PileUpindex++] = 0x00;
            PileUpBuffer[PileUpindex++] = 0x00;
            PileUpBuffer[PileUpindex++] = 0x80;
            PileUpBuffer[PileUpindex++] = 0x08;
            PileUpBuffer[PileUpindex++] = 0x0b;
            PileUpBuffer[PileUpindex++] = 0x80;
            PileUpBuffer[PileUpindex++] = 0x00;
            PileUpBuffer[PileUpindex++] = 0x0b;
            PileUpBuffer[PileUpindex++] = 0x35;
            PileUpBuffer[PileUpindex++] = 0x02;
            PileUpBuffer[PileUpindex++] = 0x00;
            PileUpBuffer[PileUpindex++] = 0x31;
            PileUpBuffer[PileUpindex++] = 0x00;
            PileUpBuffer[PileUpindex++] = 0x00;
            PileUpBuffer[PileUpindex++] = 0x80;
            PileUpBuffer[PileUpindex++] = 0x08;
            PileUpBuffer[PileUpindex++] = 0x0b;
            ftStatus = hFTDI.LSI_Write(PileUpBuffer, PileUpindex);
            if(ftStatus == FTDI.FT_STATUS.FT_OK ) {
                ftStatus = hFTDI.LSI_Read(ref PileUpBuffer, ref numBytesRead);
            }
            // Reply bytes are low byte first, e.g. buffer[1] 0x34 and buffer[2] 0x12 give 0x1234.
            // The values are taken whether or not the transfer succeeded, so check the returned
            // status before using them.
            MainStatus  = PileUpBuffer[2] * 256U + PileUpBuffer[1];
            SubStatus   = PileUpBuffer[5] * 256U + PileUpBuffer[4];
			PileUpindex = 0;
            return( ftStatus );
        }
        #endregion /* #region Function - [ Read_STATUS ] */

        #region Function - [ Read_REG ]
        /*********************************************************************
        * Function   : Read_REG
		* Description: Read PCL6115-EV Register
		* Parameter
		*   parm01  :[in] ReadCom   : Read command code
		*   parm02  :[out]ReadData  : Read data
		*   parm03  :
		* Return Value : FT_STATUS 
		* Input Value  :
		*********************************************************************/
        public FTDI.FT_STATUS Read_REG( byte ReadCom, ref uint ReadData )
        {
            FTDI.FT_STATUS ftStatus = FTDI.FT_STATUS.FT_OK;
            TBytes	ReadByte = new TBytes();
            uint	numBytesRead = 0;
            if(PCL6115EV_on == false || PCL6115EV_stop == true){
                return( FTDI.FT_STATUS.FT_OTHER_ERROR );
            }
            if(PileUpindex + 15 > BUFFER_MAX){	// no room behind the queue: send it first
                SendUsb();
            }
	        // read command register
            PileUpBuffer[PileUpindex++] = 0x80;
            PileUpBuffer[PileUpindex++] = 0x00;
            PileUpBuffer[PileUpindex++] = 0x0b;
            PileUpBuffer[PileUpindex++] = 0x35;
            PileUpBuffer[PileUpindex++] = 0x05;
            PileUpBuffer[PileUpindex++] = 0x00;
            PileUpBuffer[PileUpindex++] = 0x01;
            PileUpBuffer[PileUpindex++] = ReadCom;
            PileUpBuffer[PileUpindex++] = 0x00;
            PileUpBuffer[PileUpindex++] = 0x00;
            PileUpBuffer[PileUpindex++] = 0x00;
            PileUpBuffer[PileUpindex++] = 0x00;
            PileUpBuffer[PileUpindex++] = 0x80;
            PileUpBuffer[PileUpindex++] = 0x08;
            PileUpBuffer[PileUpindex++] = 0x0b;
            ftStatus = hFTDI.LSI_Write(PileUpBuffer, PileUpindex);
            if(ftStatus == FTDI.FT_STATUS.FT_OK ) {
                ftStatus = hFTDI.LSI_Read(ref PileUpBuffer, ref numBytesRead);
            }
            // The reply carries the register value low byte first from index 2, e.g. 0x40, 0x1D,
            // 0x00, 0x80 gives 0x80001D40. As with Read_STATUS, ReadData is filled even after a
            // failed transfer.
            ReadByte.Byte3      = PileUpBuffer[5];
            ReadByte.Byte2      = PileUpBuffer[4];
            ReadByte.Byte1      = PileUpBuffer[3];
            ReadByte.Byte0      = PileUpBuffer[2];
            ReadData            = ReadByte.Word;
			// The reply now occupies the buffer and anything queued earlier has been sent, so the
			// queue restarts empty.
			PileUpindex = 0;
            return( ftStatus );
        }
        #endregion /* #region Function - [ Read_REG ] */


        #region Function - [ Write_REG ]
        /*********************************************************************
        * Function   : Write_REG
		* Description: Write PCL6115-EV Register
		* Parameter
		*   parm01  :[in]WriteCom   : Write Command Code
		*   parm02  :[in]WriteData  : Write Data
		*   parm03  :
		* Return Value : None 
		* Input Value  :
		*********************************************************************/
        public void Write_REG( byte WriteCom, uint WriteData)
        {
            TBytes	WriteByte = new TBytes();
            // Returns without queuing anything and without reporting it when the port is closed or
            // stopped.
            if(PCL6115EV_on == false || PCL6115EV_stop == true){
                return;
            }
            // The check reserves more room than the 15 bytes appended below.
            if(PileUpindex + 24 < BUFFER_MAX && BuffOver == false){	// There is space in the buffer
                WriteByte.Word      = WriteData;
      			// write register
                PileUpBuffer[PileUpindex++] = 0x80;
                PileUpBuffer[PileUpindex++] = 0x00;
                PileUpBuffer[PileUpindex++] = 0x0b;
                PileUpBuffer[PileUpindex++] = 0x11;
                PileUpBuffer[PileUpindex++] = 0x05;
                PileUpBuffer[PileUpindex++] = 0x00;
                PileUpBuffer[PileUpindex++] = 0x01;
                PileUpBuffer[PileUpindex++] = WriteCom;
                // Data goes out low byte first.
                PileUpBuffer[PileUpindex++] = WriteByte.Byte0;
                PileUpBuffer[PileUpindex++] = WriteByte.Byte1;
                PileUpBuffer[PileUpindex++] = WriteByte.Byte2;
                PileUpBuffer[PileUpindex++] = WriteByte.Byte3;
                PileUpBuffer[PileUpindex++] = 0x80;
                PileUpBuffer[PileUpindex++] = 0x08;
                PileUpBuffer[PileUpindex++] = 0x0b;
            }
            else {
                BuffOver = true;
            }
        }
        #endregion /* #region Function - [ Write_REG ] */

        #region Function - [ Write_COM ]
        /*********************************************************************
        * Function   : Write_COM
		* Description: Write Command Code
		* Parameter
		*   parm01  :[in]Command	: Command Code
		*   parm02  :
		*   parm03  :
		* Return Value : None 
		* Input Value  :
		*********************************************************************/
        public void Write_COM( byte Command )
        {
            if(PCL6115EV_on == false){	// no port open
                return;
            }
            if(PileUpindex + 11 <= BUFFER_MAX && BuffOver == false){	// There is space in the buffer
      			// write command
                PileUpBuffer[PileUpindex++] = 0x80;
                PileUpBuffer[PileUpindex++] = 0x00;
                PileUpBuffer[PileUpindex++] = 0x0b;
                PileUpBuffer[PileUpindex++] = 0x11;
                PileUpBuffer[PileUpindex++] = 0x01;
                PileUpBuffer[PileUpindex++] = 0x00;
                PileUpBuffer[PileUpindex++] = 0x01;
                // Same frame shape as Write_REG, but it carries only the command byte.
                PileUpBuffer[PileUpindex++] = Command;
                PileUpBuffer[PileUpindex++] = 0x80;
                PileUpBuffer[PileUpindex++] = 0x08;
                PileUpBuffer[PileUpindex++] = 0x0b;
            }
            else {
                BuffOver = true;
            }
        }
        #endregion /* #region Function - [ Write_COM ] */

        #region Function - [ SendUsb ]
        /*********************************************************************
        * Function   : SendUsb
		* Description: Send to USB
		* Parameter
		*   parm01  :
		*   parm02  :
		*   parm03  :
		* Return Value : FT_STATUS 
		* Input Value  :
		*********************************************************************/
        public FTDI.FT_STATUS SendUsb()
        {
            FTDI.FT_STATUS ftStatus = FTDI.FT_STATUS.FT_OK;
            if(PCL6115EV_on == false ){	// no port open
                return( FTDI.FT_STATUS.FT_OTHER_ERROR );
            }
            // An empty queue sends nothing and returns FT_OK.
            if(PileUpindex > 0){	//There is contents in the buffer.
                ftStatus = hFTDI.LSI_Write(PileUpBuffer, PileUpindex );
            }
            // The queue and overflow flag are cleared even when the write fails, so failed data is
            // never resent.
            PileUpindex  = 0;
            BuffOver     = false;
            return( ftStatus );
        }
        #endregion /* #region Function - [ SendUsb ] */

        #region Function - [ ClearBuffer ]
        /*********************************************************************
        * Function   : ClearBuffer
		* Description: Clear Buffer
		* Parameter
		*   parm01  :
		*   parm02  :
		*   parm03  :
		* Return Value : None 
		* Input Value  :
		*********************************************************************/
        public void ClearBuffer()
        {
            // Drops the queued bytes without sending them.
            PileUpindex  = 0;
            BuffOver     = false;
        }
        #endregion /* #region Function - [ ClearBuffer ] */
        #region Function - [ InitPCL6115STK ]
        /*********************************************************************
        * Function   : InitPCL6115STK
		* Description: Initialize PCL6115-EV
		* Parameter
		*   parm01  :
		*   parm02  :
		*   parm03  :
		* Return Value : None 
		* Input Value  :
		*********************************************************************/
        public void InitPCL6115STK()
        {
            if( PCL6115EV_on == true && PCL6115EV_stop == false){
                // Both writes travel in a single transfer through SendUsb.
                Write_REG( WRENV1, 0x00000002 );
                Write_REG( WRENV2, 0x80001D40 );
                // Send USB
                SendUsb();
            }
        }
        #endregion /* #region Function - [ InitPCL6115STK ] */

    }

}
