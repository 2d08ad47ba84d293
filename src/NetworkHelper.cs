/*
 * Computes the IPv4 broadcast address for each IPv4 address on active network interfaces.
 * GetBroadcastList walks the interfaces, turns each address and its mask into a 32-bit number with
 * the local ToUIntValue, sets all host bits, and converts the result back to dotted text with
 * ToStringValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace Garlatix
{
    static public class NetworkHelper
    {
        static public List<string> GetBroadcastList()
        {
            // ローカルアドレス一覧からIPv4アドレスだけ取り出してブロードキャストアドレスを求める
            List<string> broadcastList = new List<string>();
            NetworkInterface[] networks = NetworkInterface.GetAllNetworkInterfaces();
            // Returns null when the system reports no interfaces, but an empty list when
            // interfaces exist and none qualify.
            if ((networks == null) || (networks.Count() <= 0))
            {
                return null;
            }
            else
            {
                foreach (NetworkInterface n in networks)
                {
                    // Down, loopback and tunnel interfaces are skipped; each remaining IPv4
                    // address with a mask yields one entry, so two addresses on one subnet give
                    // duplicate entries.
                    if ((n.OperationalStatus == OperationalStatus.Up) &&
                    (n.NetworkInterfaceType != NetworkInterfaceType.Loopback) &&
                    (n.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                    )
                    {
                        IPInterfaceProperties ip = n.GetIPProperties();
                        foreach (UnicastIPAddressInformation a in ip.UnicastAddresses)
                        {
                            if (a.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                            {
                                System.Console.WriteLine("{0}", a.Address);
                                string ucaddress = a.Address?.ToString();
                                string submask = a.IPv4Mask?.ToString();
                                if(!string.IsNullOrEmpty(ucaddress) && !string.IsNullOrEmpty(submask))
                                {
                                    var ucaddr = ToUIntValue(ucaddress);
                                    UInt32 mask = ToUIntValue(submask);
                                    var broadcastAddress = (ucaddr | (~mask)) & 0xffffffff;
                                    broadcastList.Add(ToStringValue(broadcastAddress));
                                }
                                 
                            }
                        }
                  }
                }
            }

            uint ToUIntValue(string address)
            {
                var tokens = address.Split('.');
                uint ip = 0;
                uint wk = 0;
                for (int i = 0; i <= 3; i++)
                {
                    wk = uint.Parse(tokens[i]);
                    ip = ip << 8;
                    ip += wk;
                }
                return ip;
            }

            // Reverses ToUIntValue by taking the four bytes from most to least significant.
            string ToStringValue(uint address)
            {
                return $"{(address >> 24) & 0x000000ff}." +
                $"{(address >> 16) & 0x000000ff}." +
                $"{(address >> 8) & 0x000000ff}." +
                $"{(address) & 0x000000ff}";
            }
            return broadcastList;
        }
    }
}
