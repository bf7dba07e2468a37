/*
 * Closes the generic configuration store over the AutoCAD Electrical configuration model.
 */
using SelsaRix.ConfigurationStore;
using SelsaRix.ConfigurationStore.Models;

namespace SelsaRix.AutoCADElectrical.Models
{
	internal class AutoCADElectricalConfigurationStore : ConfigurationStore<ConfigurationModelAutoCADElectrical>
	{
	}
}
