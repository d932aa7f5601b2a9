// The start: dotnet run --project stubs/Device [-- --data <file>] [--home <folder>] [--biometrics] [--script <file>]
using System;
using System.IO;
using System.Threading.Tasks;

namespace TalveTro.Device
{
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            var options = new DeviceOptions();
            string script = null;
            for (var i = 0; i < args.Length; i++)
            {
                var hasValue = i + 1 < args.Length;
                if (args[i] == "--data" && hasValue) options.DataFile = args[++i];
                else if (args[i] == "--home" && hasValue) options.HomeFolder = args[++i];
                else if (args[i] == "--script" && hasValue) script = args[++i];
                else if (args[i] == "--biometrics") options.Biometrics = true;
                else
                {
                    Console.Error.WriteLine("usage: [--data <file>] [--home <folder>] [--biometrics] [--script <file>]");
                    return 2;
                }
            }

            DeviceHost host;
            try
            {
                host = await DeviceHost.StartAsync(options);
            }
            catch (InvalidOperationException e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }

            await using (host)
            {
                Console.WriteLine(host.Screen());
                var input = script != null ? new StreamReader(script) : Console.In;
                var echo = script != null || Console.IsInputRedirected;
                if (!echo)
                    Console.WriteLine(DeviceHost.Help);
                string line;
                while ((line = input.ReadLine()?.Trim()) != null)
                {
                    if (line.Length == 0 || line.StartsWith("#"))
                        continue;
                    if (echo)
                        Console.WriteLine("> " + line);
                    if (line == "quit")
                        break;
                    try
                    {
                        Console.WriteLine(host.Run(line));
                    }
                    catch (InvalidOperationException e)
                    {
                        Console.WriteLine("! " + e.Message);
                    }

                    Console.WriteLine();
                }
            }

            return 0;
        }
    }
}
