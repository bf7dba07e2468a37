/*
 * Names a template and carries its id.
 */
namespace SelsaRix.GarmeTia.Models.SelsaRixSettings
{
    public class Template
    {
        public string Name { get; set; }
        public string Id { get; set; }
    }
}
