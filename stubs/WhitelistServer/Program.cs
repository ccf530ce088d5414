// Stand-in for the whitelist server: starts the server until Enter is pressed.
//   dotnet run --project stubs/WhitelistServer [address] [folder]
using System;
using System.IO;

string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8085/";
string folder = Path.GetFullPath(args.Length > 1 ? args[1] : ".");
using var server = new WhitelistServer.WhitelistServer(prefix, folder);
server.Start();
Console.WriteLine($"Serving {Path.Combine(folder, "whitelist.json")} at {prefix}; proposals go to proposals.txt. Press Enter to stop.");
Console.ReadLine();
