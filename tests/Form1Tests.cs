using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace PelteNex.Tests
{
    public class Form1Tests
    {
        [Fact]
        public void StartShowsPictureDefaultsAndLockedChat()
        {
            using (var form = new Form1())
            {
                form.Show();
                Assert.Equal(new Size(441, 155), ((PictureBox)form.Controls["pictureBox1"]).Image.Size);
                Assert.Equal("18192", form.Controls["textBox1"].Text);
                Assert.Equal("Nick", form.Controls["textBox3"].Text);
                Assert.False(form.Controls["textBox2"].Enabled);
                Assert.False(form.Controls["button2"].Enabled);
            }
        }
    }
}
