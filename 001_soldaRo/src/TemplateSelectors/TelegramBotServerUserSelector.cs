/*
 * Chooses the row template for a bot server-user item by its Text: null or empty Text selects
 * ServerTemplate, and any other Text selects TextTemplate.
 */
using soldaRo.Models.TelegramBot;
using System;
using Xamarin.Forms;

namespace soldaRo.TemplateSelectors
{
    public class TelegramBotServerUserSelector : DataTemplateSelector
    {
        public DataTemplate ServerTemplate { get; set; }
        public DataTemplate TextTemplate { get; set; }
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var itemServer = (TelegramBotServerUser)item ;
            if (String.IsNullOrEmpty(itemServer.Text))
                return ServerTemplate;
            else
                return TextTemplate;
        }
    }
}
