// Stand-in server run on its own: dotnet run --project stubs/Server -- --data <file> [--port N]
using System;
using System.IO;
using System.Threading.Tasks;

namespace TalveTro.StandIn.Server
{
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            var dataFile = Path.Combine(AppContext.BaseDirectory, "sample-data.json");
            var port = 0;
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--data") dataFile = args[i + 1];
                else if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else
                {
                    Console.Error.WriteLine("usage: --data <file> [--port N]");
                    return 2;
                }
            }

            await using var server = await StandInServer.StartAsync(dataFile, port);
            Console.WriteLine($"Stand-in server on {server.BaseUrl} (data {dataFile}); Ctrl+C stops it. Settings:");
            foreach (var setting in server.Settings)
                Console.WriteLine($"{setting.Key}={setting.Value}");

            var stop = new TaskCompletionSource();
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
            await stop.Task;
            return 0;
        }
    }
}
