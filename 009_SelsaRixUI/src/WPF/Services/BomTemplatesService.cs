/*
 * Loads the BOM templates for a picker and adds a blank entry with empty name and id, which
 * sorting by name places ahead of named templates. If loading fails, an empty list is returned
 * instead of an error.
 */
using SelsaRix.GarmeTia.Models;
using SelsaRix.UI.WPF.SettingsWindow;
using System.Collections.Generic;
using System.Linq;

namespace SelsaRix.UI.WPF.Services
{
    public class BomTemplatesService
    {
        private readonly MainWindowViewModel vm;

        public BomTemplatesService(MainWindowViewModel vm)
        {
            this.vm = vm;
        }

        public List<SelsaRixTemplate> GetBomTemplates()
        {
            var list = new List<SelsaRixTemplate>();
            try
            {
                list = vm.Api.GetTemplateList().ToList();
                list.Add(new SelsaRixTemplate
                {
                    Name = "",
                    Id = ""
                });

                list.Sort((first, second) =>
                {
                   return first.Name.CompareTo(second.Name);
                });
            }
            catch
            {
                // ignored
            }

            return list;
        }
    }
}
