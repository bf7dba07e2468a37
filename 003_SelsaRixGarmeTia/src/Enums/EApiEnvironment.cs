using System.ComponentModel;

namespace SelsaRix.GarmeTia.Enums
{
    /// <summary>
    /// The environment is found by looking for the description in the API URL, in declaration order;
    /// a URL matching none of them counts as Development.
    /// </summary>
    public enum EApiEnvironment
    {
        [Description("://apidev.")]
        Development = 0,
        [Description("://apistage.")]
        Stage = 1,
        [Description("://api.")]
        Production = 2
    }

    /// <summary>
    /// Web application URL per environment; Utils casts EApiEnvironment to it by value, so the order
    /// and values must stay the same as EApiEnvironment.
    /// </summary>
    public enum EAppEnvironment
    {
        [Description("https://bomdev.selsarix.example")]
        Development = 0,
        [Description("https://bomstage.selsarix.example")]
        Stage = 1,
        [Description("https://bom.selsarix.example")]
        Production = 2
    }

    /// <summary>
    /// Multi-factor sign-in page per environment, cast by value like EAppEnvironment.
    /// </summary>
    public enum EMfaAppEnviroment
    {
        [Description("https://bomdev.selsarix.example/mfa")]
        Development = 0,
        [Description("https://bomstage.selsarix.example/mfa")]
        Stage = 1,
        [Description("https://bom.selsarix.example/mfa")]
        Production = 2
    }
}
