// Stand-in for the client's Manager API and its sign-in service, which can't be had here:
// a small ASP.NET Core server on 127.0.0.1 with the endpoints the client calls.
ManagerApi.ManagerApiServer.Build(args).Run();
