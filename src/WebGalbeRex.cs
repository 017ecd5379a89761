/*
 * Windows Forms user control exposed to COM, with a button that shows the local machine's MAC
 * address, and an IObjectSafety implementation so a host such as Internet Explorer can query and
 * set its script and initialization safety. Clicking the button calls GetUserMacAddress, which
 * resolves the host's IPv4 address through DNS and then scans WMI network adapter configurations
 * for an IP-enabled adapter that carries that address. The host calls the ref Guid safety methods
 * through the interface. Both methods compare the requested interface ID against uppercase braced
 * IID strings and answer from two safety flags, which are set to true and never changed in this
 * class.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Management;

// 此版本兼容IE，可以设置运行时安全状态
// 每个注册到系统的ocx必须有唯一的GUID值
namespace GALBEREX
{
    [Guid("59790939-BECB-45C5-9D42-6F84E82DA49C")]
    public class WebGalbeRex : UserControl, IObjectSafety
    {
        /// <summary>
        /// Stored as uppercase, brace-wrapped strings because both safety methods format riid with
        /// ToString("B") and ToUpperInvariant before switching, so a lowercase or brace-less
        /// constant would never match.
        /// </summary>
        private const string _IID_IDispatch = "{00020400-0000-0000-C000-000000000046}";
        private const string _IID_IDispatchEx = "{A6EF9860-C720-11D0-9337-00A0C90DCAA9}";
        private const string _IID_IPersistStorage = "{0000010A-0000-0000-C000-000000000046}";
        private const string _IID_IPersistStream = "{00000109-0000-0000-C000-000000000046}";
        private const string _IID_IPersistPropertyBag = "{37D84F60-42CB-11CE-8135-00AA004BB851}";

        /// <summary>
        /// Bit flags meant to be combined with OR; together they give 1 | 2 = 3.
        /// </summary>
        private const int INTERFACESAFE_FOR_UNTRUSTED_CALLER = 0x00000001;
        private const int INTERFACESAFE_FOR_UNTRUSTED_DATA = 0x00000002;

        private const int S_OK = 0;
        /// <summary>
        /// unchecked is needed because 0x80004005 exceeds int.MaxValue; the cast keeps the HRESULT
        /// bit pattern as a negative int.
        /// </summary>
        private const int E_FAIL = unchecked((int)0x80004005);
        private const int E_NOINTERFACE = unchecked((int)0x80004002);

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnmac;

        public string Register = "1.2";

        //脚本访问
        private bool _fSafeForScripting = true;
        //指定该组件是否可从任意安全区域加载和初始化。
        private bool _fSafeForInitializing = true;
        public WebGalbeRex()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 获取本机的MAC地址
        /// </summary>
        /// <returns></returns>
        public string GetUserMacAddress()
        {
            // The IP step can return an empty string, which no adapter address equals, so the
            // result then falls back to "Error".
            return GetUserMacAddress(GetUserCurrentIPAddress());
        }

        /// <summary>
        /// 获取本机IP地址
        /// </summary>
        /// <returns></returns>
        private string GetUserCurrentIPAddress()
        {
            string hostName = Dns.GetHostName();
            string ip = "";
            // GetHostEntry on the local host name lists the addresses DNS resolves for this
            // machine.
            IPHostEntry hostEntry = Dns.GetHostEntry(hostName);
            // ip is overwritten on each match, so with several IPv4 addresses the last one in
            // AddressList wins; with none, the empty string is returned.
            for (int i = 0; i < hostEntry.AddressList.Length; i++)
            {

                //IPv4Address
                if (!hostEntry.AddressList[i].IsIPv6LinkLocal && hostEntry.AddressList[i].AddressFamily.ToString() == "InterNetwork")
                {

                    ip = hostEntry.AddressList[i].ToString();

                }

            }
            return ip;
        }

        /// <summary>
        /// 根据ip地址获取本机的MAC地址
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <returns></returns>
        private string GetUserMacAddress(string ipAddress)
        {
            // "Error" stays the result unless an IP-enabled adapter lists ipAddress among its
            // addresses.
            string result = "Error";

            //创建一个ManagementClass对象，并通过指定“Win32_NetworkAdapterConfiguration”for ManagementClass来获取网络属性
            using (ManagementClass MC = new ManagementClass("Win32_NetworkAdapterConfiguration"))
            //创建ManagementObjectCollection对象，通过GetInstances可以获取"Win32_NetworkAdapterConfiguration"的实例集合
            using (ManagementObjectCollection MOC = MC.GetInstances())
            {
                //遍历ManagementBaseObject得到指定ip的MAC
                foreach (ManagementObject MO in MOC)
                {
                    using (MO)
                    {
                        // IPEnabled is compared as text, so only a value whose string form is
                        // "True" passes.
                        if (MO["IPEnabled"].ToString() == "True")
                        {
                            String[] addresses = (String[])(MO.Properties["IpAddress"].Value);
                            foreach (String address in addresses)
                            {
                                if (address == ipAddress)
                                {
                                    result = MO["MacAddress"].ToString();
                                    // break leaves only the address loop; the adapter loop
                                    // continues, so a later adapter with the same address would
                                    // replace the result.
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        private void btnmac_Click(object sender, EventArgs e)
        {
            // Shows whatever GetUserMacAddress returns, including the "Error" fallback.
            MessageBox.Show("本机MAC:" + GetUserMacAddress());
        }

        protected override void Dispose(bool disposing)
        {
            // components is disposed only on the explicit path and only when it was created;
            // base.Dispose then disposes the child controls, including the button.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places the 93x35 button at (3,3) inside the 104x45 control and wires its Click to
        /// btnmac_Click.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnmac = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnmac
            // 
            this.btnmac.BackColor = System.Drawing.Color.Aqua;
            this.btnmac.Location = new System.Drawing.Point(3, 3);
            this.btnmac.Name = "btnmac";
            this.btnmac.Size = new System.Drawing.Size(93, 35);
            this.btnmac.TabIndex = 5;
            this.btnmac.Text = "获取MAC";
            this.btnmac.UseVisualStyleBackColor = false;
            this.btnmac.Click += new System.EventHandler(this.btnmac_Click);
            // 
            // WebGalbeRex
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.btnmac);
            this.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.Name = "WebGalbeRex";
            this.Size = new System.Drawing.Size(104, 45);
            this.ResumeLayout(false);
        }

        #region IObjectSafety 成员

        /// <summary>
        /// This int-riid overload does not match the interface's ref Guid signature, so it is an
        /// ordinary public method; it ignores riid and reports caller safety as supported and data
        /// safety as enabled.
        /// </summary>
        public void GetInterfaceSafetyOptions(int riid,out int pdwSupportedOptions,out int pdwEnabledOptions)
        {
            pdwSupportedOptions = INTERFACESAFE_FOR_UNTRUSTED_CALLER;
            pdwEnabledOptions = INTERFACESAFE_FOR_UNTRUSTED_DATA;
        }

        public void SetInterfaceSafetyOptions(int riid,int dwOptionsSetMask,int dwEnabledOptions)
        {
        }

        /// <summary>
        /// Example: the IDispatch riid formats to "{00020400-0000-0000-C000-000000000046}", matches
        /// the first case, and returns S_OK with enabled options 1.
        /// </summary>
        public int GetInterfaceSafetyOptions(ref Guid riid, ref int pdwSupportedOptions, ref int pdwEnabledOptions)
        {
            // 初始化返回值
            int retVal = E_FAIL;

            string iid_name = riid.ToString("B").ToUpperInvariant();

            // Set before the switch, so even the E_NOINTERFACE path reports 3 as supported, while
            // pdwEnabledOptions is left as the caller passed it.
            pdwSupportedOptions = INTERFACESAFE_FOR_UNTRUSTED_CALLER | INTERFACESAFE_FOR_UNTRUSTED_DATA;

            // 判断接口
            switch (iid_name)
            {
                case _IID_IDispatch:
                case _IID_IDispatchEx:
                    //脚本
                    retVal = S_OK;
                    // Cleared first so the result is 0 whenever _fSafeForScripting is false.
                    pdwEnabledOptions = 0;
                    if (_fSafeForScripting == true)
                        pdwEnabledOptions = INTERFACESAFE_FOR_UNTRUSTED_CALLER;
                    break;
                case _IID_IPersistStorage:
                case _IID_IPersistStream:
                case _IID_IPersistPropertyBag:
                    //初始化，初始化它是为了加载html来
                    retVal = S_OK;
                    // Cleared first so the result is 0 whenever _fSafeForInitializing is false.
                    pdwEnabledOptions = 0;
                    if (_fSafeForInitializing == true)
                        pdwEnabledOptions = INTERFACESAFE_FOR_UNTRUSTED_DATA;
                    break;
                default:
                    // Unknown interface IDs get E_NOINTERFACE instead of the initial E_FAIL.
                    retVal = E_NOINTERFACE;
                    break;
            }

            return retVal;
        }

        public int SetInterfaceSafetyOptions(ref Guid riid, int dwOptionSetMask, int dwEnabledOptions)
        {
            // 初始化返回值
            int retVal = E_FAIL;

            string iid_name = riid.ToString("B").ToUpperInvariant();

            //判断接口
            switch (iid_name)
            {
                case _IID_IDispatch:
                case _IID_IDispatchEx:
                    // Only the bits the mask selects are checked, and they must equal exactly the
                    // caller bit: mask 1 with enabled 1 gives 1 and S_OK, while mask 3 with
                    // enabled 3 gives 3 and leaves E_FAIL. Nothing is stored.
                    if (((dwEnabledOptions & dwOptionSetMask) == INTERFACESAFE_FOR_UNTRUSTED_CALLER) && _fSafeForScripting == true)
                        retVal = S_OK;
                    break;
                case _IID_IPersistStorage:
                case _IID_IPersistStream:
                case _IID_IPersistPropertyBag:
                    // Same test against the data bit: mask 2 with enabled 2 passes, while asking
                    // for caller safety on a persistence interface fails.
                    if (((dwEnabledOptions & dwOptionSetMask) == INTERFACESAFE_FOR_UNTRUSTED_DATA) && _fSafeForInitializing == true)
                        retVal = S_OK;
                    break;
                default:
                    // Any other interface ID gets E_NOINTERFACE here as well.
                    retVal = E_NOINTERFACE;
                    break;
            }

            return retVal;
        }

        #endregion

    }

    #region Com interfaces
    /// <summary>
    /// 定义COM接口IObjectSafety，它定义了两个方法：GetInterfaceSafetyOptions和SetInterfaceSafetyOptions。
    /// </summary>
    [ComImport, GuidAttribute("CB5BDC81-93C1-11CF-8F20-00805F2CD064"),
    InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    interface IObjectSafety
    {
        /// <summary>
        /// 获取接口支持IObjectSafety的安全选项。
        /// </summary>
        /// <param name="riid">类的唯一标识</param>
        /// <param name="pdwSupportedOptions">支持的安全选项</param>
        /// <param name="pdwEnabledOptions">使用的安全选项</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetInterfaceSafetyOptions(
            ref Guid riid, 
            [MarshalAs(UnmanagedType.U4)]ref int pdwSupportedOptions,
            [MarshalAs(UnmanagedType.U4)]ref int pdwEnabledOptions);

        /// <summary>
        /// 设置接口支持IObjectSafety安全选项。
        /// </summary>
        /// <param name="riid">类的唯一标识</param>
        /// <param name="dwOptionSetMask">标志设置为支持的安全选项</param>
        /// <param name="dwEnabledOptions">使用的安全选项</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetInterfaceSafetyOptions(
            ref Guid riid, 
            [MarshalAs(UnmanagedType.U4)]int dwOptionSetMask,
            [MarshalAs(UnmanagedType.U4)]int dwEnabledOptions);
    }
    #endregion
}
