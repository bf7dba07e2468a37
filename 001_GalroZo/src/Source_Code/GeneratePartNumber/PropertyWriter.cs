/*
 * Writes a property value back to wherever an Altium entity stores it. The path of every document
 * it changes is collected in ModifiedDocuments. For an assembly entity, the value goes into the
 * current variant's parameters or into a schematic document parameter. For a part entity, the
 * parameter is first set on each of its schematic components. Then the source library is updated:
 * a vault item, a database library through DbLibPropertyWriter over its own OLE DB connection, or
 * a schematic library through SchLibPropertyWriter. ModifiedDocuments keeps growing across calls,
 * so a caller can read it after a batch of writes.
 */
using DXP;
using EDP;
using SCH;
using GalroZo.Source_Code.Models;
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.Importer.GeneratePartNumber;
using SelsaRix.Serializer.Model;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using static SelsaRix.InternalLogger.Log;
using static SCH.GlobalVars;
using SelsaRix.ConfigurationStore;
using System.Data.OleDb;

namespace GalroZo.Source_Code.GeneratePartNumber
{
    internal class PropertyWriter : IPropertyWriter
    {
        private readonly ConfigurationModelAltium config;
        /// <summary>
        /// Paths are compared without regard to case, so a document written several times is listed
        /// once.
        /// </summary>
        public HashSet<string> ModifiedDocuments = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public PropertyWriter(ConfigurationModelAltium config)
        {
            this.config = config;
        }

        /// <summary>
        /// Reports that no BoM property exists for any entity and gives an empty value.
        /// </summary>
        public bool BoMPropertyExist(ICADEntity entity, out string propVal)
        {
            propVal = string.Empty;
            return false;
        }

        /// <summary>
        /// Name matching ignores case; a found property whose value is not a string gives true with
        /// a null value.
        /// </summary>
        public bool PropertyExist(ICADEntity entity, string propName, string configName, out string propValue)
        {
            var prop = entity.Properties.FirstOrDefault(p => p.Name.Equals(propName, StringComparison.InvariantCultureIgnoreCase));
            if (prop != null)
            {
                propValue = prop.Value as string;
                return true;
            }

            propValue = null;
            return false;
        }

        /// <summary>
        /// Assemblies are recorded by their entity path and handled separately. Any other entity is
        /// treated as an AltiumPartEntity, whose native object pairs the library part (Item1) with
        /// its schematic components (Item2).
        /// </summary>
        public bool WriteProperty(ICADEntity entity, string propName, string propValue, PartNumberStorage storage)
        {
            if(entity is AltiumAssemblyEntity assembly)
            {
                ModifiedDocuments.Add(entity.FilePath);
                return WriteAssemblyProperty(assembly, propName, propValue);
            }

            var altiumPartEntity = entity as AltiumPartEntity;

            var scLibItems = altiumPartEntity.GetNativeObject().Item2;
            var scLibItemPart = altiumPartEntity.GetNativeObject().Item1;

            // Each schematic component gets the parameter created or updated before any library is
            // written.
            foreach (ISch_Component schematicItem in scLibItems)
            {
                CreateOrEditParameter(schematicItem, propName, propValue);
            }

            ModifiedDocuments.Add(scLibItemPart.DM_OwnerDocumentFullPath());

            // The library identity is taken from the first component only.
            ISch_Component schComponent = scLibItems.FirstOrDefault<ISch_Component>();
            TLibIdentifierKind state_LibIdentifierKind = schComponent.GetState_LibIdentifierKind();
            string state_LibraryIdentifier = schComponent.GetState_LibraryIdentifier();
            string state_DesignItemId = schComponent.GetState_DesignItemId();
            // Vault components return the vault's own success result, and no library path is added
            // to ModifiedDocuments for them.
            if (state_LibIdentifierKind == TLibIdentifierKind.eLibIdentifierKindVaultItemGuid)
            {
                return WriteVaultProperty(schComponent.GetState_VaultGUID(), schComponent.GetState_ItemGUID(), propName, propValue);
            }

            // The integrated library manager resolves the library file from the identifier kind,
            // library identifier and design item id. For a database library, libraryPath is the
            // table name passed on below.
            IIntegratedLibraryManager manager = EDP.Utils.LoadIntegratedLibraryManager();
            manager.FindLibraryInformation(state_LibIdentifierKind, state_LibraryIdentifier, state_DesignItemId, out string dbLibDocFileName, out string libraryPath);
            var dbLib = manager.GetAvailableDBLibDocAtPath(dbLibDocFileName);
            if (dbLib != null)
            {
                var schLibDocument = DataManager.GetDocumentByPath(dbLibDocFileName);
                bool resultProperty = WriteDbLibProperty(dbLib, schLibDocument, state_DesignItemId, libraryPath, propName, propValue);

                // If the written parameter is that table's database key, the component's design
                // item id is changed to the new value so it still names the renamed row.
                var index = dbLib.GetTableIndex(libraryPath);

                // In case that lib part number is updated save it to schComponent.
                if (dbLib.IsParameterDatabaseKey(index, propName))
                {
                    schComponent.SetState_DesignItemId(propValue);
                }

                ModifiedDocuments.Add(dbLibDocFileName);
                return resultProperty;
            }
            else
            {
                // When no database library is found, the file is handled as a schematic library,
                // with the entity name as the library reference. The method returns true whatever
                // the helper returns; only the recording of the document depends on the result.
                SchLibPropertyWriter writer = new SchLibPropertyWriter();
                if (writer.WritePropertyHelper(dbLibDocFileName, entity.Name, propName, propValue))
                {
                    ModifiedDocuments.Add(dbLibDocFileName);
                }

                return true;
            }
        }

        #region IntegratedLibProperty

        /// <summary>
        /// Opens a connection only for this one write and closes it when the using block exits.
        /// designItemId is the row's key value and tableName its table; the key column name comes
        /// from PropertiesExtractor. An empty connection string shows a warning and returns false
        /// without connecting. Exceptions are logged and leave the result false.
        /// </summary>
        public bool WriteDbLibProperty(IDatabaseLibDocument dbLib, IDocument document, string designItemId, string tableName, string propName, string propValue)
        {
            string connectionString = dbLib.GetConnectionString();
            if (string.IsNullOrEmpty(connectionString))
            {
                SelsaRix.UI.UIHelper.ShowWarningMessage("Failed to retrieve connection string for '" + document.DM_FileName() + "'.", "Connection string error", false);
                return false;
            }

            var result = false;

            try
            {
                using (var connection = new OleDbConnection(connectionString))
                {
                    connection.Open();

                    var writer = new DbLibPropertyWriter(connection, config);

                    var keyField = new PropertiesExtractor().GetDbLibPartNumberWithoutIDocument(dbLib, tableName);

                    result = writer.WritePropertyHelper(keyField, designItemId, tableName, propName, propValue);
                }
            }
            catch (Exception ex)
            {
                Error("PropertyWriter.WriteDbLibProperty(). Error generating pn for db lib: '{0}', table name: '{1}', message: '{2}'", document.DM_FileName(), tableName, ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Finds the installed vault and the item by their GUIDs, sets the parameter, and sends a
        /// single-item list to UpdateItems. The flag set is built from a one-element flag array.
        /// Returns true only when the result's output reports success, and false when the result or
        /// its output is null.
        /// </summary>
        private bool WriteVaultProperty(string vaultGuid, string itemGuid, string propName, string propValue)
        {
            IEDMS_Vault installedVaultByGUID = EDP.Utils.GetVaultManager().GetInstalledVaultByGUID(vaultGuid);
            IULB_Item item = installedVaultByGUID.ItemByGUID(itemGuid);

            item.SetParameter(propName, propValue);

            IInterfaceList list = installedVaultByGUID.CreateInterfaceList();
            list.Add(item);

            IULB_ItemsResult result = installedVaultByGUID.UpdateItems(list, new TEDMS_VaultFlagSet(new TEDMS_VaultFlag[1]), new AsyncCallback(), installedVaultByGUID.CreateAsyncContext());

            return result?.GetOutput()?.GetSuccess() ?? false;
        }

        /// <summary>
        /// The native object's Item2 is the project variant. A variant with an empty description is
        /// refused with false. Otherwise the first parameter whose name matches (current culture,
        /// ignoring case) gets the new value; if none matches, a new parameter is added.
        /// </summary>
        private bool WriteAssemblyProperty(AltiumAssemblyEntity altiumAssemblyEntity, string propName, string propValue)
        {
            var variant = altiumAssemblyEntity.GetNativeObject().Item2;

            if (variant != null)
            {
                if (string.IsNullOrEmpty(variant.DM_Description()))
                {
                    return false;
                }

                for (int i = 0; i < variant.DM_ParameterCount(); i++)
                {
                    // The project (Item3) is marked modified inside the loop, so this only happens
                    // when the variant already has at least one parameter.
                    DataManager.SetProjectModified(altiumAssemblyEntity.GetNativeObject().Item3);

                    var param = variant.DM_Parameters(i);

                    if (string.Equals(param?.DM_Name(), propName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        param.DM_SetValue(propValue);
                        return true;
                    }
                }

                variant.DM_AddParameter(propName, propValue);
                return true;

            }
            else
            {
                // With no variant, the parameter lives on the schematic document at Item1's path.
                // That document is loaded if it is not already open.
                string fullPath = altiumAssemblyEntity.GetNativeObject().Item1.DM_FullPath();
                ISch_Document schDocumentByPath = SchServer.GetSchDocumentByPath(fullPath);
                if (schDocumentByPath == null)
                {
                    schDocumentByPath = SchServer.LoadSchDocumentByPath(fullPath);
                }

                ISch_Parameter parameter = schDocumentByPath.GetState_SchParameterByName(propName);
                if (parameter == null)
                {
                    // A missing parameter is created on the document as a visible parameter with
                    // the requested name.
                    parameter = SchServer.SchObjectFactory(TObjectId.eParameter, TObjectCreationMode.eCreate_Default) as ISch_Parameter;
                    schDocumentByPath.AddSchObject(parameter);
                    parameter.SetState_Name(propName);
                    parameter.SetState_IsHidden(false);
                }

                parameter.SetState_Text(propValue);
                // Invalidating the document makes the changed text redraw.
                schDocumentByPath.GraphicallyInvalidate();
                return true;
            }
        }

        /// <summary>
        /// A new parameter is made visible, text-typed, enabled and not read-only. An existing
        /// parameter keeps its flags and only its text changes.
        /// </summary>
        private ISch_Parameter CreateOrEditParameter(ISch_Component schematicItem, string propName, string propValue)
        {
            ISch_Parameter parameter = schematicItem.GetState_SchParameterByName(propName);
            if (parameter == null)
            {
                parameter = schematicItem.AddSchParameter();
                parameter.SetState_Name(propName);
                parameter.SetState_IsHidden(false);
                parameter.SetState_ParamType(TParameterType.eTextParameter);
                parameter.SetState_Disabled(false);
                parameter.SetState_ReadOnlyState(TParameter_ReadOnlyState.eParameterReadOnlyState_None);
            }
            parameter.SetState_Text(propValue);

            return parameter;
        }
        #endregion
    }
}
