/*
 * Writes a part-number value into a database-library table through an OLE DB connection that is
 * already open, starting either from a component entity or from a key column, key value and table
 * name. Both write paths choose the target column the same way and then run one parameterized
 * UPDATE that finds the row by its key column. The caller supplies and owns the connection; this
 * class never opens or closes it. Property checks look only at the entity's in-memory properties.
 */
using GalroZo.Source_Code.Models;
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.Importer.GeneratePartNumber;
using SelsaRix.Serializer.Model;
using System;
using System.Linq;
using System.Data.Common;
using System.Data.OleDb;
using static SelsaRix.InternalLogger.Log;

namespace GalroZo.Source_Code.GeneratePartNumber
{
    internal class DbLibPropertyWriter : IPropertyWriter
    {
        private readonly OleDbConnection connection;
        private readonly ConfigurationModelAltium config;
        /// <summary>
        /// Table and column names are bracket-quoted into the text after escaping, while the new
        /// value and the key value go in through positional ? placeholders. Parameters must
        /// therefore be added value first, key second. For example, table "Res", column "PN" and
        /// key "Id" give UPDATE [Res] SET [PN] = ? WHERE [Id] = ?;.
        /// </summary>
        private readonly string updateQuery = "UPDATE [{0}] SET [{1}] = ? WHERE [{2}] = ?;";

        public DbLibPropertyWriter(OleDbConnection connection, ConfigurationModelAltium config)
        {
            this.connection = connection;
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
        /// Name matching ignores case. A property that is found but holds a non-string value still
        /// returns true, with propValue null.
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
        /// keyFieldName names the key column and keyField is that row's key value. If
        /// PartNumberProperty equals PartNumberDefault (ignoring case), the key column itself is
        /// rewritten; otherwise the configured column is. For example, "PN"/"PN" with key column
        /// "Id" writes Id, while "MPN"/"PN" writes MPN.
        /// </summary>
        public bool WritePropertyHelper(string keyFieldName,
            string keyField,
            string tableName,
            string propName,
            string propValue)
        {
            string dbLibPnColumn = string.Equals(config.PartNumberProperty, config.PartNumberDefault, StringComparison.InvariantCultureIgnoreCase) 
                ? keyFieldName : config.PartNumberProperty;

            // No statement is run when no column name could be chosen, for example when the key
            // column name is empty.
            if (string.IsNullOrEmpty(dbLibPnColumn))
            {
                return false;
            }

            string sqlQuery = string.Format(updateQuery, EscapeIdentifier(tableName), EscapeIdentifier(dbLibPnColumn), EscapeIdentifier(keyFieldName));

            try
            {
                using (OleDbCommand command = new OleDbCommand(sqlQuery, this.connection))
                {
                    // Null values are sent as empty strings, so a null key only matches rows whose
                    // key is an empty string.
                    command.Parameters.AddWithValue("@value", propValue ?? string.Empty);
                    command.Parameters.AddWithValue("@key", keyField ?? string.Empty);

                    // The reader is opened and disposed straight away only to run the statement;
                    // no rows are read from it.
                    using (DbDataReader myReader = command.ExecuteReader())
                    {
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any failure, such as a missing table or column, is logged and reported as false.
                // Both write methods log under the WriteProperty name.
                Error("DbLibPropertyWriter.WriteProperty(). Failed to write property with message: '{0}'", ex.Message);
                return false;
            }

            // Returns true only when no failure was logged; even then true does not prove a row changed.
            return true;
        }

        /// <summary>
        /// Only AltiumDbLibComponentEntity is handled; any other entity returns false.
        /// PropertiesExtractor reads the key column from the entity's document and table, and the
        /// entity's Name is the key value. The column choice and the statement are then the same as
        /// in WritePropertyHelper.
        /// </summary>
        public bool WriteProperty(ICADEntity entity, string propName, string newPropertyValue, PartNumberStorage storage)
        {
            var dbLibComponentEntity = entity as AltiumDbLibComponentEntity;

            if(dbLibComponentEntity == null)
            {
                return false;
            }

            var propertiesExtractor = new PropertiesExtractor();
            var keyFieldName = propertiesExtractor.GetDbLibPartNumber(dbLibComponentEntity.Document, dbLibComponentEntity.TableName);
            var keyField = dbLibComponentEntity.Name;

            string dbLibPnColumn = string.Equals(config.PartNumberProperty, config.PartNumberDefault, StringComparison.InvariantCultureIgnoreCase)
                ? keyFieldName : config.PartNumberProperty;

            if (string.IsNullOrEmpty(dbLibPnColumn))
            {
                return false;
            }

            string sqlQuery = string.Format(updateQuery, EscapeIdentifier(dbLibComponentEntity.TableName), EscapeIdentifier(dbLibPnColumn), EscapeIdentifier(keyFieldName));

            try
            {
                using (OleDbCommand command = new OleDbCommand(sqlQuery, this.connection))
                {
                    command.Parameters.AddWithValue("@value", newPropertyValue ?? string.Empty);
                    command.Parameters.AddWithValue("@key", keyField ?? string.Empty);

                    using (DbDataReader myReader = command.ExecuteReader())
                    {
                    }
                }
            }
            catch (System.Exception ex)
            {
                Error("DbLibPropertyWriter.WriteProperty(). Failed to write property with message: '{0}'", ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Doubles each closing bracket, so "a]b" becomes "a]]b" and stays inside its [...]
        /// quoting; null stays null.
        /// </summary>
        private static string EscapeIdentifier(string identifier)
        {
            return identifier?.Replace("]", "]]");
        }
    }
}
