// The program's log configuration, read when the first logger is made (see VSC.log4net beside VSC.exe).
[assembly: log4net.Config.XmlConfigurator(ConfigFile = "VSC.log4net")]
// The tests drive the program's forms and panels, some of which are internal.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
