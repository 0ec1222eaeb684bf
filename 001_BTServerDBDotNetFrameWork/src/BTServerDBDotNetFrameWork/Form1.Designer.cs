using System;
using System.Windows.Forms;

namespace BTServerDBDotNetFrameWork
{
    partial class Form1
    {
        private System.Windows.Forms.Button btnTestDb;
        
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
            this.btnTestDb = new System.Windows.Forms.Button();
            this.btnStartStopServer = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnTestDb
            // 
            this.btnTestDb.Font = new System.Drawing.Font("Microsoft Sans Serif", 24F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(222)));
            this.btnTestDb.Location = new System.Drawing.Point(75, 84);
            this.btnTestDb.Name = "btnTestDb";
            this.btnTestDb.Size = new System.Drawing.Size(284, 103);
            this.btnTestDb.TabIndex = 0;
            this.btnTestDb.Text = "Test DB";
            this.btnTestDb.UseVisualStyleBackColor = true;
            this.btnTestDb.Click += new System.EventHandler(this.btnTestDb_Click);
            // 
            // btnStartStopServer
            // 
            this.btnStartStopServer.Font = new System.Drawing.Font("Microsoft Sans Serif", 24F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(222)));
            this.btnStartStopServer.Location = new System.Drawing.Point(75, 216);
            this.btnStartStopServer.Name = "btnStartStopServer";
            this.btnStartStopServer.Size = new System.Drawing.Size(283, 100);
            this.btnStartStopServer.TabIndex = 1;
            this.btnStartStopServer.Text = "Start";
            this.btnStartStopServer.UseVisualStyleBackColor = true;
            this.btnStartStopServer.Click += new System.EventHandler(this.btnStartStopServer_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(438, 450);
            this.Controls.Add(this.btnStartStopServer);
            this.Controls.Add(this.btnTestDb);
            this.Name = "Form1";
            this.Text = "BTServerLib";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form1_FormClosed);
            this.ResumeLayout(false);

        }

        #endregion
        private Button btnStartStopServer;
    }
}
