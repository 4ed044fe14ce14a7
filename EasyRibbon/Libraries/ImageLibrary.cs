using EasyRibbon.Definitions;

namespace EasyRibbon.Libraries
{
    public static class ImageLibrary
    {
        /// <summary>
        /// The cell at column x, row y of SharePoint's formatmap sprites.
        /// </summary>
        public static ImageDefinition GetStandardImage(int x, int y)
        {
            return new ImageDefinition
            {
                Url16 = "/_layouts/15/1033/images/formatmap16x16.png",
                Url32 = "/_layouts/15/1033/images/formatmap32x32.png",
                X = x,
                Y = y
            };
        }
    }
}
