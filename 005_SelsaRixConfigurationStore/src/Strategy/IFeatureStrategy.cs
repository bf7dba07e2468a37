/*
 * Defines a feature that takes its settings from a string-keyed dictionary of objects and then
 * runs either synchronously or asynchronously, returning an untyped result.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SelsaRix.ConfigurationStore.Strategy
{
    public interface IFeatureStrategy
    {
        bool ParamsConfigured { get; }
        void ConfigureParams(Dictionary<string, object> parameters);
        void UpdateParams(Dictionary<string, object> parameters);
        object ExecuteFeature();

        Task<object> ExecuteFeatureAsync();

    }
}
