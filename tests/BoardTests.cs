using System;
using System.Diagnostics;
using System.Threading;
using FTD2XX_NET;
using PCL6115_EV2S;
using Xunit;

// All tests drive the one static device of clsFTDI, the stand-in board in stubs/.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BoardTests : IDisposable
{
    readonly accessPCL6115 board = new accessPCL6115();

    // As Form1_Load: open the board and initialise it.
    public BoardTests()
    {
        Assert.Equal(0, board.Open());
        board.InitPCL6115STK();
    }

    // As exit: stop is set, then the port is closed.
    public void Dispose()
    {
        board.PCL6115EV_stop = true;
        board.Close();
    }

    /// <summary>
    /// Reads one register through the queue and fails the test unless the read reports FT_OK.
    /// </summary>
    uint Read(byte readCom)
    {
        uint data = 0;
        Assert.Equal(FTDI.FT_STATUS.FT_OK, board.Read_REG(readCom, ref data));
        return data;
    }

    uint MainStatus()
    {
        uint main = 0, sub = 0;
        Assert.Equal(FTDI.FT_STATUS.FT_OK, board.Read_STATUS(ref main, ref sub));
        return main;
    }

    // Queues writes of 0, 1, ... count - 1 to compare register 1, 15 bytes each.
    void QueueCompareWrites(uint count)
    {
        for (uint i = 0; i < count; i++)
        {
            board.Write_REG(board.WRCMP1, i);
        }
    }

    // With stop set, main takes the board and returns at once, so its waits can be called.
    samplePCL6115EV2S JoinedSample()
    {
        samplePCL6115EV2S sample = new samplePCL6115EV2S();
        board.PCL6115EV_stop = true;
        Assert.Equal(-1, sample.main(board));
        board.PCL6115EV_stop = false;
        return sample;
    }

    [Fact]
    public void Start_finds_and_initialises_the_board()
    {
        Assert.Equal(2u, Read(board.RRENV1));
        Assert.Equal(0x80001D40u, Read(board.RRENV2));
    }

    [Fact]
    public void Exit_releases_the_port_only_while_stopped()
    {
        board.Close();
        Assert.True(board.PCL6115EV_on);
        board.PCL6115EV_stop = true;
        board.Close();
        Assert.False(board.PCL6115EV_on);
        Assert.Equal(0, board.Open());
        board.PCL6115EV_stop = false;
        Assert.Equal(2u, Read(board.RRENV1));
    }

    [Fact]
    public void Sample_runs_moves_until_stop()
    {
        // Counter 1 keeps whatever earlier tests' moves added to it, so it is zeroed first.
        board.Write_REG(board.WRCUN1, 0);
        board.SendUsb();
        using (new Timer(_ => board.PCL6115EV_stop = true, null, 950, Timeout.Infinite))
        {
            Assert.Equal(-1, new samplePCL6115EV2S().main(board));
        }
        board.PCL6115EV_stop = false;
        // -1152 and +1152, then two moves of +2304: the stop falls in the wait after the second.
        Assert.Equal(4608u, Read(board.RRCUN1));
    }

    [Fact]
    public void Waits_return_at_once_on_stop_after_an_immediate_stop()
    {
        samplePCL6115EV2S sample = JoinedSample();
        // 0x1234 has nothing to do with these waits; each is only checked to return once stop is
        // set.
        Action[] waits = { () => sample.WaitMsts(0x0B, 0x08, 0), () => sample.WaitReg(board.RRENV1, 0xFF, 0x55) };
        foreach (Action wait in waits)
        {
            board.Write_REG(board.WPRMV, 100);
            board.Write_COM(83);
            board.SendUsb();
            board.PCL6115EV_stop = true;
            wait();
            board.PCL6115EV_stop = false;
            // Bit 3 alone means no move is still running after the wait returned.
            Assert.Equal(0x08u, MainStatus());
        }
        board.PCL6115EV_stop = true;
        Stopwatch watch = Stopwatch.StartNew();
        // Stop is still set, so this 10-second wait must end well under a second.
        sample.WaitTime(10000);
        Assert.True(watch.ElapsedMilliseconds < 1000);
    }

    [Fact]
    public void Waits_without_stop_end_on_the_value_and_the_time()
    {
        samplePCL6115EV2S sample = JoinedSample();
        board.Write_REG(board.WRCMP1, 0x1234);
        board.SendUsb();
        // Should WaitReg miss the value, this timer's stop ends it, and the last assert fails.
        using (new Timer(_ => board.PCL6115EV_stop = true, null, 5000, Timeout.Infinite))
        {
            // 0x1234 & 0xFF00 = 0x1200, so the wait matches on its first read and the timer never
            // fires.
            sample.WaitReg(board.RRCMP1, 0xFF00, 0x1200);
        }
        Assert.False(board.PCL6115EV_stop);
        Stopwatch watch = Stopwatch.StartNew();
        sample.WaitTime(300);
        Assert.InRange(watch.ElapsedMilliseconds, 290, 1000);
    }

    [Fact]
    public void RegCalculation_works_as_a_16_bit_register()
    {
        samplePCL6115EV2S sample = JoinedSample();
        ushort reg = 0;
        sample.RegCalculation("IN", ref reg, 5);
        Assert.Equal(5, reg);
        sample.RegCalculation("ADD", ref reg, 3);
        Assert.Equal(8, reg);
        sample.RegCalculation("SUB", ref reg, 8);
        Assert.Equal(0, reg);
        sample.RegCalculation("SUB", ref reg, 1);
        // Subtracting 1 from 0 wraps to 0xFFFF, as a 16-bit register would.
        Assert.Equal(0xFFFF, reg);
        board.PCL6115EV_stop = true;
        // With stop set, IN leaves the register as it was.
        sample.RegCalculation("IN", ref reg, 1);
        Assert.Equal(0xFFFF, reg);
    }

    [Fact]
    public void Stopped_or_closed_port_takes_no_writes_and_fails_reads()
    {
        uint data = 0, sub = 0;
        board.Write_REG(board.WRCMP1, 0);
        board.PCL6115EV_stop = true;
        // Sent while stopped, so it is dropped; the read of 0 after SendUsb shows only the earlier
        // write went out.
        board.Write_REG(board.WRCMP1, 7);
        Assert.Equal(FTDI.FT_STATUS.FT_OTHER_ERROR, board.Read_REG(board.RRCMP1, ref data));
        Assert.Equal(FTDI.FT_STATUS.FT_OTHER_ERROR, board.Read_STATUS(ref data, ref sub));
        board.PCL6115EV_stop = false;
        board.SendUsb();
        Assert.Equal(0u, Read(board.RRCMP1));
        accessPCL6115 closed = new accessPCL6115();
        // A port that was never opened fails reads the same way.
        Assert.Equal(FTDI.FT_STATUS.FT_OTHER_ERROR, closed.Read_REG(closed.RRCMP1, ref data));
    }

    [Fact]
    public void Queue_goes_out_with_SendUsb_or_ahead_of_a_read_and_ClearBuffer_drops_it()
    {
        board.Write_REG(board.WRCMP1, 1);
        // No SendUsb here: the read must send the queued write ahead of itself to see 1.
        Assert.Equal(1u, Read(board.RRCMP1));
        board.Write_REG(board.WRCMP1, 2);
        board.SendUsb();
        board.ClearBuffer();
        // ClearBuffer after SendUsb has nothing left to drop, so the 2 stays.
        Assert.Equal(2u, Read(board.RRCMP1));
        board.Write_REG(board.WRCMP1, 3);
        board.ClearBuffer();
        Assert.Equal(2u, Read(board.RRCMP1));
    }

    [Fact]
    public void Queue_drops_the_rest_of_a_batch_once_it_overflows()
    {
        QueueCompareWrites(68);                    // 67 writes fit
        board.Write_COM(83);                       // would fit, but the batch has overflowed
        board.SendUsb();
        // 66 is the last value that fit; status bit 3 then shows the move-start command was
        // dropped too.
        Assert.Equal(66u, Read(board.RRCMP1));
        Assert.Equal(0x08u, MainStatus());
        board.Write_REG(board.WRCMP1, 100);
        // The next batch starts empty and goes out in full.
        board.SendUsb();
        Assert.Equal(100u, Read(board.RRCMP1));
    }

    [Fact]
    public void Commands_and_reads_fit_behind_a_nearly_full_queue()
    {
        QueueCompareWrites(61);                    // 915 bytes
        for (int i = 0; i < 10; i++)
        {
            // Each command takes 11 bytes: 915 + 9 × 11 = 1014, and a tenth would be dropped.
            board.Write_COM(73);                   // 9 fit, up to 1014 bytes
        }
        board.SendUsb();
        Assert.Equal(60u, Read(board.RRCMP1));
        QueueCompareWrites(67);                    // 1005 bytes
        // The status read still fits behind the 1005 queued bytes and sends them out first.
        Assert.Equal(0x08u, MainStatus());
        Assert.Equal(66u, Read(board.RRCMP1));
        QueueCompareWrites(66);                    // 990 bytes
        board.Write_COM(73);
        board.Write_COM(73);                       // 1012 bytes
        Assert.Equal(65u, Read(board.RRCMP1));
    }

    [Fact]
    public void Open_fails_without_the_board()
    {
        // Closes the constructor's port, so the other instance can open it.
        Dispose();
        accessPCL6115 other = new accessPCL6115();
        Environment.SetEnvironmentVariable("FTD2XX_DESCRIPTION", "none");
        try
        {
            Assert.Equal(-1, other.Open());
        }
        finally
        {
            // Cleared in finally so that later tests find the board even if the assert fails.
            Environment.SetEnvironmentVariable("FTD2XX_DESCRIPTION", null);
        }
        Assert.Equal(0, other.Open());
        other.PCL6115EV_stop = true;
        other.Close();
    }
}
