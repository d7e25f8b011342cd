// Stand-in: the outside services' replacements, started by start.sh beside the host.
OutsideServices.ServicesApp.Build(args).Run();
