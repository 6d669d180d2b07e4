/*
 * Chooses the row template for a bot item: an item whose Command is null is drawn with
 * TextTemplate, and any item with a Command is drawn with MenuTemplate.
 */
using soldaRo.Models.TelegramBot;
using Xamarin.Forms;

namespace soldaRo.TemplateSelectors
{
    public class TelegramBotMenuSelector : DataTemplateSelector
    {
        public DataTemplate MenuTemplate { get; set; }
        public DataTemplate TextTemplate { get; set; }
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var itemAction = (TelegramBotItemAction)item;
            if (itemAction.Command == null)
            {
                return TextTemplate;
            }
            return MenuTemplate;
        }
    }
}
