/*
 * Plays the browser's part toward the control. It asks the control's IObjectSafety about two
 * interface IDs and prints the control's Register value and MAC address to the console. It then
 * puts the control on a form and runs the message loop until that form closes.
 */
using System;
using System.Windows.Forms;

// Does Internet Explorer's part as the control's host: the IObjectSafety queries, the page script, the page.
namespace GALBEREX
{
    internal static class Program
    {
        /// <summary>
        /// These are safety option bits, so a value of 3 means both options together.
        /// </summary>
        private const int INTERFACESAFE_FOR_UNTRUSTED_CALLER = 0x00000001;
        private const int INTERFACESAFE_FOR_UNTRUSTED_DATA = 0x00000002;

        /// <summary>
        /// Windows Forms and COM hosting need a single-threaded apartment.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            var control = new WebGalbeRex();
            AskSafety(control, new Guid("{00020400-0000-0000-C000-000000000046}"), INTERFACESAFE_FOR_UNTRUSTED_CALLER);
            AskSafety(control, new Guid("{37D84F60-42CB-11CE-8135-00AA004BB851}"), INTERFACESAFE_FOR_UNTRUSTED_DATA);

            Console.WriteLine("Register: " + control.Register);
            Console.WriteLine("GetUserMacAddress(): " + control.GetUserMacAddress());

            var page = new Form { Text = "WebGalbeRex" };
            page.Controls.Add(control);
            Application.Run(page);
        }

        private static void AskSafety(WebGalbeRex control, Guid riid, int option)
        {
            // The zero start values show whether the call fills them in. The HRESULT is printed in
            // hex, so 0x00000000 is S_OK.
            int supported = 0, enabled = 0;
            int hr = control.GetInterfaceSafetyOptions(ref riid, ref supported, ref enabled);
            Console.WriteLine("GetInterfaceSafetyOptions({0:B}): 0x{1:X8}, supported {2}, enabled {3}", riid, hr, supported, enabled);
            hr = control.SetInterfaceSafetyOptions(ref riid, option, option);
            Console.WriteLine("SetInterfaceSafetyOptions({0:B}, {1}, {1}): 0x{2:X8}", riid, option, hr);
        }
    }
}
