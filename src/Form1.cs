/*
 * Runs a Windows Forms chat panel that accepts one TCP client on the loopback address, at the port
 * typed into textBox1. button1 starts the listener and a background thread that accepts the
 * client, reads lines from it and passes each to ekranabas. ekranabas appends the line to
 * richTextBox1 on the UI thread. button2 writes "nick : text" lines to the shared stream ag, and
 * button3 closes that stream and stops the listener. The reader thread sets ag when a client
 * connects and clears it when reading ends, and button2 sends only while ag is set.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.IO;

namespace PelteNex
{
    public class Form1 : Form
    {
        Thread t;
        IPAddress ipadresimiz;
        TcpListener dinle;
        Socket soket;
        NetworkStream ag;
        StreamReader oku;
        StreamWriter yaz;
        TextBox textBox1;
        Button button1;
        Button button2;
        RichTextBox richTextBox1;
        Button button3;
        TextBox textBox2;
        PictureBox pictureBox1;
        TextBox textBox3;

        public delegate void ricdegis(string text);
        /// <summary>
        /// Runs on the background thread and accepts just one socket; if the listener is stopped
        /// while AcceptSocket is blocking, the exception ends the thread with nothing shown.
        /// </summary>
        public void okumayabasla()
        {
            try
            {
                soket = dinle.AcceptSocket();
            }
            catch
            {
                return;
            }
            // Passing true lets the stream own the socket, so closing the stream or the reader
            // also closes the socket.
            ag = new NetworkStream(soket, true);
            oku = new StreamReader(ag);
            while (true)
            {
                string message;
                try
                {
                    message = oku.ReadLine();
                    // ReadLine returns null once the peer closes its side, which ends the loop.
                    if (message == null)
                        break;
                    ekranabas(message);
                }
                catch
                {
                    break;
                }

            }
            oku.Close();
            // Clearing ag makes button2 ignore sends after the client has left.
            ag = null;
        }

        public void ekranabas(string s)
        {
            // On the reader thread InvokeRequired is true, so the method calls itself again
            // through Invoke and blocks until the UI thread has appended the line.
            if (this.InvokeRequired)
            {
                ricdegis method=new ricdegis(ekranabas);
                this.Invoke(method, new object[]{ s });
            }
            else
            {
                if (s == null) { s = ""; }
                richTextBox1.AppendText(s + "\n");
            }
        }
        void dinlemeye_basla()
        {
            ipadresimiz = IPAddress.Parse("127.0.0.1");
            // A non-numeric port makes Convert.ToInt32 throw, and button1_Click then shows the
            // message and leaves the controls unchanged.
            dinle = new TcpListener(ipadresimiz, Convert.ToInt32(textBox1.Text));
            dinle.Start();

            t = new Thread(new ThreadStart(okumayabasla));
            t.IsBackground = true;
            t.Start();
            richTextBox1.AppendText(DateTime.Now.ToString() + " Dinleme baslatildi...\n");
        }

        private IContainer components = null;

        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {

        }

        private void button1_Click(object sender, EventArgs e)
        {
            try
            {
                dinlemeye_basla();
            }
            catch (Exception ex)
            {
                richTextBox1.AppendText(ex.Message + "\n");
                return;
            }
            button1.Enabled = false;
            textBox3.Enabled = false;
            textBox1.Enabled = false;
            richTextBox1.Enabled = true;
            textBox2.Enabled = true;
            button2.Enabled = true;
        }

        private void button2_Click(object sender, EventArgs e)
        {
            if (textBox2.Text == "" || ag == null)
                return;
            // A new writer wraps the same stream on each send, and Flush sends the line at once.
            yaz = new StreamWriter(ag);
            yaz.WriteLine(textBox3.Text + " : " + textBox2.Text);
            yaz.Flush();
            richTextBox1.AppendText(textBox3.Text + " : " + textBox2.Text + "\n");
            textBox2.Text = "";
        }

        private void button3_Click(object sender, EventArgs e)
        {
            // Closing ag also closes the socket, which ends the reading loop; stopping dinle
            // releases an AcceptSocket call that is still waiting.
            if (ag != null)
                ag.Close();
            ag = null;
            if (dinle != null)
                dinle.Stop();
            button1.Enabled = true;
            textBox3.Enabled = true;
            textBox1.Enabled = true;
            richTextBox1.Enabled = false;
            textBox2.Enabled = false;
            button2.Enabled = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Form1));
            textBox1 = new TextBox();
            button1 = new Button();
            button2 = new Button();
            richTextBox1 = new RichTextBox();
            button3 = new Button();
            textBox2 = new TextBox();
            pictureBox1 = new PictureBox();
            textBox3 = new TextBox();
            ((ISupportInitialize)pictureBox1).BeginInit();
            this.SuspendLayout();

            textBox1.Location = new Point(11, 173);
            textBox1.Name = "textBox1";
            textBox1.Size = new Size(71, 26);
            textBox1.TabIndex = 0;
            textBox1.Text = "18192";

            button1.FlatStyle = FlatStyle.Flat;
            button1.Location = new Point(11, 205);
            button1.Name = "button1";
            button1.Size = new Size(131, 26);
            button1.TabIndex = 1;
            button1.Text = "Oluştur";
            button1.UseVisualStyleBackColor = true;
            button1.Click += new EventHandler(button1_Click);

            button2.Enabled = false;
            button2.FlatStyle = FlatStyle.Flat;
            button2.Location = new Point(322, 518);
            button2.Name = "button2";
            button2.Size = new Size(131, 26);
            button2.TabIndex = 2;
            button2.Text = "Gönder";
            button2.UseVisualStyleBackColor = true;
            button2.Click += new EventHandler(button2_Click);

            richTextBox1.Enabled = false;
            richTextBox1.Location = new Point(12, 237);
            richTextBox1.Name = "richTextBox1";
            richTextBox1.Size = new Size(440, 276);
            richTextBox1.TabIndex = 3;
            richTextBox1.Text = "";

            button3.FlatStyle = FlatStyle.Flat;
            button3.Location = new Point(329, 205);
            button3.Name = "button3";
            button3.Size = new Size(124, 26);
            button3.TabIndex = 4;
            button3.Text = "Kapat";
            button3.UseVisualStyleBackColor = true;
            button3.Click += new EventHandler(button3_Click);

            textBox2.Enabled = false;
            textBox2.Location = new Point(11, 519);
            textBox2.Name = "textBox2";
            textBox2.Size = new Size(303, 26);
            textBox2.TabIndex = 5;

            pictureBox1.Image = Properties.Resources.index;
            pictureBox1.Location = new Point(11, 12);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(441, 155);
            pictureBox1.SizeMode = PictureBoxSizeMode.CenterImage;
            pictureBox1.TabIndex = 6;
            pictureBox1.TabStop = false;

            textBox3.Font = new Font("Verdana", 11.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(162)));
            textBox3.Location = new Point(88, 173);
            textBox3.Name = "textBox3";
            textBox3.Size = new Size(365, 26);
            textBox3.TabIndex = 14;
            textBox3.Text = "Nick";

            this.AcceptButton = button2;
            this.AutoScaleDimensions = new SizeF(9F, 18F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.ButtonHighlight;
            this.ClientSize = new Size(465, 558);
            this.Controls.Add(textBox3);
            this.Controls.Add(pictureBox1);
            this.Controls.Add(textBox2);
            this.Controls.Add(button3);
            this.Controls.Add(richTextBox1);
            this.Controls.Add(button2);
            this.Controls.Add(button1);
            this.Controls.Add(textBox1);
            this.Font = new Font("Verdana", 11.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(162)));
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new Padding(4);
            this.Name = "Form1";
            this.Text = "Oda Admin Paneli";
            ((ISupportInitialize)pictureBox1).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
