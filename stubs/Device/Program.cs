// The device stand-in (stubs/Device): the phone's program, reading a person's commands from standard input.
using System;
using System.IO;
using System.Text;

namespace DeviceStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string dataDir = "device-data";
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length)
                {
                    dataDir = args[++i];
                }
                else
                {
                    Console.Error.WriteLine("usage: Device [--data DIR]");
                    return 2;
                }
            }

            // The screen goes to standard output; whatever the app writes to its console goes to
            // standard error, as an app's log does, so that the screens stay clean.
            Console.InputEncoding = Encoding.UTF8;
            var screen = new StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(false)) { AutoFlush = true };
            Console.SetOut(Console.Error);
            bool echo = Console.IsInputRedirected;

            var device = new Device();
            screen.Write(device.Start(dataDir));
            string line;
            while (!device.Ended && (line = Console.In.ReadLine()) != null)
            {
                if (echo && line.Trim().Length > 0)
                {
                    screen.WriteLine("> " + line.Trim());
                }
                screen.Write(device.Run(line));
            }
            // 1 when an exception escaped the app; Exit also ends threads the app left running.
            Environment.Exit(device.Crashed ? 1 : 0);
            return 0;
        }
    }
}
