// Stand-in for the groupware backend (not the real server): starts the in-memory stand-in.
// dotnet run --project stubs/Backend -- --urls http://127.0.0.1:PORT
await Greyhound.Backend.StandInApp.Create(args).RunAsync();
