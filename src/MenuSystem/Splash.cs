namespace SpaceTaxi.MenuSystem
{
    /// <summary>
    /// Splash.cs
    /// 
    /// Purpose: Class that handles splash screen updatign. It shows a splash screen for a certain amount of time and then it switches
    /// to the designated menu.
    /// </summary>
    class Splash : MenuItem
    {

        /// <summary>
        /// Time the this splash sreen should be shown
        /// </summary>
        private int time_;

        /// <summary>
        /// Next menu to switch to
        /// </summary>
        private string nextMenu_;

        /// <summary>
        /// Constructor to set the time and the menu to switch to
        /// </summary>
        public Splash(int time, string nextMenu)
        {
            time_ = time;
            nextMenu_ = nextMenu;
        }
        /// <summary>
        /// Update method to decrease the time it should stay open
        /// </summary>
        public void update()
        {
            // The menu switch happens only on the exact step where the count reaches zero. A
            // starting time of zero or less counts down past zero and never switches.
            time_--;
            if (time_ == 0)
            {
                Menu.loadNextMenu(nextMenu_);
            }
        }


        /// <summary>
        /// Used in overrided MenuItem class. No need for anything bt an empty method
        /// </summary>
        public void draw()
        {

        }
    }

}
