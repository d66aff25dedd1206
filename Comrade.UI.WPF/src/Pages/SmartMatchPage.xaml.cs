/*
 * Hosts a smart-match control and hands it an option and a parameter. Navigation parameters can
 * arrive before or after the page loads. ApplyNavigationParams stores them and applies them
 * immediately only when the page is loaded. OnLoaded applies the stored set, so every load
 * re-initializes the control with the latest parameters.
 */
namespace Comrade.UI.WPF.Pages
{
    using Comrade;
    using Comrade.UI.WPF;
    using Comrade.UI.WPF.SmartMatch;
    using BelbeTia;
    using BelbeTia.Core;
    using BelbeTia.Servers;
    using System.Windows;
    using System.Windows.Controls;

    public partial class SmartMatchPage : Page
    {
        /// <summary>
        /// True between the Loaded and Unloaded events.
        /// </summary>
        private bool _loaded;
        private SmartMatchPageNavigationParams _param;
        public static readonly DependencyProperty ServiceIDProperty =
            DependencyProperty.Register("ServiceID", typeof(int), typeof(SmartMatchPage));

        public int ServiceID
        {
            get { return (int)GetValue(ServiceIDProperty); }
            set { SetValue(ServiceIDProperty, value); }
        }

        public SmartMatchPage()
        {
            InitializeComponent();
        }

        public void ApplyNavigationParams(SmartMatchPageNavigationParams param)
        {
            if (_loaded)
                ApplyNavigationParamsInternal(param);
            // Stored even when already applied, so a later reload applies the same parameters
            // again.
            _param = param;
        }

        private void ApplyNavigationParamsInternal(SmartMatchPageNavigationParams param)
        {
            // Passes the option and the untyped parameter to the hosted control's Initialize.
            control.Initialize(param.Option, param.Param);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _loaded = true;

            if (_param != null)
                ApplyNavigationParamsInternal(_param);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            _loaded = false;
        }
    }
    /// <summary>
    /// Carries an option and an untyped parameter, for example the Game that the game list passes
    /// in.
    /// </summary>
    public class SmartMatchPageNavigationParams
    {
        public SmartMatchPageOptions Option
        {
            get;
            set;
        }
        public object Param
        {
            get;
            set;
        }

        public SmartMatchPageNavigationParams() { }
        public SmartMatchPageNavigationParams(SmartMatchPageOptions option, object param)
        {
            Option = option;
            Param = param;
        }
    }
}
