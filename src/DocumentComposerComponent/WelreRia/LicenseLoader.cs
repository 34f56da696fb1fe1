/*
 * Each call creates a license and applies the file named "Aspose.Total.lic", keeping the instance
 * in a private static property.
 */
using Aspose.Words;

namespace Ixtevo.Objectif.Components.DocumentComposerComponent.WelreRia
{
    internal static class LicenseLoader
    {
        private static License License { get; set; }

        internal static void EnsureLicenseIsLoaded()
        {
            License = new License();
            License.SetLicense("Aspose.Total.lic");
        }
    }
}
