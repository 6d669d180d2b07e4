/*
 * Menu entry holding a title, a page type and constructor arguments that CreateView instantiates
 * by reflection.
 */
using System;
using Xamarin.Forms;

namespace soldaRo.ViewModels
{
    public class MenuItemViewModel
    {
        public object[] Param { get; }
        public string Title { get; }
        public Type Type { get; }
        public Command OpenMenuCommand { get; }
        public MenuItemViewModel(string title, Type type, params object[] param)
        {
            Title = title;
            Type = type;
            Param = param;
        }
        /// <summary>
        /// Type must derive from Page and have a constructor matching Param.
        /// </summary>
        public Page CreateView() => (Page)Activator.CreateInstance(Type, Param);
    }
}
