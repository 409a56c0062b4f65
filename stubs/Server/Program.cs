// Stand-in for the app's back-end server, started on its own:
//   dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080 [--data FILE]
await StandIn.Server.BackEnd.Create(args).App.RunAsync();
