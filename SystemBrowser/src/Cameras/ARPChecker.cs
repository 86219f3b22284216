/*
 * Collects the IPv4 addresses present on one interface's subnet by driving a hidden cmd.exe. It
 * clears the ARP cache, pings the subnet's broadcast address once, then parses the "arp -a" output
 * line by line in Cmd_DataReceived. All state is static and shared between GetARPEntriesFor and
 * the output handler, so ResetMember must run before each query. The returned list is the same
 * object the handler filled.
 */
using System.Collections.Generic;
using System.Net;
using System.Diagnostics;
using System.Text.RegularExpressions;
using SystemBrowser.SysInfo;

namespace SystemBrowser.Cameras
{
    public static class ARPChecker
    {
        /// <summary>
        /// Result list; the interface's own address goes in first, so callers treat it as taken.
        /// </summary>
        private static List<IPAddress> _foundIPs = new List<IPAddress>();
        /// <summary>
        /// True while output lines belong to the ARP table section of the interface being queried.
        /// </summary>
        private static bool _checkMessage = false;
        private static IPAddressAndMask _ip = null;
        private static IPAddress _broadcast = null;

        public static List<IPAddress> GetARPEntriesFor(IPAddressAndMask ipOfInterface)
        {
            ResetMember();

            _ip = ipOfInterface;
            _broadcast = BroadcastAddress(_ip.Address, _ip.SubnetMask);

            _foundIPs.Add(_ip.Address);

            var start = new ProcessStartInfo
            {
                FileName = @"C:\Windows\System32\cmd.exe",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            var cmd = new Process()
            {
                StartInfo = start
            };

            cmd.ErrorDataReceived += Cmd_Error;
            cmd.OutputDataReceived += Cmd_DataReceived;
            cmd.EnableRaisingEvents = true;
            cmd.Start();
            cmd.BeginOutputReadLine();
            cmd.BeginErrorReadLine();

            // The cache is emptied first, so the listing that follows holds only entries learned
            // after the ping.
            cmd.StandardInput.WriteLine("netsh interface ip delete arpcache");

            cmd.StandardInput.WriteLine("ping -n 1 " + _broadcast.ToString());

            cmd.StandardInput.WriteLine("arp -a");
            cmd.StandardInput.WriteLine("exit");
            // With asynchronous reads, WaitForExit without a timeout also waits until redirected
            // output has been handled, so _foundIPs is complete when it is returned.
            cmd.WaitForExit();

            return _foundIPs;
        }

        private static void ResetMember()
        {
            _foundIPs = new List<IPAddress>();
            _checkMessage = false;
            _ip = null;
            _broadcast = null;
        }

        private static IPAddress BroadcastAddress(this IPAddress ip, IPAddress subnetMask)
        {
            byte[] inverseMask = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                inverseMask[i] = (byte)~subnetMask.GetAddressBytes()[i];
            }

            byte[] res = new byte[4];
            for(int i = 0; i < 4; i++)
            {
                res[i] = (byte)(inverseMask[i] | ip.GetAddressBytes()[i]);
            }

            return new IPAddress(res);
        }

        private static void Cmd_DataReceived(object sender, DataReceivedEventArgs e)
        {
            if(e == null || e.Data == null)
                return;

            if (_checkMessage)
            {
                // A line not indented with a space ends the section, and it returns before the
                // address check below.
                if (!e.Data.StartsWith(" "))
                {
                    _checkMessage = false;
                    return;
                }

                var split = e.Data.Split(new[] { " " }, System.StringSplitOptions.RemoveEmptyEntries);
                if(Regex.IsMatch(split[0], @"^\d+"))
                {
                    var bytesOfIP = new byte[4];
                    int n = 0;
                    foreach (var cell in split[0].Split('.')) { bytesOfIP[n++] = byte.Parse(cell); }
                    _foundIPs.Add(new IPAddress(bytesOfIP));
                }
            }

            // Any line containing the interface's address text, such as that interface's table
            // header, starts collection from the next line.
            if (e.Data.Contains(_ip.Address.ToString()))
            {
                _checkMessage = true;
            }
        }

        private static void Cmd_Error(object sender, DataReceivedEventArgs e)
        {

        }
    }
}
