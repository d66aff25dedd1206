/*
 * Routed command that is enabled only for an int profile ID. It turns that ID into a player page
 * address and opens it through ApplicationState.GotoURL.
 */
using System;

namespace Comrade.UI.WPF
{
    public class ArenaChallengeCommand : ComradeRoutedCommand
    {
        protected override bool OnCanExecute(object parameter)
        {
            return parameter is int;
        }

        protected override void OnExecute(object parameter)
        {
            int profileId;
            if (parameter is int)
                profileId = (int)parameter;
            else
                return;

            // The ID fills the only format slot, at the end of the query, so 1234 yields an
            // address ending in =1234.
            ApplicationState.GotoURL(String.Format("http://arena.gamenet.example/players/profileId/default.aspx?profid={0}", profileId));
        }
    }
}
