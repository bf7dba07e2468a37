using EDP;
using System;
using System.Collections.Generic;
using DXP;
using SelsaRix.InternalLogger;

namespace GalroZo.Source_Code
{
    /// <summary>
    /// Properties of a vault component come from both its item and its revision. They are
    /// identified by the vault, item and revision GUIDs together.
    /// </summary>
    class VaultLibrary : IAltiumLibrary
    {
        private readonly string vaultGuid;
        private readonly string itemGuid;
        private readonly string revisionGuid;
        private readonly string vaultName;

        public VaultLibrary(string vaultGuid, string itemGuid, string revisionGuid, string vaultName)
        {
            this.vaultGuid = vaultGuid;
            this.itemGuid = itemGuid;
            this.revisionGuid = revisionGuid;
            this.vaultName = vaultName;
        }
     
        public IEnumerable<string> GetAllPropertiesFromAllComponents()
        {
            var ret = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // ItemID is always included, even when the vault read fails.
            ret.Add(Utils.ItemID);
            try
            {
                var manager = EDP.Utils.GetVaultManager();
                var vault = manager.GetInstalledVaultByGUID(vaultGuid);

                var itemRevision = vault.ItemRevisionByGUID(revisionGuid);
                var parameterCount = itemRevision.GetParameterCount();
                for (int i = 0; i < parameterCount; i++)
                {
                    var paramName = itemRevision.GetParameterName(i);
                    ret.Add(paramName);
                }

                var item = vault.ItemByGUID(itemGuid);
                var itemParamCount = item.GetParameterCount();
                for (int i = 0; i < itemParamCount; i++)
                {
                    var paramName = item.GetParameterName(i);
                    ret.Add(paramName);
                }
            }
            catch (Exception e)
            {
                Log.Error("VaultLibrary.GetAllPropertiesFromAllComponents(). Failed to read vault properties for '{0}' with message '{1}'", 
                    vaultName, 
                    e.Message);
            }

            return ret;
        }

        public string GetId()
        {
            // Components from different items or revisions in the same vault get distinct ids,
            // so the comparer keeps each of them.
            return vaultGuid + ":" + itemGuid + ":" + revisionGuid;
        }
    }
}
