namespace PCL6115_EV2S
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing )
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
            this.SampleExe = new System.Windows.Forms.Button();
            this.bt_stop = new System.Windows.Forms.Button();
            this.bt_exit = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // SampleExe
            // 
            this.SampleExe.Location = new System.Drawing.Point(10, 8);
            this.SampleExe.Name = "SampleExe";
            this.SampleExe.Size = new System.Drawing.Size(209, 25);
            this.SampleExe.TabIndex = 0;
            this.SampleExe.Text = "Sample Execute";
            this.SampleExe.UseVisualStyleBackColor = true;
            this.SampleExe.Click += new System.EventHandler(this.SampleExe_Click);
            // 
            // bt_stop
            // 
            this.bt_stop.Location = new System.Drawing.Point(53, 39);
            this.bt_stop.Name = "bt_stop";
            this.bt_stop.Size = new System.Drawing.Size(111, 18);
            this.bt_stop.TabIndex = 1;
            this.bt_stop.Text = "STOP";
            this.bt_stop.UseVisualStyleBackColor = true;
            this.bt_stop.Click += new System.EventHandler(this.bt_stop_Click);
            // 
            // bt_exit
            // 
            this.bt_exit.Location = new System.Drawing.Point(65, 90);
            this.bt_exit.Name = "bt_exit";
            this.bt_exit.Size = new System.Drawing.Size(86, 22);
            this.bt_exit.TabIndex = 2;
            this.bt_exit.Text = "exit";
            this.bt_exit.UseVisualStyleBackColor = true;
            this.bt_exit.Click += new System.EventHandler(this.bt_exit_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(228, 124);
            this.Controls.Add(this.bt_exit);
            this.Controls.Add(this.bt_stop);
            this.Controls.Add(this.SampleExe);
            this.Name = "Form1";
            this.Text = "Sample";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button SampleExe;
        private System.Windows.Forms.Button bt_stop;
        private System.Windows.Forms.Button bt_exit;
    }
}
