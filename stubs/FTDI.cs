// Stand-in for FTDI's FTD2XX_NET driver and the PCL6115-EV board behind it. Neither the driver,
// which needs FTDI's Windows library and a USB chip, nor the board can be had here, so this class
// reads the MPSSE (SPI) bytes that the program writes and answers them as the board would. It has
// only the members that the program calls, and writes one line to standard error for each command
// the board takes and each move that ends, its picture of the motor turning.
using System;
using System.Collections.Generic;

namespace FTD2XX_NET
{
    public class FTDI
    {
        public enum FT_STATUS
        {
            FT_OK,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED,
            FT_OTHER_ERROR
        }

        const string AttachedDescription = "GARVIRIO PCL6115-EV Serial access";
        const int CounterOne = 0x23;               // the register that WRCUN1 writes and RRCUN1 reads

        readonly Queue<byte> rxQueue = new Queue<byte>();
        readonly List<byte> frame = new List<byte>();
        readonly uint[] registers = new uint[0x40];
        uint answer;                               // reply bytes still to shift out, low byte first
        bool moving;
        uint movePulses;                           // signed pulse count of the running move

        public bool IsOpen { get; private set; }

        public FT_STATUS OpenByDescription(string description)
        {
            string attached = Environment.GetEnvironmentVariable("FTD2XX_DESCRIPTION") ?? AttachedDescription;
            if (description != attached)
            {
                return FT_STATUS.FT_DEVICE_NOT_FOUND;
            }
            IsOpen = true;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS ResetDevice()
        {
            rxQueue.Clear();
            return Status();
        }

        public FT_STATUS SetTimeouts(uint readTimeout, uint writeTimeout)
        {
            return Status();
        }

        public FT_STATUS SetBitMode(byte mask, byte mode)
        {
            return Status();
        }

        public FT_STATUS Close()
        {
            FT_STATUS status = Status();
            IsOpen = false;
            return status;
        }

        public FT_STATUS GetRxBytesAvailable(ref uint rxBytes)
        {
            rxBytes = (uint)rxQueue.Count;
            return Status();
        }

        public FT_STATUS Read(byte[] dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            numBytesRead = 0;
            if (!IsOpen)
            {
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            }
            while (numBytesRead < numBytesToRead && rxQueue.Count > 0)
            {
                dataBuffer[numBytesRead++] = rxQueue.Dequeue();
            }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Write(byte[] dataBuffer, int numBytesToWrite, ref uint numBytesWritten)
        {
            numBytesWritten = 0;
            if (!IsOpen)
            {
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            }
            int i = 0;
            while (i < numBytesToWrite)
            {
                byte opcode = dataBuffer[i];
                if (opcode == 0x86)
                {
                    i += 3;                        // clock divisor, 2 bytes: the board keeps pace
                }
                else if (opcode == 0x80)
                {
                    // Bit 3 of the low data bits is chip select: low begins a frame, high ends it.
                    if ((dataBuffer[i + 1] & 0x08) == 0)
                    {
                        frame.Clear();
                        answer = 0;
                    }
                    else
                    {
                        EndFrame();
                    }
                    i += 3;
                }
                else if (opcode == 0x11 || opcode == 0x35)
                {
                    // Clocks length + 1 bytes out; 0x35 also keeps the bytes the board shifts back.
                    int count = dataBuffer[i + 1] + dataBuffer[i + 2] * 256 + 1;
                    for (int n = 0; n < count; n++)
                    {
                        byte reply = (byte)answer;
                        answer >>= 8;
                        Shift(dataBuffer[i + 3 + n]);
                        if (opcode == 0x35)
                        {
                            rxQueue.Enqueue(reply);
                        }
                    }
                    i += 3 + count;
                }
                else
                {
                    return FT_STATUS.FT_OTHER_ERROR;
                }
                numBytesWritten = (uint)i;
            }
            return FT_STATUS.FT_OK;
        }

        FT_STATUS Status()
        {
            return IsOpen ? FT_STATUS.FT_OK : FT_STATUS.FT_DEVICE_NOT_OPENED;
        }

        // One byte into the board. Its answer goes out on the bytes that follow.
        void Shift(byte data)
        {
            frame.Add(data);
            if (frame.Count == 1 && data == 0x11)
            {
                answer = MainStatus();
            }
            else if (frame.Count == 1 && data == 0x31)
            {
                answer = 0;                        // sub status
            }
            else if (frame.Count == 2 && frame[0] == 0x01 && data >= 0xC0)
            {
                answer = registers[data & 0x3F];
            }
        }

        // The board acts on a frame when chip select goes high.
        void EndFrame()
        {
            if (frame.Count < 2 || frame[0] != 0x01)
            {
                return;
            }
            byte code = frame[1];
            if (code >= 0x80 && code < 0xC0 && frame.Count >= 6)
            {
                registers[code & 0x3F] = BitConverter.ToUInt32(frame.ToArray(), 2);
            }
            else if (code < 0x80)
            {
                Console.Error.WriteLine("PCL6115-EV: command 0x{0:X2}", code);
                if (code >= 0x50 && code <= 0x53)
                {
                    moving = true;
                    movePulses = registers[0];     // the pre-register that WPRMV writes
                }
                else if (code == 0x49)
                {
                    moving = false;                // immediate stop: the count is not added
                }
            }
        }

        // Bit 0 while a move runs, bit 3 once it has ended. The first read after a start still
        // shows the move running and ends it, adding its count to counter 1.
        uint MainStatus()
        {
            if (!moving)
            {
                return 0x08;
            }
            moving = false;
            registers[CounterOne] += movePulses;
            Console.Error.WriteLine("PCL6115-EV: move {0} ended, counter {1}", (int)movePulses, (int)registers[CounterOne]);
            return 0x01;
        }
    }
}
