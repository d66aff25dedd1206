/*
 * User control that exposes a BuddyItem built from the globally selected profile. Profile stays
 * null until initProfile has run with a selected profile. initProfile also copies that selection
 * into Globals.Profile.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using BelbeTia.Core;
using Comrade.UI.WPF;
using Comrade.Functions;
using BelbeTia.Servers;
using Comrade.UI.WPF.Controls;
using Comrade.UI.WPF.Pages;
using System.Windows.Media.Effects;

namespace Comrade.UI.WPF.Controls
{
    public partial class HomeControl2 : System.Windows.Controls.UserControl
    {
        private BuddyItem buddyItem;


        public HomeControl2()
        {
            InitializeComponent();
        }
        public BuddyItem Profile
        {
            get
            {
                return buddyItem;
            }

        }
       
        
        
        
        
        
        public void initProfile()
        {
            if (Globals.SelectedProfile != null)
            {
                // With no selected profile, both the earlier buddyItem and Globals.Profile are
                // left unchanged.
                buddyItem = new BuddyItem(Globals.SelectedProfile);
                Globals.Profile = Globals.SelectedProfile;
                Console.WriteLine(buddyItem.Profile.NickName);
            }
        }
        
        
    }
}
