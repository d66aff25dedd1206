using System;
using System.Windows;
using System.Windows.Data;
using BelbeTia.Controls.WPF;

namespace Comrade.UI.WPF.Controls
{
    /// <summary>
    /// Bindings that give a property a value made from another one.
    /// </summary>
    public static class MultiBindingsHelper
    {
        /// <summary>
        /// A binding whose value is the image at uri, for an image property of target; the image
        /// is loaded once, when the binding is made.
        /// </summary>
        public static BindingBase UriToImageSource(Uri uri, FrameworkElement target)
        {
            Binding binding = new Binding();
            binding.Source = ImagePathConverter.ImageSourceFromPath(uri.AbsoluteUri);
            binding.Mode = BindingMode.OneTime;
            return binding;
        }
    }
}
