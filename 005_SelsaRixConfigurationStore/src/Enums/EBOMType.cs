/*
 * Lists the bill-of-materials kinds. Each member carries a Display attribute that gives its label
 * and whether it is visible.
 */
using SelsaRix.ConfigurationStore.Enums;

namespace SelsaRix.ConfigurationStore.Enums
{
	/// <summary>
	/// Each member has a fixed number, so reordering the list does not change what a stored number
	/// maps back to. Only PartList, SingleLevelBOM and MultiLevelBOM leave Visibility unset. Every
	/// member from PartCatalog down sets it to false.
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
		/// PartCatalog and ItemToCatalog share the display name "Catalog". A label alone therefore
		/// cannot tell which of the two was meant; only the number (3 or 4) separates them.
		/// </summary>
		[Display(DisplayName = "Catalog", Visibility = false)]
		PartCatalog = 3,
		[Display(DisplayName = "Catalog", Visibility = false)]
		ItemToCatalog = 4,
		[Display(DisplayName = "CustomObject", Visibility = false)]
		CustomObject = 5,
		[Display(DisplayName = "MultiLevelCustomObject", Visibility = false)]
		MultiLevelCustomObject = 6,
		[Display(DisplayName = "General", Visibility = false)]
		General = 7,
		[Display(DisplayName = "Package", Visibility = false)]
		Package = 8,
		[Display(DisplayName = "Flat", Visibility = false)]
		Flat = 9,
		[Display(DisplayName = "Standard", Visibility = false)]
		Standard = 10,
		[Display(DisplayName = "Favorite tree", Visibility = false)]
		FavoriteTree = 11,
		/// <summary>
		/// The member name mBOM is kept lower-case at the start, exactly as written, wherever it is
		/// referenced.
		/// </summary>
		[Display(DisplayName = "mBOM", Visibility = false)]
		mBOM = 12,
		[Display(DisplayName = "Single item", Visibility = false)]
		SingleItem = 13,
		[Display(DisplayName = "Engineering view", Visibility = false)]
		EngineeringView = 14,
		[Display(DisplayName = "Inventory", Visibility = false)]
		Inventory = 15,
		[Display(DisplayName = "Parts used", Visibility = false)]
		PartsUsedType = 16,
		[Display(DisplayName = "Devices", Visibility = false)]
		DevicesType = 17,
		[Display(DisplayName = "EBOM", Visibility = false)]
		EBOM = 18,
		[Display(DisplayName = "BOM", Visibility = false)]
		BOM = 19,
		[Display(DisplayName = "Flattened BOM", Visibility = false)]
		FlattenedBOM = 20,
		[Display(DisplayName = "Active", Visibility = false)]
		Active = 21,
		[Display(DisplayName = "My inventory", Visibility = false)]
		MyInventory = 22,
		[Display(DisplayName = "Item collection", Visibility = false)]
		ItemCollection = 23,
		[Display(DisplayName = "Common BoM", Visibility = false)]
		CommonBoM = 24,
		[Display(DisplayName = "Assemblies", Visibility = false)]
		Assemblies = 25,
		[Display(DisplayName = "Simple components", Visibility = false)]
		SimpleComponents = 26,
		[Display(DisplayName = "Detailed components", Visibility = false)]
		DetailedComponents = 27,
	}
}
