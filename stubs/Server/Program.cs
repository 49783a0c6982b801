// Starts the server stand-in: dotnet run --project stubs/Server -- [port] [sale yes|no] [vehicles]
using System;

GameServer server = new GameServer();
if (args.Length > 1)
	server.Sale = args[1];
if (args.Length > 2)
	server.Vehicles = int.Parse(args[2]);
server.Start(args.Length > 0 ? int.Parse(args[0]) : 5080);
Console.WriteLine("server stand-in listening");
server.WaitForShutdown();
