/*
 * Checks the menus reached from start-up: the lines printed for splash, title and main menu, focus
 * movement and wrapping, going back, the options meter and switch, the credits and Exit. Each test
 * builds a Play, which presses Start at the title and stops at the main menu, then drives stick
 * and buttons a frame at a time.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using SpaceTaxi.MenuSystem;
using Xunit;

namespace SpaceTaxi.Tests
{
    public class MenuTests
    {
        [Fact]
        public void StartShowsTheSplashThenTheTitleAndStartSignsInToTheDemoMenu()
        {
            StringWriter printed = new StringWriter();
            TextWriter console = Console.Out;
            // Game.Tick prints a line each time the screen changes, so the captured output holds
            // one line per screen; finally puts the console back for later tests.
            Console.SetOut(printed);
            try
            {
                Play play = new Play();
                Assert.Contains("fonts/purchase", play.Screen);
            }
            finally
            {
                Console.SetOut(console);
            }
            string[] frames = printed.ToString().Split('\n');
            Assert.Contains("Menus/Splash", frames[0]);
            Assert.Contains("Menus/Title, content/fonts/pressStart", frames[1]);
            Assert.Contains("Menus/MainMenu", frames[2]);
            // Start signs player one in under the name of the account running the tests.
            Assert.Equal(Environment.UserName, Gamer.SignedInGamers[PlayerIndex.One].Gamertag);
        }

        [Fact]
        public void StickMovesFocusAndWrapsAChoosesBGoesBackAndMenusFadeIn()
        {
            Play play = new Play();
            // Up from the first button wraps to the last and down wraps back, so two steps down
            // still reach Options; after B the menu is still fading in.
            play.Stick(0, 1);
            play.Stick(0, -1);
            play.Choose(2);
            play.Until("Menus/Options");
            play.Press(Buttons.B);
            play.Until("Menus/MainMenu");
            Assert.InRange((float)Play.Get(typeof(Menu), "fadeTime_"), 1, 63);
        }

        [Fact]
        public void OptionsMeterSetsTheMusicVolumeAndTheSwitchTurnsVibrationOff()
        {
            Play play = new Play();
            play.Choose(2);
            play.Until("Menus/Options");
            // Stick left drops the volume meter from 1, set by Play, to 0.75 along with the menu
            // music; one step down is the vibration switch, which stick right turns off.
            play.Stick(-1, 0);
            Assert.Equal(0.75f, Game1.volume);
            Assert.Equal(0.75f, ((SoundEffectInstance)Play.Get(typeof(StateMachine), "menuMusicInstance_")).Volume);
            play.Stick(0, -1);
            play.Stick(1, 0);
            Assert.False(Game1.vibration);
        }

        [Fact]
        public void CreditsShowTheCredits()
        {
            Play play = new Play();
            play.Choose(3);
            play.Until("Menus/Credits, content/fonts/credits");
        }

        [Fact]
        public async Task ExitEndsTheProgram()
        {
            Play play = new Play();
            // Up wraps focus to Exit and A presses it, so Run's loop must end on its own within
            // five seconds.
            play.Stick(0, 1);
            play.Press(Buttons.A);
            await Task.Run(() => play.Game1.Run()).WaitAsync(TimeSpan.FromSeconds(5));
        }
    }
}
