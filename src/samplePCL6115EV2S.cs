/*
 * Drives a fixed motion sequence on a PCL6115 device through the accessPCL6115 handle that main
 * stores in hPCL6115, so main must run before any other public method is called. main queues
 * register writes and commands, flushes them with SendUsb, and then blocks by polling status, a
 * register or elapsed time. Every wait pumps Windows messages while polling and returns early once
 * PCL6115EV_stop is set. RegCalculation keeps two 16-bit counters, REG_00 and REG_01, and sets the
 * zero and overflow flags that main's do-while loops test.
 */
using System.Runtime.InteropServices;

//[Cautions] Argument check is omitted for simple build.

namespace PCL6115_EV2S
{
    public class samplePCL6115EV2S
    {
        [DllImport("user32", EntryPoint = "GetInputState")]
        public static extern long GetInputState();

        [DllImport("winmm.dll", EntryPoint = "timeGetTime")]
        public static extern uint GetTime();

        /// <summary>
        /// Written only by RegCalculation, so each loop condition in main reads the result of the
        /// RegCalculation call just before it.
        /// </summary>
        bool FlagZero = false;
        bool FlagOver = false;

        accessPCL6115 hPCL6115;
        /// <summary>
        /// REG_00 counts outer passes in main and REG_01 counts inner passes.
        /// </summary>
        ushort REG_00;
        ushort REG_01;

        private void ClearReg()
        {
            REG_00 = 0;
            REG_01 = 0;
        }

        private void CheckWindowsEvent()
        {
            // GetInputState is nonzero only when mouse or keyboard input is waiting, so DoEvents
            // runs only then and not on every poll; only the low 32 bits of the result are tested.
            if ((GetInputState() & 0xFFFFFFFFL) != 0)
            {
                System.Windows.Forms.Application.DoEvents();
            }
            return;
        }

        /// <summary>
        /// "IN" loads Data2, "ADD" adds, and any other string subtracts. The sum is computed in an
        /// int so a carry or borrow lands in the upper 16 bits. Example: 1 SUB 1 gives 0, so
        /// FlagZero is true and FlagOver is false. 0 SUB 1 gives -1 (0xFFFFFFFF), so FlagOver is
        /// true and Data1 becomes 0xFFFF. When stop is set, Data1 and both flags keep their old
        /// values.
        /// </summary>
        public void RegCalculation(string type, ref ushort Data1, ushort Data2)
        {
            CheckWindowsEvent();
            if (!hPCL6115.PCL6115EV_stop)
            {
                int cRtn;

                if (type == "IN")
                {
                    cRtn = Data2;
                }
                else if (type == "ADD")
                {
                    cRtn = (Data1 + Data2);
                }
                else
                {
                    cRtn = (Data1 - Data2);
                }
                if ((cRtn & 0xFFFF0000) == 0)
                {
                    FlagOver = false;
                }
                else
                {
                    FlagOver = true;
                }
                if ((cRtn & 0x0000FFFF) == 0)
                {
                    FlagZero = true;
                }
                else
                {
                    FlagZero = false;
                }

                Data1 = (ushort)(cRtn & 0x0000FFFF);
            }
            return;
        }

        /// <summary>
        /// Polls Read_STATUS until the chosen word, the first for type 0 and the second otherwise,
        /// masked by mask, equals WaitValue. Example from main: mask 0x0B with value 0x08 waits for
        /// bit 3 set and bits 0 and 1 clear.
        /// </summary>
        public void WaitMsts(uint mask, uint WaitValue, int type)
        {
            uint REG_08 = 0;
            uint REG_09 = 0;
            // Starting from ~WaitValue ensures at least one read for any nonzero mask.
            uint currentValue = ~WaitValue;
            while ((currentValue & mask) != WaitValue)
            {
                CheckWindowsEvent();
                if (!hPCL6115.PCL6115EV_stop)
                {
                    hPCL6115.Read_STATUS(ref REG_08, ref REG_09);
                    if (type == 0)
                    {
                        currentValue = REG_08;
                    }
                    else
                    {
                        currentValue = REG_09;
                    }
                }
                else
                {
                    // On stop, command 73 is queued and sent before the wait returns.
                    hPCL6115.Write_COM(73);
                    hPCL6115.SendUsb();
                    return;
                }
            }
            return;
        }

        /// <summary>
        /// Same polling as WaitMsts, but it reads the register chosen by RegReadCom, and
        /// CheckWindowsEvent runs only while not stopped.
        /// </summary>
        public void WaitReg(byte RegReadCom, uint mask, uint WaitValue)
        {
            uint currentValue = ~WaitValue;
            while ((currentValue & mask) != WaitValue)
            {
                if (!hPCL6115.PCL6115EV_stop)
                {
                    CheckWindowsEvent();
                    hPCL6115.Read_REG(RegReadCom, ref currentValue);
                }
                else
                {
                    hPCL6115.Write_COM(73);
                    hPCL6115.SendUsb();
                    return;
                }
            }
            return;
        }

        public void WaitTime(int TimeValue)
        {
            // timeGetTime counts milliseconds, so TimeValue is a delay in milliseconds.
            uint WaitEndTime = GetTime() + (uint)TimeValue;
            while (GetTime() < WaitEndTime)
            {
                CheckWindowsEvent();
                if (hPCL6115.PCL6115EV_stop)
                {
                    return;
                }
            }
            return;
        }

        /// <summary>
        /// Returns -1 when stopped and 0 otherwise. The while(true) loop is left only through
        /// return -1, so once started, the sequence repeats until stop is set.
        /// </summary>
        public int main(accessPCL6115 hPCL)
        {
            hPCL6115 = hPCL;
            ClearReg();
            // Nothing is sent unless PCL6115EV_on is set.
            if (hPCL6115.PCL6115EV_on)
            {
                //[PCL6115EV_START]
                hPCL6115.Write_REG(hPCL6115.WRENV1, 0x0002);
                hPCL6115.SendUsb();
                hPCL6115.Write_COM(19);
                hPCL6115.Write_COM(28);
                hPCL6115.SendUsb();
                hPCL6115.Write_COM(21);
                hPCL6115.Write_COM(22);
                hPCL6115.Write_COM(23);
                hPCL6115.SendUsb();
                while(true)
                {
                    // Sets the outer loop to run 3 times per pass of while(true).
                    RegCalculation("IN", ref REG_00, 3);
                    hPCL6115.Write_REG(hPCL6115.WPRMV, 0xFFFFFB80);
                    hPCL6115.Write_REG(hPCL6115.WPRFL, 200);
                    hPCL6115.Write_REG(hPCL6115.WPRFH, 2000);
                    hPCL6115.Write_REG(hPCL6115.WPRUR, 0);
                    hPCL6115.Write_REG(hPCL6115.WPRDR, 0);
                    hPCL6115.Write_REG(hPCL6115.WPRMG, 1199);
                    hPCL6115.Write_REG(hPCL6115.WPRDP, 0);
                    hPCL6115.Write_REG(hPCL6115.WPRMD, 0x00000041);
                    hPCL6115.Write_COM(80);
                    hPCL6115.SendUsb();
                    // Blocks until the move's status bits match, so the next register set is not
                    // written while this move runs.
                    WaitMsts(0x0B, 0x08, 0);
                    hPCL6115.Write_REG(hPCL6115.WPRMV, 0x00000480);
                    hPCL6115.Write_REG(hPCL6115.WPRFL, 400);
                    hPCL6115.Write_REG(hPCL6115.WPRFH, 400);
                    hPCL6115.Write_REG(hPCL6115.WPRUR, 0);
                    hPCL6115.Write_REG(hPCL6115.WPRDR, 0);
                    hPCL6115.Write_REG(hPCL6115.WPRMG, 1199);
                    hPCL6115.Write_REG(hPCL6115.WPRDP, 0);
                    hPCL6115.Write_REG(hPCL6115.WPRMD, 0x00000041);
                    hPCL6115.Write_COM(81);
                    hPCL6115.SendUsb();
                    WaitMsts(0x0B, 0x08, 0);
                    do
                    {
                        // Sets the inner loop to run 2 times for each outer iteration.
                        RegCalculation("IN", ref REG_01, 2);
                        do
                        {
                            hPCL6115.Write_REG(hPCL6115.WPRMV, 0x00000900);
                            hPCL6115.Write_REG(hPCL6115.WPRFL, 200);
                            hPCL6115.Write_REG(hPCL6115.WPRFH, 1000);
                            hPCL6115.Write_REG(hPCL6115.WPRUR, 0x1332);
                            hPCL6115.Write_REG(hPCL6115.WPRDR, 0);
                            hPCL6115.Write_REG(hPCL6115.WPRMG, 1199);
                            hPCL6115.Write_REG(hPCL6115.WPRDP, 0);
                            hPCL6115.Write_REG(hPCL6115.WPRMD, 0x00000041);
                            hPCL6115.Write_COM(83);
                            hPCL6115.SendUsb();
                            WaitMsts(0x0B, 0x08, 0);
                            WaitTime(500);
                            // Counts down REG_01. On 1 SUB 1, FlagZero becomes true and the inner
                            // loop ends.
                            RegCalculation("SUB", ref REG_01, 1);
                            // Checked after RegCalculation because a stopped RegCalculation leaves
                            // FlagZero unchanged, and the loop condition would otherwise test a
                            // stale flag.
                            if (hPCL6115.PCL6115EV_stop)
                            {
                                return -1;
                            }
                        } while (!FlagZero);
                        hPCL6115.Write_REG(hPCL6115.WPRMV, 0xFFFFEE00);
                        hPCL6115.Write_REG(hPCL6115.WPRFL, 200);
                        hPCL6115.Write_REG(hPCL6115.WPRFH, 1000);
                        hPCL6115.Write_REG(hPCL6115.WPRUR, 0x0998);
                        hPCL6115.Write_REG(hPCL6115.WPRDR, 0);
                        hPCL6115.Write_REG(hPCL6115.WPRMG, 1199);
                        hPCL6115.Write_REG(hPCL6115.WPRDP, 0);
                        hPCL6115.Write_REG(hPCL6115.WPRMD, 0x00000041);
                        hPCL6115.Write_COM(83);
                        hPCL6115.SendUsb();
                        WaitMsts(0x0B, 0x08, 0);
                        WaitTime(1000);
                        // Counts down REG_00, which ends the outer loop after 3 passes.
                        // while(true) then reloads 3 and starts over.
                        RegCalculation("SUB", ref REG_00, 1);
                        if (hPCL6115.PCL6115EV_stop)
                        {
                            return -1;
                        }
                    } while (!FlagZero);
                }
                //[PCL6115EV_END]
            }
            // Reached only when PCL6115EV_on is false, because the sequence above exits only by
            // returning.
            if (hPCL6115.PCL6115EV_stop)
            {
                return -1;
            }
            hPCL6115.PCL6115EV_stop = false;
            return 0;
        }
    }
}
