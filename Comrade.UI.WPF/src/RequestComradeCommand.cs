/*
 * Routed command that opens the request form for a profile given as an int ID, a Profile or a
 * Person. A Profile is resolved to a Person through App.State.PeopleManager, so both object forms
 * follow the same rules. Each path that does not return early ends in App.State.ShowRequestComrade
 * with an int ID.
 */
using BelbeTia.Presence;

namespace Comrade.UI.WPF
{
    public class RequestComradeCommand : ComradeRoutedCommand
    {
        protected override bool OnCanExecute(object parameter)
        {
            if (parameter is int)
            {
                // Only positive IDs qualify, so 0 and -1 leave the command disabled. Ints skip the
                // ambassador and buddy checks.
                return (int)parameter > 0;
            }
            else
            {
                Person person = null;
                if (parameter is Profile)
                {
                    Profile profile = (Profile)parameter;
                    person = App.State.PeopleManager.GetPerson(profile.ID);
                }
                if (parameter is Person)
                {
                    person = (Person)parameter;                    
                }

                // Ambassadors and existing buddies cannot be requested, and an unresolved profile
                // also disables the command.
                if (person == null)
                    return false;
                else if (person.IsAmbassador)
                    return false;
                else if (person.IsBuddy)
                    return false;
                else
                    return true;
            }
        }

        protected override void OnExecute(object parameter)
        {
            if (parameter is int)
            {
                App.State.ShowRequestComrade((int)parameter);
            }
            else
            {
                Person person = null;
                if (parameter is Profile)
                {
                    Profile profile = (Profile)parameter;
                    person = App.State.PeopleManager.GetPerson(profile.ID);
                }
                if (parameter is Person)
                {
                    person = (Person)parameter;
                }
                
                if (person == null)
                    return;

                App.State.ShowRequestComrade(person.ID);
            }
        }
    }
}
