/*
 * Drives Form1 through its controls by name, clicking buttons with PerformClick and connecting
 * real TcpClient sockets to the port typed into textBox1. Open shows a form, sets port and nick,
 * and clicks button1 so the form is listening before a test connects; each test uses its own port
 * so listeners don't collide. WaitFor pumps Application.DoEvents while polling, so log updates
 * that depend on the message loop can appear. The tests cover the startup state, listening,
 * sending with button2 and closing with button3.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace PelteNex.Tests
{
    public class Form1Tests
    {
        [Fact]
        public void StartShowsPictureDefaultsAndLockedChatThatABadPortKeepsLocked()
        {
            using (var form = new Form1())
            {
                form.Show();
                Assert.Equal(new Size(441, 155), ((PictureBox)form.Controls["pictureBox1"]).Image.Size);
                Assert.Equal("18192", form.Controls["textBox1"].Text);
                Assert.Equal("Nick", form.Controls["textBox3"].Text);
                Assert.False(form.Controls["textBox2"].Enabled);
                Assert.False(form.Controls["button2"].Enabled);
                // A non-numeric port must leave the form unstarted, with textBox1 still editable
                // and button2 still disabled.
                form.Controls["textBox1"].Text = "port";
                Click(form, "button1");
                Assert.True(form.Controls["textBox1"].Enabled);
                Assert.False(form.Controls["button2"].Enabled);
            }
        }

        [Fact]
        public void CreateListensLocksPortAndNickAndLogsClientLines()
        {
            using (var form = Open(18301))
            using (var client = new TcpClient("127.0.0.1", 18301))
            {
                var log = form.Controls["richTextBox1"];
                Click(form, "button1");
                Assert.EndsWith(" Dinleme baslatildi...\n", log.Text);
                Assert.False(form.Controls["textBox1"].Enabled);
                Assert.False(form.Controls["textBox3"].Enabled);
                // Two lines sent in one write must each reach the log, in order, after the
                // listening message.
                Send(client, "bir\niki\n");
                WaitFor(() => log.Text.EndsWith("Dinleme baslatildi...\nbir\niki\n"));
            }
        }

        [Fact]
        public void SendWritesNickAndTextToClientAndLogAndSkipsEmptyBox()
        {
            using (var form = Open(18302))
            using (var client = new TcpClient("127.0.0.1", 18302))
            {
                var log = form.Controls["richTextBox1"];
                var box = form.Controls["textBox2"];
                Send(client, "selam\n");
                WaitFor(() => log.Text.EndsWith("selam\n"));
                // This click comes while the box is empty and must send nothing; otherwise the
                // ReadLine below would return that message instead of the later one.
                Click(form, "button2");
                box.Text = "merhaba";
                Click(form, "button2");
                // Bounds the blocking ReadLine so a missing reply fails the test instead of
                // hanging it.
                client.ReceiveTimeout = 10000;
                Assert.Equal("Ali : merhaba", new StreamReader(client.GetStream()).ReadLine());
                Assert.EndsWith("selam\nAli : merhaba\n", log.Text);
                Assert.Equal("", box.Text);
                client.Close();
                // Gives the form time to notice the closed connection before the next send, which
                // must then leave the text in the box.
                Thread.Sleep(300);
                box.Text = "gitti";
                Click(form, "button2");
                Assert.Equal("gitti", box.Text);
            }
        }

        [Fact]
        public void CloseDisconnectsClientUnlocksAndLetsTheRoomOpenAgain()
        {
            using (var form = Open(18303))
            {
                var log = form.Controls["richTextBox1"];
                using (var client = new TcpClient("127.0.0.1", 18303))
                {
                    Send(client, "selam\n");
                    WaitFor(() => log.Text.EndsWith("selam\n"));
                    Click(form, "button3");
                    client.ReceiveTimeout = 10000;
                    // A Read that returns 0 means the server closed the connection.
                    Assert.Equal(0, client.GetStream().Read(new byte[1], 0, 1));
                }
                Assert.True(form.Controls["textBox1"].Enabled);
                Assert.True(form.Controls["textBox3"].Enabled);
                Assert.False(log.Enabled);
                Assert.False(form.Controls["textBox2"].Enabled);
                Assert.False(form.Controls["button2"].Enabled);
                // After reopening with no client connected, a send must leave the box untouched,
                // and a new client on the same port must still be logged.
                Click(form, "button1");
                form.Controls["textBox2"].Text = "kimse yok";
                Click(form, "button2");
                Assert.Equal("kimse yok", form.Controls["textBox2"].Text);
                using (var client = new TcpClient("127.0.0.1", 18303))
                {
                    Send(client, "tekrar\n");
                    WaitFor(() => log.Text.EndsWith("tekrar\n"));
                }
            }
        }

        [Fact]
        public void CloseBeforeAnyClientKeepsTheProgramAndLetsTheRoomOpenAgain()
        {
            // Captures any unhandled exception raised in the AppDomain, including one on another
            // thread, while a listener with no client is closed.
            object crash = null;
            UnhandledExceptionEventHandler seen = (sender, e) => crash = e.ExceptionObject;
            AppDomain.CurrentDomain.UnhandledException += seen;
            using (var form = Open(18304))
            {
                Click(form, "button3");
                // Waits so that a failure on another thread has time to surface before the handler
                // is removed.
                Thread.Sleep(300);
                AppDomain.CurrentDomain.UnhandledException -= seen;
                Assert.Null(crash);
                // The port must be reusable, so button1 starts listening again and locks textBox1.
                Click(form, "button1");
                Assert.False(form.Controls["textBox1"].Enabled);
            }
        }

        /// <summary>
        /// Returns a shown, listening form with nick Ali; the caller must dispose it.
        /// </summary>
        static Form1 Open(int port)
        {
            var form = new Form1();
            form.Show();
            form.Controls["textBox1"].Text = port.ToString();
            form.Controls["textBox3"].Text = "Ali";
            Click(form, "button1");
            return form;
        }

        /// <summary>
        /// PerformClick does nothing for a disabled button, so clicks on locked buttons are no-ops.
        /// </summary>
        static void Click(Form form, string name) => ((Button)form.Controls[name]).PerformClick();

        static void Send(TcpClient client, string lines)
        {
            // Writes raw UTF-8 bytes with no framing, so only the newlines separate lines.
            var bytes = System.Text.Encoding.UTF8.GetBytes(lines);
            client.GetStream().Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Polls every 10 ms for up to 10 seconds and pumps the UI queue between checks; at the
        /// deadline it fails with "timed out".
        /// </summary>
        static void WaitFor(Func<bool> condition)
        {
            var deadline = DateTime.Now.AddSeconds(10);
            while (!condition())
            {
                Assert.True(DateTime.Now < deadline, "timed out");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }
}
