// Stand-in for Android.Telephony.TelephonyManager (Mono.Android): the phone's identity, stable per data folder.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Android.Telephony
{
    public class TelephonyManager : Java.Lang.Object
    {
        // what Context.GetSystemService(Context.TelephonyService) returns
        public TelephonyManager()
        {
        }

        /// <summary>
        /// Derived from the data folder's seed, so it stays fixed per folder; Android reads it from
        /// the device and throws SecurityException without READ_PHONE_STATE.
        /// </summary>
        public string Imei { get { return Digits(DeviceIdentity.Hash("imei"), 15); } }
        public string DeviceId { get { return Imei; } }
        public string SimSerialNumber { get { return "89" + Digits(DeviceIdentity.Hash("iccid"), 18); } }
        public string SubscriberId { get { return "46692" + Digits(DeviceIdentity.Hash("imsi"), 10); } }
        public string Line1Number { get { return string.Empty; } }
        public string NetworkOperatorName { get { return "Stand-in Telecom"; } }
        public string SimOperatorName { get { return "Stand-in Telecom"; } }

        static string Digits(byte[] hash, int count)
        {
            var sb = new StringBuilder();
            for (int i = 0; sb.Length < count; i++)
            {
                sb.Append(hash[i % hash.Length] % 10);
            }
            return sb.ToString();
        }
    }

    // A random id made once and kept in the device's data folder, so each device keeps its identity.
    static class DeviceIdentity
    {
        static string seedDir, seed;

        internal static string Seed
        {
            get
            {
                var dir = Host.Phone.DataDir;
                lock (typeof(DeviceIdentity))
                {
                    if (seed == null || seedDir != dir)
                    {
                        seedDir = dir;
                        if (string.IsNullOrEmpty(dir))
                        {
                            seed = Environment.MachineName;
                        }
                        else
                        {
                            var file = System.IO.Path.Combine(dir, ".device-id");
                            if (!File.Exists(file))
                            {
                                Directory.CreateDirectory(dir);
                                File.WriteAllText(file, Guid.NewGuid().ToString("N"));
                            }
                            seed = File.ReadAllText(file).Trim();
                        }
                    }
                    return seed;
                }
            }
        }

        internal static byte[] Hash(string purpose)
        {
            return SHA256.HashData(Encoding.UTF8.GetBytes(purpose + ":" + Seed));
        }
    }
}
