// Part of the stand-in for the back-end server: the server's addresses and what it sees of the caller (GetUrl, Info).
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;

namespace TalreVio.Server
{
    public static partial class Modes
    {
        // type -> an address: "" is the web part's base (ending in '/', where Handler/ is served);
        // other types are rows of Mobile_Url, a relative Url being taken from that base.
        public static object GetUrl(Call c)
        {
            string type = c["type"] ?? string.Empty;
            Row row = c.Db.First("SELECT Url FROM Mobile_Url WHERE Type=@0", type);
            string url = row?.Text("Url") ?? string.Empty;
            return url.Contains("://") ? url : c.BaseUrl + url;
        }

        // type=IP -> the caller's address; type=MAC_ADDRESS -> the hardware address behind it, if known here.
        public static object Info(Call c)
        {
            switch ((c["type"] ?? string.Empty).ToUpperInvariant())
            {
                case "IP":
                    return c.RemoteIp ?? string.Empty;
                case "MAC_ADDRESS":
                    return Mac(c.RemoteIp);
                default:
                    return string.Empty;
            }
        }

        // A local address -> its interface; else the neighbour table.
        static string Mac(string ip)
        {
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.GetIPProperties().UnicastAddresses.Any(a => a.Address.ToString() == ip))
                {
                    return string.Join(":", nic.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("x2")).DefaultIfEmpty("00:00:00:00:00:00"));
                }
            }
            if (File.Exists("/proc/net/arp"))
            {
                foreach (string line in File.ReadAllLines("/proc/net/arp").Skip(1))
                {
                    string[] cols = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (cols.Length > 3 && cols[0] == ip) return cols[3];
                }
            }
            return string.Empty;
        }
    }
}
