/*
 * Reads catalogs from the view model's Api client and turns them into lists for selection, sorted
 * by name. The list methods return null instead of throwing when the API fails or returns no
 * catalogs. CatalogExist looks a name up in GetCatalogs, and GetCatalogInfo returns null on any
 * failure.
 */
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.GarmeTia.Models.SelsaRixDocument;
using SelsaRix.GarmeTia.Models.SelsaRixGraph;
using SelsaRix.GarmeTia;
using SelsaRix.UI.WPF.SettingsWindow;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelsaRix.UI.WPF.Services
{
    public class CatalogsService
    {
        private readonly MainWindowViewModel vm;

        public CatalogsService(MainWindowViewModel vm)
        {
            this.vm = vm;
        }

        /// <summary>
        /// Matches names ignoring case against the filtered list, so a catalog without permission
        /// value 7 is reported as missing even if it exists; on a match catalogId receives its id.
        /// </summary>
        public bool CatalogExist(string catalogName, out string catalogId)
        {
            var catalogs = GetCatalogs();
            var catalogInfo = default(NameValuePair<string>);
            if (catalogs != null)
            {
                catalogInfo = catalogs.FirstOrDefault(c =>
                      c.Name?.Equals(catalogName, StringComparison.InvariantCultureIgnoreCase) == true);
            }
            catalogId = catalogInfo.Value;
            return !string.IsNullOrEmpty(catalogInfo.Name);
        }

        public SelsaRixDocument GetCatalogInfo(string catalogId)
        {
            try
            {
                return vm.Api.GetInventoryDocument(catalogId, false);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public List<NameValuePair<string>> GetCatalogs()
        {
            List<GraphNode> catalogList;
            try
            {
                catalogList = vm.Api.GetCatalogList(false);
            }
            catch (APIException)
            {
                catalogList = null;
            }

            if (catalogList == null || catalogList.Count == 0)
            {
                return null;
            }

            // Keeps only catalogs whose permission equals 7, so a non-empty server list can still
            // give an empty result rather than null.
            return catalogList
                .Where(c => c.Permission == 7)
                .Select(c => new NameValuePair<string>(c.Name, c.Id))
                .OrderBy(c => c.Name)
                .ToList();
        }

        /// <summary>
        /// Same fetch and filter as GetCatalogs, but returns the graph nodes themselves.
        /// </summary>
        public List<GraphNode> GetCatalogs1()
        {
            List<GraphNode> catalogList;
            try
            {
                catalogList = vm.Api.GetCatalogList(false);
            }
            catch (APIException)
            {
                catalogList = null;
            }

            if (catalogList == null || catalogList.Count == 0)
            {
                return null;
            }

            return catalogList
                .Where(c => c.Permission == 7)
                .OrderBy(c => c.Name)
                .ToList();
        }

        /// <summary>
        /// The server selects catalogs by the part-number flag; unlike the other lists, no
        /// permission filter is applied here.
        /// </summary>
        public List<NameValuePair<string>> GetCatalogsWithPnGeneration(bool generatePartNumbers)
        {
            List<GraphNode> catalogList;
            try
            {
                catalogList = vm.Api.GetCatalogListByParam(generatePartNumbers);
            }
            catch (APIException)
            {
                catalogList = null;
            }

            if (catalogList == null || catalogList.Count == 0)
            {
                return null;
            }

            return catalogList
                .Select(c => new NameValuePair<string>(c.Name, c.Id))
                .OrderBy(c => c.Name)
                .ToList();
        }
    }
}
