/*
 * XAML markup extension: Text, its content property, is a localization key, and ProvideValue
 * returns that key's text when the XAML is loaded.
 */
using System;
using soldaRo.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace soldaRo.MarkupExtensions
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return LocalizationService.Instance.GetLocalization(Text);
        }
    }
}
