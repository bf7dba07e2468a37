/*
 * Nests a configuration object as settings.SelsaRixConfig; T must be a ConfigurationModel with a
 * parameterless constructor.
 */
using SelsaRix.ConfigurationStore.Models;
using RestSharp.Serializers;

namespace SelsaRix.GarmeTia.Models
{
    public class TeamSettingsRoot<T> where T : ConfigurationModel, new()
    {
        public TeamSettings<T> settings { get; set; }
    }

    public class TeamSettings<T> where T : ConfigurationModel, new()
    {
        public T SelsaRixConfig { get; set; }
    }
}
