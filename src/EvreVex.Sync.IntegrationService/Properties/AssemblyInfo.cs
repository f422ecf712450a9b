// log4net reads its configuration from Web.config when the service first asks for a logger.
[assembly: log4net.Config.XmlConfigurator(Watch = true)]
