using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using GALBEREX;
using Xunit;

namespace GALBEREX.Tests
{
    public class WebGalbeRexTests
    {
        [Fact]
        public void GetUserMacAddressGivesThisMachinesMac()
        {
            string mac = new WebGalbeRex().GetUserMacAddress();

            Assert.Matches(new Regex("^[0-9A-F]{2}(:[0-9A-F]{2}){5}$"), mac);
            Assert.Contains(mac.Replace(":", ""),
                NetworkInterface.GetAllNetworkInterfaces().Select(n => n.GetPhysicalAddress().ToString()));
        }

        [Fact]
        public void ClickingTheButtonShowsTheMacInAMessageBox()
        {
            var control = new WebGalbeRex();
            var form = new Form();
            form.Controls.Add(control);
            form.Show();
            string shown = null;
            // Under Mono the timer ticks inside the message box's modal loop; it reads the box's text and closes it.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                if (box == null)
                    return;
                timer.Stop();
                shown = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                box.Close();
            };
            timer.Start();

            ((Button)control.Controls["btnmac"]).PerformClick();

            timer.Dispose();
            form.Close();
            Assert.Equal("本机MAC:" + control.GetUserMacAddress(), shown);
        }
    }
}
