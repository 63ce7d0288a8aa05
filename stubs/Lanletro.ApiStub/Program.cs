// Stand-in for the SystemDb, CustomerDb and MailOtp API servers: the entry point of `dotnet run` (port from Urls / --urls).
await Lanletro.ApiStub.StubServer.Build(args, new Lanletro.ApiStub.Store()).RunAsync();
