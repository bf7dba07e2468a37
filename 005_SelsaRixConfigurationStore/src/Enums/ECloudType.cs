/*
 * Holds four enums: cloud targets, PDF output kinds, where a part number is stored, and STEP
 * protocol variants. Most members carry a Display attribute with a label and, for some, Visibility
 * = false.
 */
using SelsaRix.ConfigurationStore.Enums;

namespace SelsaRix.ConfigurationStore.Enums
{
	/// <summary>
	/// The numbers are explicit and leave gaps (0, 1, 2, 5, 6, 10, 15, 20, 30, 40, 45), so a stored
	/// value keeps its meaning if members are added in the gaps.
	/// </summary>
	public enum ECloudType
	{
		/// <summary>
		/// Undefined is the zero value, so an unset ECloudType field reads as Undefined. Its label
		/// is an empty string.
		/// </summary>
		[Display(DisplayName = "")]
		Undefined = 0,
		[Display(DisplayName = "Dropbox")]
		Dropbox = 1,
		[Display(DisplayName = "Google Drive")]
		GoogleDrive = 2,
		[Display(DisplayName = "Onshape")]
		Onshape = 5,
		[Display(DisplayName = "Onshape DEMO-C", Visibility = false)]
		OnshapeDemoC = 6,
		[Display(DisplayName ="Autodesk A360")]
		A360 = 10,
		[Display(DisplayName = "Microsoft OneDrive")]
		OneDrive = 15,
		[Display(DisplayName = "Box.com")]
		BoxCom = 20,
		[Display(DisplayName = "SelsaRix", Visibility = false)]
		SelsaRix = 30,
		[Display(DisplayName = "SelsaRix 3DView", Visibility = false)]
		ForgeSelsaRix = 40,
        /// <summary>
        /// SelsaRixStorage sets no Visibility, unlike SelsaRix and ForgeSelsaRix just above it,
        /// which set it to false.
        /// </summary>
        [Display(DisplayName = "SelsaRix Storage")]
        SelsaRixStorage = 45,
	}

	/// <summary>
	/// None (0) is the default value and is the only hidden member. Pdf2D and Pdf3D are the two
	/// labelled choices.
	/// </summary>
	public enum EPDFGenerationType
	{
		[Display(DisplayName = "",Visibility = false)]
		None = 0,
		[Display(DisplayName = "2D PDF")]
		Pdf2D = 1,
		[Display(DisplayName = "3D PDF")]
		Pdf3D = 2			
	}

    /// <summary>
    /// None is the zero value and the only member marked hidden. Every other member, 1 through 17,
    /// has a label and no Visibility setting.
    /// </summary>
    public enum PartNumberStorage
    {
        [Display(DisplayName = "", Visibility = false)]
        None = 0,
        /// <summary>
        /// The label uses escaped quotes, so the text shown contains literal quote marks around
        /// display in Bill of Materials.
        /// </summary>
        [Display(DisplayName = "In the active Configuration Properties: as the \"display in Bill of Materials\"")]
        PartNumberUserSpecified = 1,
        [Display(DisplayName = "In the Custom Properties: Part Number")]
        PartNumberCustomProperty = 2,
        [Display(DisplayName = "In the Configuration specific Properties: Part Number")]
        PartNumberConfigProperty = 3,
        [Display(DisplayName = "Bill of Materials")]
        Bom = 4,
        [Display(DisplayName = "Database")]
        Database = 5,
        [Display(DisplayName = "Part attributes")]
        PART = 6,
        [Display(DisplayName = "Document")]
        Document = 7,
        [Display(DisplayName = "Item")]
        Item = 8,
        [Display(DisplayName = "Model")]
        Model = 9,
        [Display(DisplayName = "Other")]
        Other = 10,
        [Display(DisplayName = "Item Part Number")]
        ItemPartNumber = 11,
        [Display(DisplayName = "Configuration Part Number")]
        ConfigurationPartNumber = 12,
        [Display(DisplayName = "BOM view")]
        BOMView = 13,
        [Display(DisplayName = "Automatic")]
        Automatic = 14,
        [Display(DisplayName = "Name")]
        To_Name = 15,
        [Display(DisplayName = "Description")]
        To_Description = 16,
        [Display(DisplayName = "Custom property")]
        To_Custom = 17
    }

    /// <summary>
    /// No Display attributes and no explicit values, so AP203 is 0 and AP214 is 1. The names match
    /// the STEP (ISO 10303) application protocols AP203 and AP214.
    /// </summary>
    public enum StepType
    {
        AP203,
        AP214
    }
}
