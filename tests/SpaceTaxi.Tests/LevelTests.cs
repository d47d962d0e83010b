/*
 * Exercises level play end to end. Each test builds a fresh Play, which boots the game to the main
 * menu, then holds pad buttons or moves the taxi directly and advances frames with Tick. It checks
 * the printed screen line and private fields read or written by reflection through Play.Get and
 * Play.Set. Much of the checked state is static, such as StateMachine.CurrState, Game.Capsule and
 * Game1.cameraPosition, and the assembly turns off parallel test runs. Positions and expected
 * numbers fit level zero unless a test loads another level with StateMachine.newGame.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace SpaceTaxi.Tests
{
    public class LevelTests
    {
        [Fact]
        public void StartGameShowsTheLevelCardThenLoadsAndPlaysLevelZero()
        {
            Play play = new Play();
            // A is held over the first main-menu button, StartGame; after one frame the level card
            // is the only texture drawn, hence the exact match.
            play.Pad(PlayerIndex.One, Vector2.Zero, 0, Buttons.A);
            play.Frames(1);
            Assert.Equal("Content/HUD/purchase", play.Screen);
            // Releasing A lets the level load within two frames; level zero has 16 line segments
            // and 2 customers.
            play.Release();
            play.Frames(2);
            Assert.Equal(StateMachine.STATE.GAME, StateMachine.CurrState);
            Assert.Equal(16, play.Level.lineSegments_.Count);
            Assert.Equal(2, ((List<Game.Customer>)Play.Get(play.Level, "customers_")).Count);
            Assert.Contains("Content/LevelData/textures/background, Content/HUD/fuel", play.Screen);
        }

        [Fact]
        public void ThrustUsesFuelTheStickTurnsYStopsAndTheCameraFollows()
        {
            Play play = new Play();
            play.StartGame();
            // Fuel is reset so the cost of thrust can be measured: 40 frames of full trigger with
            // a centred stick leave 198 fuel, and the taxi rises with x still at -250.
            play.Place(-250, 0);
            play.Taxi.Fuel = Taxi.FUEL_START_AMOUNT;
            play.Pad(PlayerIndex.One, Vector2.Zero, 1);
            play.Frames(40);
            Assert.Equal(198, play.Taxi.Fuel, 2);
            Assert.True(play.Taxi.Position.Y > 10);
            Assert.Equal(-250, play.Taxi.Position.X, 2);
            // Stick right while thrusting carries the taxi past x -249 within 20 frames.
            play.Pad(PlayerIndex.One, new Vector2(1, 0), 1);
            play.Frames(20);
            Assert.True(play.Taxi.Position.X > -249);
            // Y without thrust stops the climb: one frame later Move.Y holds a single step of
            // gravity, and the camera has followed the taxi above y 0.
            play.Pad(PlayerIndex.One, Vector2.Zero, 0, Buttons.Y);
            play.Frames(1);
            Assert.Equal(-Taxi.GRAVITY, play.Taxi.Move.Y, 3);
            Assert.True(Game1.cameraPosition.Y > 0);
        }

        [Fact]
        public void AWallHitBouncesTheTaxiAndCostsHealthAndAnObstacleMovesAndPushes()
        {
            Play play = new Play();
            play.StartGame();
            // Moving right at 3 per frame from (-165, -200), the taxi hits a wall within 5 frames:
            // its horizontal speed turns negative and it loses health.
            play.Place(-165, -200);
            play.Taxi.Move = new Vector2(3, 0);
            play.Frames(5);
            Assert.True(play.Taxi.Move.X < 0);
            Assert.True(play.Taxi.Health < Taxi.MAX_HEALTH);

            // Level one loads in two frames with a single moving obstacle; after 20 frames the
            // block stands at x -30 and has pushed the taxi, set down at x -40, left past -45.
            StateMachine.newGame(1);
            play.Frames(2);
            MovingObstacle block = ((List<MovingObstacle>)Play.Get(play.Level, "obstacles_")).Single();
            play.Place(-40, 0);
            play.Frames(20);
            Assert.Equal(-30, ((Vector3)Play.Get(block, "pos_")).X, 1);
            Assert.True(play.Taxi.Position.X < -45);
        }
    
        [Fact]
        public void ACustomerIsPickedUpLaunchedCaughtAgainAndDeliveredWithArrowsPointingTheWay()
        {
            Play play = new Play();
            play.StartGame();
            // The lists are read once, so the later checks rely on the level updating these same
            // lists.
            List<Sprite> customerArrows = (List<Sprite>)Play.Get(play.Level, "customerIndicators_");
            List<Sprite> endpointArrows = (List<Sprite>)Play.Get(play.Level, "endpointIndicators_");
            Assert.All(customerArrows, arrow => Assert.Equal(1, arrow.Alpha));
            // The first customer waits at (-250, -300): two frames later the taxi carries it and
            // the first endpoint arrow shows.
            play.Place(-250, -300);
            play.Frames(2);
            Assert.True(play.Taxi.HasCustomer);
            Assert.Equal(1, endpointArrows[0].Alpha);
            // The arrows draw without depth, and the shared sprite shader is set back after them.
            Assert.Same(Game1.spriteEffect.Techniques[0], Game1.spriteEffect.CurrentTechnique);
            // A launches the capsule (Press spends two frames); after 60 frames the taxi is moved
            // onto it and catches it in one frame.
            play.Press(Buttons.A);
            Assert.True(Game.Capsule.Active);
            play.Frames(60);
            play.Place(Game.Capsule.Position.X, Game.Capsule.Position.Y);
            play.Frames(1);
            Assert.True(play.Taxi.HasCustomer);
            Assert.False(Game.Capsule.Active);
            // Launched from (200, -438), the capsule is delivered within 30 frames: the count
            // becomes 1, the first customer's arrow hides and the second's stays.
            play.Place(200, -438);
            play.Press(Buttons.A);
            play.Frames(30);
            Assert.False(Game.Capsule.Active);
            Assert.Equal(1, (int)Play.Get(play.Level, "customerCount_"));
            Assert.Equal(0, customerArrows[0].Alpha);
            Assert.Equal(1, customerArrows[1].Alpha);
        }

        [Fact]
        public void ARefuelPointRefuelsAndRepairs()
        {
            Play play = new Play();
            play.StartGame();
            // The taxi stays where level zero starts it; in 200 frames fuel climbs from 100 to
            // about 200 and health from 40 to about 50, each within a narrow range.
            play.Taxi.Fuel = 100;
            play.Taxi.Health = 40;
            play.Frames(200);
            Assert.InRange(play.Taxi.Fuel, 200, 200.6f);
            Assert.InRange(play.Taxi.Health, 50, 50.07f);
        }

        [Fact]
        public void TheLastDeliveryWinsWithAStarCardAndTryAgainRestarts()
        {
            Play play = new Play();
            play.StartGame();
            // Both deliveries end level zero with the win card and three buttons; stick right
            // moves focus to try again, which restarts with no deliveries.
            play.Deliver(0);
            play.Deliver(1);
            Assert.Equal(StateMachine.STATE.END_GAME, StateMachine.CurrState);
            Assert.Contains("Content/HUD/threeStar, content/Menus/EndGameWin, content/HUD/nextLevel, content/HUD/tryAgain, content/HUD/mainmenu", play.Screen);
            play.Stick(1, 0);
            play.Press(Buttons.A);
            play.Frames(1);
            Assert.Equal(StateMachine.STATE.GAME, StateMachine.CurrState);
            Assert.Equal(0, (int)Play.Get(play.Level, "customerCount_"));
        }

        [Fact]
        public void RunningOutOfHealthOrTimeLosesAndTheLoseMenuRetriesOrQuits()
        {
            Play play = new Play();
            play.StartGame();
            // Zero health loses on the next frame; A on the lose menu's focused button retries.
            play.Taxi.Health = 0;
            play.Frames(1);
            Assert.Contains("Content/HUD/destroy, content/Menus/EndGameLose", play.Screen);
            play.Press(Buttons.A);
            play.Frames(1);
            Assert.Equal(StateMachine.STATE.GAME, StateMachine.CurrState);
            // The timer pushed to 499990 runs out on the next frame; stick right then A quits to
            // the main menu.
            Play.Set(play.Level, "timer_", 499990f);
            play.Frames(1);
            Assert.Contains("Content/HUD/fail, content/Menus/EndGameLose", play.Screen);
            play.Stick(1, 0);
            play.Press(Buttons.A);
            play.Until("Menus/MainMenu");
        }

        [Fact]
        public void TheHudShowsBarsAndTheCountdownAndPulsesAndBeepsWhenLow()
        {
            Play play = new Play();
            play.StartGame();
            Assert.Contains("Content/HUD/fuel, Content/HUD/lbl_fuel, Content/HUD/health, Content/HUD/lbl_ship, Content/HUD/lbl_time, content/fonts/ingame_counter", play.Screen);
            Hud hud = (Hud)Play.Get(play.Level, "HUD_");
            // Moved away from the start, where fuel and health refill, the low values hold: after
            // 12 frames the health bar's alpha is 15 with its beep playing, and 13 frames later
            // the fuel bar's is 5.
            play.Place(-250, 300);
            play.Taxi.Fuel = 40;
            play.Taxi.Health = 10;
            play.Frames(12);
            Assert.Equal(15, ((Color)Play.Get(hud, "healthBarColour_")).A);
            Assert.Equal(SoundState.Playing, ((SoundEffectInstance)Play.Get(hud, "criticalHealthBeepInstance_")).State);
            play.Frames(13);
            Assert.Equal(5, ((Color)Play.Get(hud, "fuelBarColour_")).A);
            Assert.Equal(SoundState.Playing, ((SoundEffectInstance)Play.Get(hud, "criticalBeepInstance_")).State);
        }

        [Fact]
        public void StartPausesAndThePauseMenuResumesRestartsOpensOptionsAndQuits()
        {
            Play play = new Play();
            play.StartGame();
            // Start shows the pause card and menu; A on its first button resumes.
            play.Press(Buttons.Start);
            Assert.Contains("Content/HUD/paused, content/Menus/DemoPause", play.Screen);
            play.Press(Buttons.A);
            Assert.Equal(StateMachine.STATE.GAME, StateMachine.CurrState);
            play.Press(Buttons.Start);
            play.Choose(2);
            play.Until("Menus/PauseOptions");
            play.Press(Buttons.B);
            // The trailing comma keeps a screen still showing Menus/PauseOptions, which contains
            // Menus/Pause, from matching.
            play.Until("Menus/Pause,");
            // One step down restarts into GAME; three steps down quit to the main menu.
            play.Choose(1);
            play.Frames(1);
            Assert.Equal(StateMachine.STATE.GAME, StateMachine.CurrState);
            play.Press(Buttons.Start);
            play.Choose(3);
            play.Until("Menus/MainMenu");
        }

        [Fact]
        public void TrialLevelsLeadToThePurchaseMenuAndAfterTheLastOneToTheCredits()
        {
            Play play = new Play();
            play.StartGame();
            // Play runs in trial mode; after both deliveries, A leads to the purchase menu.
            play.Deliver(0);
            play.Deliver(1);
            play.Press(Buttons.A);
            play.Until("Menus/Purchase");
            // A there leaves trial mode on and the menu up; B goes on to a level with one moving
            // obstacle.
            play.Press(Buttons.A);
            play.Frames(1);
            Assert.True(Guide.IsTrialMode);
            Assert.Contains("Menus/Purchase", play.Screen);
            play.Press(Buttons.B);
            play.Frames(1);
            Assert.Single((List<MovingObstacle>)Play.Get(play.Level, "obstacles_"));
            // Next comes a level with one gravity source, and after delivering there A shows the
            // credits.
            play.Deliver(0);
            play.Press(Buttons.A);
            play.Press(Buttons.B);
            play.Frames(1);
            Assert.Single((List<Game.GravitySource>)Play.Get(play.Level, "gravitySources_"));
            play.Deliver(0);
            play.Press(Buttons.A);
            play.Until("Menus/Credits");
        }

        [Fact]
        public void MenuMusicAndLevelSongsLoopAtTheSetVolumeWithAnIntroAboveLevelSeven()
        {
            // Play(false) runs the full version, where the menu loop plays from the start; level
            // 10 opens with the intro song, then one frame later the looping level song.
            Play play = new Play(false);
            Assert.Equal(SoundState.Playing, ((SoundEffectInstance)Play.Get(typeof(StateMachine), "menuMusicInstance2_")).State);
            StateMachine.newGame(10);
            play.Frames(3);
            Assert.True((bool)Play.Get(play.Level, "intro_"));
            Assert.Equal(SoundState.Playing, ((SoundEffectInstance)Play.Get(typeof(Game), "introSongInstance_")).State);
            play.Frames(1);
            Assert.Equal(SoundState.Playing, ((SoundEffectInstance)Play.Get(typeof(Game), "gameSongInstance2_")).State);
            // Volume setting 2 gives the level song a volume of 0.5.
            Game1.setVolume(2);
            Assert.Equal(0.5f, ((SoundEffectInstance)Play.Get(typeof(Game), "gameSongInstance_")).Volume);
        }

        [Fact]
        public void ThrustMakesFlameAndSmokeAndAPickupMakesABurst()
        {
            Play play = new Play();
            play.StartGame();
            play.Place(-250, 0);
            // Ten frames of thrust leave lit particles in explosion and in smoke, but none in
            // smoke2.
            play.Pad(PlayerIndex.One, Vector2.Zero, 1);
            play.Frames(10);
            Assert.Contains(Particles(Game1.explosion), p => p.Active && p.Graphic.Alpha > 0);
            Assert.Contains(Particles(Game1.smoke), p => p.Active);
            Assert.DoesNotContain(Particles(Game1.smoke2), p => p.Active);
            // Picking up the first customer at (-250, -300) starts the smoke2 burst within two
            // frames.
            play.Release();
            play.Place(-250, -300);
            play.Frames(2);
            Assert.Contains(Particles(Game1.smoke2), p => p.Active);
        }

        private static List<Particle> Particles(ParticleSystem system)
        {
            return (List<Particle>)Play.Get(system, "particles");
        }
    }
}
