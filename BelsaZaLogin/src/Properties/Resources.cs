using System.Drawing;

namespace BelsaZaLogin.Properties
{
    /// <summary>
    /// The screen's images. The logo is a blank placeholder: the product's artwork is not part of
    /// this code.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap ss10_sync_logo_01 =>
            new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("BelsaZaLogin.Properties.ss10_sync_logo_01.png"));
    }
}
