/*
 * Drives the game through the Play harness to check profile saving and loading, storage-device
 * warnings, level-select gating, two-player flight and losing on an empty tank. Each test builds a
 * new Play and then reads or changes Game1's static state, such as playerProfile and
 * cameraPosition, directly. Private fields are reached by reflection through Play.Get and
 * Play.Set. The save file is checked as raw bytes: an Int32 at offset 0 holding levels completed
 * and an Int32 at offset 4 holding a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Xunit;

namespace SpaceTaxi.Tests
{
    public class ProfileTests
    {
        [Fact]
        public void AWinSavesTheProfileTheNextStartLoadsItAndAFasterTimeReplacesIt()
        {
            // A fresh folder for each run means the second Play can only load the profile written
            // earlier in this test.
            string saves = Path.Combine(Path.GetTempPath(), "SpaceTaxiTests", Guid.NewGuid().ToString());
            string file = Path.Combine(saves, "CosmicCab", Environment.UserName + ".sav");
            Play play = new Play(false, saves);
            play.StartGame();
            // Waiting 100 frames before delivering makes this first time slower than the rerun
            // below, so the replacement check has a margin.
            play.Frames(100);
            play.Deliver(0);
            play.Deliver(1);
            byte[] saved = File.ReadAllBytes(file);
            Assert.Equal(1, BitConverter.ToInt32(saved, 0));
            int time = BitConverter.ToInt32(saved, 4);

            // A second Play on the same folder acts as the next start, and it must restore the
            // profile from the file.
            play = new Play(false, saves);
            Assert.Equal(1, Game1.playerProfile.levelsCompleted);
            Assert.Equal(new List<int> { time }, Game1.playerProfile.times);
            play.StartGame();
            play.Deliver(0);
            play.Deliver(1);
            // The rerun skips the 100-frame wait, so its time is lower and must overwrite the
            // stored one.
            Assert.True(BitConverter.ToInt32(File.ReadAllBytes(file), 4) < time);
        }

        [Fact]
        public void SavingWithNoDeviceWarnsAndAsksForOneAndADisconnectedDeviceWarns()
        {
            Play play = new Play(false);
            play.StartGame();
            // As after a cancelled device selection.
            Play.Set(typeof(Game1), "storageDevice_", null);
            Game1.selectDevice = false;
            play.Deliver(0);
            play.Deliver(1, 0);
            // Frames run until the end-game state, where the save is attempted with no device set.
            while (StateMachine.CurrState != StateMachine.STATE.END_GAME)
                play.Frames(1);
            Assert.Contains("\"You must pick a device to save your progress.\"", play.Screen);
            // Two more frames put the save file under StorageDevice.Root and clear the warning.
            play.Frames(2);
            Assert.True(File.Exists(Path.Combine(StorageDevice.Root, "CosmicCab", Environment.UserName + ".sav")));
            Assert.DoesNotContain("You must pick a device", play.Screen);
            // Setting Unplugged makes the very next frame show the disconnection warning.
            StorageDevice.Unplugged = true;
            play.Frames(1);
            Assert.Contains("\"Current storage device was disconnected. Restart the game", play.Screen);
        }

        [Fact]
        public void LevelSelectEnablesLevelsUpToThoseCompletedWithStarsBesideBeatenOnes()
        {
            Play play = new Play(false);
            // One completed level with a recorded time is enough to unlock level two and earn a
            // star beside level one.
            Game1.playerProfile.levelsCompleted = 1;
            Game1.playerProfile.times = new List<int> { 100000 };
            play.Choose(1);
            play.Until("Menus/LevelSelect, content/fonts/level1, content/fonts/level2");
            // The star button is drawn after the last level font.
            Assert.EndsWith("content/fonts/level12, content/fonts/star_button", play.Screen);
            // Two downward stick moves then A land on level two's load screen, so that level is
            // enabled.
            play.Stick(0, -1);
            play.Stick(0, -1);
            play.Pad(PlayerIndex.One, Vector2.Zero, 0, Buttons.A);
            play.Frames(1);
            Assert.Equal("Content/LevelData/LevelTwo/LoadScreen, Content/LoadScreen", play.Screen);
        }

        [Fact]
        public void TwoPlayersFlyTwoTaxisInOneViewAndTaxiTwoDeliversByTouch()
        {
            Play play = new Play();
            play.Choose(1);
            Taxi two = (Taxi)Play.Get(play.Level, "taxiTwo_");
            // With the taxis at -250 and -200, the camera X should sit at their midpoint, -225.
            play.Place(-250, 0);
            two.Position = new Vector3(-200, 0, 0);
            // Only player two's pad is pressed, so taxi two's rise comes from that input.
            play.Pad(PlayerIndex.Two, Vector2.Zero, 1);
            play.Frames(20);
            Assert.True(two.Position.Y > 2);
            Assert.InRange(Game1.cameraPosition.X, -226, -224);
            Assert.InRange(Game1.cameraPosition.Y, (play.Taxi.Position.Y + two.Position.Y) / 2 - 2, (play.Taxi.Position.Y + two.Position.Y) / 2 + 2);
            Vector3 customer = ((List<Game.Customer>)Play.Get(play.Level, "customers_"))[0].pos;
            // Moving taxi two onto the first customer raises customerCount_ to one after a single
            // frame.
            two.Position = customer;
            play.Frames(1);
            Assert.Equal(1, (int)Play.Get(play.Level, "customerCount_"));
            // A height of 600 is clamped to one below MAX_LEVEL_Y.
            two.Position = new Vector3(0, 600, 0);
            play.Frames(1);
            Assert.Equal(Game.MAX_LEVEL_Y - 1, two.Position.Y);

            // Start then Choose(1) restarts at level 0 and keeps the second taxi.
            play.Press(Buttons.Start);
            play.Choose(1);
            play.Frames(1);
            Assert.Equal(0, (int)Play.Get(play.Level, "levelNumber_"));
            Assert.NotNull(Play.Get(play.Level, "taxiTwo_"));
        }

        [Fact]
        public void AnEmptyTankLosesTheLevelWithTheFailCard()
        {
            Play play = new Play();
            play.StartGame();
            play.Place(-250, 0);
            // One unit of fuel runs out within 25 frames of thrust, and the fail card and lose
            // menu appear.
            play.Taxi.Fuel = 1;
            play.Pad(PlayerIndex.One, Vector2.Zero, 1);
            play.Frames(25);
            Assert.Contains("Content/HUD/fail, content/Menus/EndGameLose", play.Screen);
        }
    }
}
