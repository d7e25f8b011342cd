// Stand-in for the Unibase platform's web host: the program's start.
Unibase.Host.HostApp.Build(args).Run();
