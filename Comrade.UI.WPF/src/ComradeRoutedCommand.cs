/*
 * Base class for the application's commands, plus the attached HandleCommands property that makes
 * them run. Setting HandleCommands to true on a UIElement registers two CommandManager handlers on
 * that element. When a CanExecute or Executed routed event for a ComradeRoutedCommand reaches it,
 * the handlers call the command's own OnCanExecute or OnExecute. Subclasses only implement those
 * two methods, and events for other command types are left as they are.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Comrade.UI.WPF
{
    public abstract class ComradeRoutedCommand : RoutedUICommand
    {
        public static readonly DependencyProperty HandleCommandsProperty = DependencyProperty.RegisterAttached(
            "HandleCommands", typeof(bool), typeof(ComradeRoutedCommand), new UIPropertyMetadata(false, 
                new PropertyChangedCallback(OnHandleCommandsPropertyChanged)));

        public static bool GetHandleCommands(DependencyObject obj)
        {
            return (bool)obj.GetValue(HandleCommandsProperty);
        }

        public static void SetHandleCommands(DependencyObject obj, bool value)
        {
            obj.SetValue(HandleCommandsProperty, value);
        }

        /// <summary>
        /// WPF calls this only when the value changes, so true adds both handlers once and false
        /// removes them. A target that is not a UIElement throws ArgumentException.
        /// </summary>
        private static void OnHandleCommandsPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            bool newValue = (bool)e.NewValue;
            
            UIElement uiElement = o as UIElement;
            if (uiElement == null)
                throw new ArgumentException("Target object must be a UIElement.");
            if (newValue)
            {
                CommandManager.AddCanExecuteHandler(uiElement, HandleCanExecute);
                CommandManager.AddExecutedHandler(uiElement, HandleExecuted);
            }
            else
            {
                CommandManager.RemoveCanExecuteHandler(uiElement, HandleCanExecute);
                CommandManager.RemoveExecutedHandler(uiElement, HandleExecuted);
            }            
        }

        private static void HandleCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ComradeRoutedCommand command = e.Command as ComradeRoutedCommand;
            if (command != null)
            {
                e.CanExecute = command.OnCanExecute(e.Parameter);
            }
        }

        private static void HandleExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ComradeRoutedCommand command = e.Command as ComradeRoutedCommand;
            if (command != null)
            {
                // These two commands receive the full ExecutedRoutedEventArgs, so their OnExecute
                // must cast it back. All others get only e.Parameter, and OnCanExecute always gets
                // e.Parameter.
                if (command is GoToLocationCommand || command is ShowGamesCommand)
                    command.OnExecute(e);
                else
                    command.OnExecute(e.Parameter);
                // Marking the event handled stops it from routing further once a
                // ComradeRoutedCommand has run.
                e.Handled = true;
            }
        }


        protected abstract bool OnCanExecute(object parameter);
        protected abstract void OnExecute(object parameter);
    }
}
