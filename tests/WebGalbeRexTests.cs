/*
 * Checks the control against this machine and a Mono WinForms host. GetUserMacAddress must give
 * the MAC of a real local interface, and clicking the button must show that same MAC in a message
 * box. IObjectSafety must report the supported and enabled options for five interface IDs and
 * refuse any other ID.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace GALBEREX.Tests
{
    public class WebGalbeRexTests
    {
        private const int S_OK = 0;
        private const int E_FAIL = unchecked((int)0x80004005);
        private const int E_NOINTERFACE = unchecked((int)0x80004002);

        [Fact]
        public void GetUserMacAddressGivesThisMachinesMac()
        {
            string mac = new WebGalbeRex().GetUserMacAddress();

            // The expected format is six uppercase hex pairs joined by colons, for example
            // 00:1A:2B:3C:4D:5E. The colons are stripped because PhysicalAddress.ToString gives
            // bare hex digits, for example 001A2B3C4D5E.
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
                // The box is found by type name and its text is read from the private field
                // msgbox_text. Both are Mono internals, so this test depends on Mono's WinForms.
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

        [Theory]
        [InlineData("{00020400-0000-0000-C000-000000000046}", 1)]
        [InlineData("{a6ef9860-c720-11d0-9337-00a0c90dcaa9}", 1)]
        [InlineData("{0000010A-0000-0000-C000-000000000046}", 2)]
        [InlineData("{00000109-0000-0000-C000-000000000046}", 2)]
        [InlineData("{37D84F60-42CB-11CE-8135-00AA004BB851}", 2)]
        public void SafetyOptionsAreAnsweredForScriptingAndInitialising(string iid, int option)
        {
            var control = new WebGalbeRex();
            Guid riid = new Guid(iid);
            int supported = 0, enabled = 0;

            Assert.Equal(S_OK, control.GetInterfaceSafetyOptions(ref riid, ref supported, ref enabled));
            // A value of 3 means both bits are supported, while enabled gives only the single
            // option tied to this ID. For example, the first ID reports 1.
            Assert.Equal(3, supported);
            Assert.Equal(option, enabled);
            Assert.Equal(S_OK, control.SetInterfaceSafetyOptions(ref riid, option, option));
            // Asking to enable both options at once fails, even for an ID that accepts one of
            // them.
            Assert.Equal(E_FAIL, control.SetInterfaceSafetyOptions(ref riid, 3, 3));
        }

        [Fact]
        public void SafetyOptionsRefuseAnotherInterface()
        {
            var control = new WebGalbeRex();
            // This ID is not one of the five accepted ones, so both Get and Set must answer
            // E_NOINTERFACE.
            Guid riid = new Guid("{00000000-0000-0000-C000-000000000046}");
            int supported = 0, enabled = 0;

            Assert.Equal(E_NOINTERFACE, control.GetInterfaceSafetyOptions(ref riid, ref supported, ref enabled));
            Assert.Equal(E_NOINTERFACE, control.SetInterfaceSafetyOptions(ref riid, 1, 1));
        }
    }
}
