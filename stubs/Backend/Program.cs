// Stand-in of the game's backend server (not the real server): run it with `dotnet run --project stubs/Backend`.
PRILALIO.Backend.BackendServer.Create(args).Run();
