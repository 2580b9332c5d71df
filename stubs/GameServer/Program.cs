// Starts the game server stand-in: dotnet run --project stubs/GameServer [folder] [url]
using System;
using System.Threading;

string folder = args.Length > 0 ? args[0] : "stubs/server";
string url = args.Length > 1 ? args[1] : "http://localhost:8080/";
using (new GameServer(folder, url)) {
    Console.WriteLine("Serving " + folder + " at " + url);
    Thread.Sleep(Timeout.Infinite);
}
