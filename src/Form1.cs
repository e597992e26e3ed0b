/*
 * Holds the device connection and the sample runner for one window. It opens the device on load
 * and keeps the shared PCL6115EV_stop flag, which the buttons set and clear, so the window cannot
 * close while a sample run has the flag cleared.
 */
using System;
using System.Windows.Forms;

namespace PCL6115_EV2S
{
  public partial class Form1 : Form
  {
    accessPCL6115   hPCL6115 = new accessPCL6115();
    samplePCL6115EV2S hSample  = new samplePCL6115EV2S();

    public Form1()
    {
      InitializeComponent();
    }

    private void Form1_Load(object sender, EventArgs e)
    {
      if( hPCL6115.Open() == -1){
        MessageBox.Show("PCL6115-EV not found.", "Error !!!");
        hPCL6115.PCL6115EV_stop = true;
        Close();
      }
      // InitPCL6115STK only acts while the flag is still false, so it must run before the flag is
      // set true, which then holds off reads and register writes until Sample Execute clears it.
      hPCL6115.InitPCL6115STK();
      hPCL6115.PCL6115EV_stop = true;
      this.Left = (Screen.PrimaryScreen.Bounds.Width  - this.Width )/2;
      this.Top  = (Screen.PrimaryScreen.Bounds.Height - this.Height)/2;
    }

    private void Form1_FormClosing(object sender, FormClosingEventArgs e)
    {
    	if(hPCL6115.PCL6115EV_stop != true){		// doing sample program
    		e.Cancel  = true;		//don't terminate this program
    		return;
    	}else{
	      hPCL6115.Close();		// close port
    	}
    }
    
    private void SampleExe_Click(object sender, EventArgs e)
    {
      hPCL6115.PCL6115EV_stop = false;
      this.Focus();
      if ( hSample.main(hPCL6115) == 0 ) {
        MessageBox.Show("Sample operation end.", "message");
      } else {
        MessageBox.Show("Sample operation interrupted.", "message");
      }
    }

    private void bt_stop_Click(object sender, EventArgs e)
    {
      hPCL6115.PCL6115EV_stop = true;
    }

    private void bt_exit_Click(object sender, EventArgs e)
    {
      Close();
    }

  }
}
