/*
 * Holds one property taken from a BOM column: its source property id, column name, value and type;
 * ToString renders it as Name[Id,Type]=Value.
 */
namespace SelsaRix.Updater
{
    public class BOMProperty
    {
        #region Properties

        public string Id { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }

        public EBOMPropertyType Type { get; set; }

        #endregion

        #region Override Methods

        public override string ToString()
        {
            return $"{Name}[{Id},{Type}]={Value}";
        }

        #endregion
    }
}
