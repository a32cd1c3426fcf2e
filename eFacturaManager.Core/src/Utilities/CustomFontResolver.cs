/*
 * Supplies PdfSharpCore with font data from TrueType files embedded in this assembly.
 * ResolveTypeface turns a family name and bold flag into a face name such as "Arial#bold".
 * PdfSharpCore later passes that face name to GetFont, which lowercases it and loads the matching
 * embedded resource. Only Arial, Times New Roman and Verdana are covered, each in regular and
 * bold. Italic is ignored, and unknown names yield null.
 */
using PdfSharpCore.Fonts;
using System.Reflection;

namespace eFacturaManager.Core.Utilities
{
    public class CustomFontResolver : IFontResolver
    {
        public string DefaultFontName => "Verdana";

        public byte[] GetFont(string faceName)
        {
            // FaceName will be the name of the font, possibly including style information
            switch (faceName.ToLower())
            {
                case "arial":
                    // Each resource name must match the embedded file's manifest name, that is,
                    // namespace plus folder path; otherwise LoadFontData returns null.
                    return LoadFontData("eFacturaManager.Core.Fonts.Arial.ttf");
                case "arial#bold":
                    return LoadFontData("eFacturaManager.Core.Fonts.ArialBold.ttf");
                case "times new roman":
                    return LoadFontData("eFacturaManager.Core.Fonts.TimesNewRoman.ttf");
                case "times new roman#bold":
                    return LoadFontData("eFacturaManager.Core.Fonts.TimesNewRomanBold.ttf");
                case "verdana":
                    return LoadFontData("eFacturaManager.Core.Fonts.Verdana.ttf");
                case "verdana#bold":
                    return LoadFontData("eFacturaManager.Core.Fonts.VerdanaBold.ttf");
                default:
                    return null; // Fallback font will be used
            }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            // Simple fallback resolution logic
            string fontName = familyName.ToLower();
            string fontStyle = "";
            if (isBold) fontStyle += "#bold"; // No italic version considered in this simplified resolver

            switch (fontName)
            {
                case "times new roman":
                    return new FontResolverInfo("Times New Roman" + fontStyle);
                case "arial":
                    return new FontResolverInfo("Arial" + fontStyle);
                case "verdana":
                    return new FontResolverInfo("Verdana" + fontStyle);
                default:
                    return null; // This will fall back to the platform font resolver
            }
        }

        private byte[] LoadFontData(string resourceName)
        {
            var assembly = Assembly.GetExecutingAssembly();
            using (var stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null) return null;
                // The buffer is sized to the resource's full length, so the font file comes back
                // as a single array.
                var buffer = new byte[stream.Length];
                stream.Read(buffer, 0, buffer.Length);
                return buffer;
            }
        }


    }
}
