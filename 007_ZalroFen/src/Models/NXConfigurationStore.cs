/*
 * Binds the shared configuration store to the NX configuration model.
 */
using SelsaRix.ConfigurationStore;
using SelsaRix.ConfigurationStore.Models;


namespace ZalroFen.Models
{
    internal class NXConfigurationStore : ConfigurationStore<ConfigurationModelNX>
    {
       
    }
}
