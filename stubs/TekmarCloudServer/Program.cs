// Starts the cloud stand-in: dotnet run --project stubs/TekmarCloudServer -- --urls http://127.0.0.1:5080 [--data file.json]
TekmarCloudServer.Build(args).Run();
