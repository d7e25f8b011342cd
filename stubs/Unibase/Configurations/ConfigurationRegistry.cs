using Microsoft.Extensions.Configuration;

namespace Unibase.Configurations
{
    /// <summary>Stand-in (Unibase platform): the hosted configuration. The host sets it from its own
    /// settings; until then it reads the environment variables.</summary>
    public static class ConfigurationRegistry
    {
        private static IConfiguration _configuration;

        public static IConfiguration Configuration
        {
            get => _configuration ??= new ConfigurationBuilder().AddEnvironmentVariables().Build();
            set => _configuration = value;
        }

        /// <summary>The name of the environment the host runs in (setting "Environment").</summary>
        public static string GetEnvironment() => Configuration["Environment"];

        /// <summary>Whether the host runs in production (setting "Environment" is "Production").</summary>
        public static bool IsProductionEnvironment() =>
            string.Equals(GetEnvironment(), "Production", System.StringComparison.OrdinalIgnoreCase);
    }
}
