/*
 * Loads the embedded Lato regular and bold font files into one private font collection the first
 * time the class is touched, then serves Font objects built from that collection through read-only
 * properties. LoadFontFamilies runs once, from the static field initialiser. Each getter calls
 * CreateFont, which picks the family by name and checks the font by measuring it. If measuring
 * throws ArgumentException, CreateFont returns an installed font of the same name instead. Every
 * property read builds a new Font, so the caller owns each instance.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using System.Reflection;

namespace GlobalUI
{
    public static class FontsManager
    {
        /// <summary>
        /// Shared by all getters for the life of the process; filled before any property can run.
        /// </summary>
        private static readonly PrivateFontCollection _fontCollection = LoadFontFamilies();

        #region Getters:
        public static Font LatoBold21 { get { return CreateFont(_fontCollection, "Lato", 21, FontStyle.Bold); } }
        public static Font LatoBold18 { get { return CreateFont(_fontCollection, "Lato", 18, FontStyle.Bold); } }
        public static Font LatoBold14 { get { return CreateFont(_fontCollection, "Lato", 14, FontStyle.Bold); } }
        public static Font LatoBold12 { get { return CreateFont(_fontCollection, "Lato", 12, FontStyle.Bold); } }
        public static Font LatoBold11 { get { return CreateFont(_fontCollection, "Lato", 11, FontStyle.Bold); } }
        public static Font LatoBold10 { get { return CreateFont(_fontCollection, "Lato", 10, FontStyle.Bold); } }
        public static Font LatoBold8 { get { return CreateFont(_fontCollection, "Lato", 8, FontStyle.Bold); } }
        public static Font LatoBold9 { get { return CreateFont(_fontCollection, "Lato", 9, FontStyle.Bold); } }
        public static Font Lato6 { get { return CreateFont(_fontCollection, "Lato", 6, FontStyle.Regular); } }
        public static Font Lato7 { get { return CreateFont(_fontCollection, "Lato", 7, FontStyle.Regular); } }
        public static Font Lato8 { get { return CreateFont(_fontCollection, "Lato", 8, FontStyle.Regular); } }
        public static Font Lato9 { get { return CreateFont(_fontCollection, "Lato", 9, FontStyle.Regular); } }
        public static Font Lato10 { get { return CreateFont(_fontCollection, "Lato", 10, FontStyle.Regular); } }
        public static Font Lato11 { get { return CreateFont(_fontCollection, "Lato", 11, FontStyle.Regular); } }
        public static Font Lato12 { get { return CreateFont(_fontCollection, "Lato", 12, FontStyle.Regular); } }
        public static Font Lato8Underline { get { return CreateFont(_fontCollection, "Lato", 8, FontStyle.Underline); } }

        /// <summary>
        /// 8.25 points sits between Lato8 and Lato9.
        /// </summary>
        public static Font Lato85 { get { return CreateFont(_fontCollection, "Lato", 8.25f, FontStyle.Regular); } }
        public static Font LatoBold85 { get { return CreateFont(_fontCollection, "Lato", 8.25f, FontStyle.Bold); } }

        #endregion

        static PrivateFontCollection LoadFontFamilies()
        {
            PrivateFontCollection collection = new PrivateFontCollection();
            // A name with no matching resource yields a null stream, and that file is skipped.
            string[] fontResources = { "GlobalUI.Resources.Lato-Regular.ttf", "GlobalUI.Resources.Lato-Bold.ttf" };

            foreach (var name in fontResources)
            {
                try
                {
                    // The using declaration disposes the stream when each loop pass leaves the try
                    // block.
                    using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name);

                    if (stream is not null)
                    {
                        // The cast to int limits a resource to int.MaxValue bytes.
                        int dataLength = (int)stream.Length;
                        // AddMemoryFont takes an unmanaged pointer, so the bytes are copied into a
                        // CoTaskMem block first.
                        IntPtr fontData = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(dataLength);
                        byte[] fontDataArray = new byte[stream.Length];
                        stream.Read(fontDataArray, 0, dataLength);
                        System.Runtime.InteropServices.Marshal.Copy(fontDataArray, 0, fontData, dataLength);
                        // This count is taken before adding, so the loop below can detect the new
                        // family.
                        int previousLength = collection.Families.Length;
                        collection.AddMemoryFont(fontData, dataLength);
                        //Bug! Without this almost instantaneous iteration, AddMemoryFont silently fails:
                        for (int i = 0; collection.Families.Length != previousLength + 1 && i < 50; i++)
                        {
                            // The loop re-adds until the family count has grown by exactly one. It
                            // stops after 50 tries with a 50 ms sleep each, so it waits at most
                            // about 2.5 s per resource.
                            collection.AddMemoryFont(fontData, dataLength);
                            System.Threading.Thread.Sleep(50);
                        }

                        System.Runtime.InteropServices.Marshal.FreeCoTaskMem(fontData);
                    }


                }
                catch
                {

                }



            }

            // If a resource is missing or throws, the collection simply holds fewer families.
            return collection;
        }

        static Font CreateFont(PrivateFontCollection fontCollection, string name, float size, FontStyle style)
        {
            // The family is matched on an exact, case-sensitive Name. FirstOrDefault gives null
            // when the name is absent.
            Font font = new Font(fontCollection.Families.Where(s => s.Name == name).FirstOrDefault(), size, style, GraphicsUnit.Point);
            try
            {
                // The discard only forces a measurement, so any failure shows up here rather than
                // at the caller's first use.
                _ = font.Height;
                return font;
            }
            catch (ArgumentException)
            {
                // libgdiplus (Mono) cannot measure a font of a private collection
                // (FontFamilyNotFound): the installed copy of the typeface (fonts-lato) is used.
                font.Dispose();
                return new Font(name, size, style, GraphicsUnit.Point);
            }
        }

        public static void Cleanup()
        {
        }
    }
}
