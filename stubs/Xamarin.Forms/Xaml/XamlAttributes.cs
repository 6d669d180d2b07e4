// Part of the Xamarin.Forms stand-in (XAML): the attributes and interfaces of Xamarin.Forms.Xaml that the app and its generated code use.
using System;

namespace Xamarin.Forms.Xaml
{
    [Flags]
    public enum XamlCompilationOptions
    {
        Skip = 1 << 0,
        Compile = 1 << 1
    }

    // Accepted and ignored: this stand-in always loads XAML at run time.
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions)
        {
            XamlCompilationOptions = xamlCompilationOptions;
        }

        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class XamlFilePathAttribute : Attribute
    {
        public XamlFilePathAttribute(string filePath = "")
        {
            FilePath = filePath;
        }

        public string FilePath { get; }
    }

    // Written by the build step (Xamarin.Forms.targets): which embedded resource holds the XAML of a type.
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class XamlResourceIdAttribute : Attribute
    {
        public XamlResourceIdAttribute(string resourceId, string path, Type type)
        {
            ResourceId = resourceId;
            Path = path;
            Type = type;
        }

        public string ResourceId { get; }

        public string Path { get; }

        public Type Type { get; }
    }

    public interface IMarkupExtension
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }

    // {OnPlatform iOS=...}: the app runs as Android and gives no Android value, so the target gets its type's default.
    public class OnPlatformExtension : IMarkupExtension
    {
        public object iOS { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider) => null;
    }
}
