/*
 * Holds one named section of row view models, in order, for the grouped settings list;
 * DisplayHeader is true unless a section turns it off.
 */
using System.Collections.Generic;

namespace soldaRo.ViewModels.TelegramBot
{
    public class TelegramBotMetricGroupViewModel : List<TelegramBotMetricGroupItemViewModel>
    {
        public string Name { get; set; }

        public bool DisplayHeader { get; set; } = true;

        public TelegramBotMetricGroupViewModel(IEnumerable<TelegramBotMetricGroupItemViewModel> items) : base(items)
        {
        }
        public TelegramBotMetricGroupViewModel()
        {
        }
    }
}
