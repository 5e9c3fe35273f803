// Strongly typed access to Resources.resx (kept in the form the resx designer generates).
namespace DorbeRix.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ??= new global::System.Resources.ResourceManager("DorbeRix.Properties.Resources", typeof(Resources).Assembly);

        internal static global::System.Globalization.CultureInfo Culture
        {
            get => resourceCulture;
            set => resourceCulture = value;
        }

        internal static System.Drawing.Bitmap up16 => (System.Drawing.Bitmap)ResourceManager.GetObject("up16", resourceCulture);

        internal static System.Drawing.Bitmap down16 => (System.Drawing.Bitmap)ResourceManager.GetObject("down16", resourceCulture);

        internal static System.Drawing.Bitmap Help_Icon_32 => (System.Drawing.Bitmap)ResourceManager.GetObject("Help_Icon_32", resourceCulture);

        internal static System.Drawing.Bitmap Ribbon_32 => (System.Drawing.Bitmap)ResourceManager.GetObject("Ribbon_32", resourceCulture);

        internal static System.Drawing.Bitmap Ribbon_16 => (System.Drawing.Bitmap)ResourceManager.GetObject("Ribbon_16", resourceCulture);

        internal static System.Drawing.Bitmap GetOutFromFlat => (System.Drawing.Bitmap)ResourceManager.GetObject("GetOutFromFlat", resourceCulture);

        internal static System.Drawing.Bitmap UploadToTorbeLor => (System.Drawing.Bitmap)ResourceManager.GetObject("UploadToTorbeLor", resourceCulture);

        internal static System.Drawing.Bitmap OpenGoogleSheet => (System.Drawing.Bitmap)ResourceManager.GetObject("OpenGoogleSheet", resourceCulture);
    }
}
