using System;
using BelbeTia.Services;

namespace Comrade.UI.WPF
{
    /// <summary>
    /// Opens a file search for the game; it needs a Service parameter.
    /// </summary>
    public class BrowseGameFilesCommand : ComradeRoutedCommand
    {
        protected override bool OnCanExecute(object parameter)
        {
            return parameter is Service;
        }

        protected override void OnExecute(object parameter)
        {
            Service service = parameter as Service;
            if (service == null)
                return;

            // CommonName is URL-encoded, so symbols such as & # + stay part of the search term.
            ApplicationState.GotoURL(String.Format("http://www.fileplanet.com/search.aspx?q={0}", Uri.EscapeDataString(service.CommonName)));
        }
    }
}
