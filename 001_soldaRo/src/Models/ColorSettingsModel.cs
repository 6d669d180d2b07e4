/*
 * Holds two colour values, each kept as a string.
 */
namespace soldaRo.Models
{
    public class ColorSettingsModel
    {
        public string PreviewColor { get; set; }

        public string CurrentColor { get; set; }
    }
}
