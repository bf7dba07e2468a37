using SelsaRix.ConfigurationStore.Enums;

namespace SelsaRix.ConfigurationStore.Enums
{
	/// <summary>
	/// The numeric values may be stored in settings, so existing numbers should stay fixed; only
	/// the first three are shown in pickers.
	/// </summary>
	public  enum EBOMType
	{
		[Display(DisplayName = "Part list")]
		PartList = 0,
		[Display(DisplayName = "Single level BOM")]
		SingleLevelBOM = 1,
		[Display(DisplayName = "Multi level BOM")]
		MultiLevelBOM = 2,
		/// <summary>
		/// PartCatalog and ItemToCatalog share the display name "Catalog" and are both hidden.
		/// </summary>
		[Display(DisplayName = "Catalog", Visibility = false)]
		PartCatalog = 3,
		[Display(DisplayName = "Catalog", Visibility = false)]
		ItemToCatalog = 4,
		[Display(DisplayName = "CustomObject", Visibility = false)]
		CustomObject = 5,
		[Display(DisplayName = "MultiLevelCustomObject", Visibility = false)]
		MultiLevelCustomObject = 6,
	}
}
