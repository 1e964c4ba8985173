using WpfControls.Licensing;

namespace Spip;

internal partial class Module1
{
	/// <summary>
	/// Opens the license dialog modally. The Buy Now window's OnBuy handler calls this.
	/// </summary>
	internal static void ShowLicenseDialog()
	{
		new ProfRoughLicenseDialog().ShowDialog();
	}
}
