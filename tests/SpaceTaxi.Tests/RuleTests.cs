/*
 * Checks individual game rules: segment intersection and collision in Physics, moving-obstacle
 * turns, capsule bounces, sprite drawing, star ratings, duplicate-line lookup, name-to-enum
 * fallbacks, gravity and level edges. Pure helpers get hand-built segments from Line. Rules that
 * depend on a loaded level run the game through Play and reach private fields by reflection with
 * Play.Get and Play.Set. StarRatingsFollowEachModesTimeLimits changes the static
 * Guide.SimulateTrialMode and sets it back on at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using SpaceTaxi.MenuSystem;
using Xunit;

namespace SpaceTaxi.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// LineSegment is a struct, so its fields a and b can be set on a local without a
        /// constructor.
        /// </summary>
        private static Game.LineSegment Line(float ax, float ay, float bx, float by)
        {
            Game.LineSegment line;
            line.a = new Vector2(ax, ay);
            line.b = new Vector2(bx, by);
            return line;
        }

        [Fact]
        public void SegmentsIntersectEndsIncludedButNotWhenParallelOrShort()
        {
            Vector3 normal = Vector3.Zero;
            Vector2 point;
            // For a horizontal segment crossed by a vertical one at x = 1, the hit is (1,0). The
            // returned normal is not normalised and has length 2 here.
            Assert.True(Physics.LineLineIntersect(new Vector2(0, 0), new Vector2(2, 0), new Vector2(1, -1), new Vector2(1, 1), ref normal, out point));
            Assert.Equal(new Vector2(1, 0), point);
            Assert.Equal(new Vector3(-2, 0, 0), normal);
            // A segment that ends exactly on the other one still counts as a hit. One that stops
            // at 0.9 does not, and neither do parallel segments.
            Assert.True(Physics.LineLineIntersect(new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, -1), new Vector2(1, 1), ref normal, out point));
            Assert.False(Physics.LineLineIntersect(new Vector2(0, 0), new Vector2(0.9f, 0), new Vector2(1, -1), new Vector2(1, 1), ref normal, out point));
            Assert.False(Physics.LineLineIntersect(new Vector2(0, 0), new Vector2(2, 0), new Vector2(0, 1), new Vector2(2, 1), ref normal, out point));
        }

        [Fact]
        public void MapCollisionFindsTheWallAUnitNormalAndNothingInTheOpen()
        {
            // The box is a closed square around the origin, and the floor at y = -0.5 cuts through
            // it.
            List<Game.LineSegment> box = new List<Game.LineSegment> { Line(-1, -1, 1, -1), Line(1, -1, 1, 1), Line(1, 1, -1, 1), Line(-1, 1, -1, -1) };
            List<Game.LineSegment> floor = new List<Game.LineSegment> { Line(-5, -0.5f, 5, -0.5f) };
            Vector3 normal;
            Vector2 point, rotatePoint;
            Assert.True(Physics.checkMapCollision(floor, box, out normal, out point, Vector3.Up, Vector2.Zero, out rotatePoint));
            // The normal from map collision is unit length, and here it has no X part.
            Assert.Equal(1, normal.Length(), 4);
            Assert.Equal(0, normal.X, 4);
            Assert.Equal(-0.5f, point.Y, 4);
            // A floor at y = -3 lies wholly outside the box, so there is no hit.
            Assert.False(Physics.checkMapCollision(new List<Game.LineSegment> { Line(-5, -3, 5, -3) }, box, out normal, out point, Vector3.Up, Vector2.Zero, out rotatePoint));
        }

        [Fact]
        public void ObstacleCollisionMeetsTheMovingBlockOnlyWhereItIsAndAsItIsTurned()
        {
            Play play = new Play();
            play.StartGame();
            StateMachine.newGame(1);
            play.Frames(2);
            // Single also asserts that this level has exactly one moving obstacle.
            MovingObstacle block = ((List<MovingObstacle>)Play.Get(play.Level, "obstacles_")).Single();
            Vector3 normal;
            Vector2 point;
            // A segment reaching x = 0 meets the block, and one from -90 to -60 misses it. The
            // check uses the block's current collision lines.
            Assert.True(Physics.checkObstacleCollision(block.CollisionData, new List<Game.LineSegment> { Line(-30, 0, 0, 0) }, out normal, out point, Vector3.Zero, block));
            Assert.Equal(1, normal.Length(), 4);
            Assert.False(Physics.checkObstacleCollision(block.CollisionData, new List<Game.LineSegment> { Line(-90, 0, -60, 0) }, out normal, out point, Vector3.Zero, block));

            Vector3 pos = (Vector3)Play.Get(block, "pos_");
            ((System.Collections.IList)Play.Get(block, "movements_")).Clear();
            Play.Set(block, "currentMovement_", 0);
            block.addMovement(MovingObstacle.MOVE_TYPE.ROTATION, new Vector3(1, 0, 0), MathHelper.PiOver4, false, 2 * MathHelper.PiOver4);
            block.addMovement(MovingObstacle.MOVE_TYPE.ROTATION, new Vector3(1, 0, 0), MathHelper.PiOver4, false, 2 * MathHelper.PiOver4);
            block.addMovement(MovingObstacle.MOVE_TYPE.TRANSLATION, pos, 1, false, 0);
            for (int i = 0; i < 5; i++)
                block.update();
            // Two quarter turns about the pivot 100 units to the right put the block 200 units
            // right, and the move after them keeps that turn.
            Vector2 centre = block.CollisionData.Aggregate(Vector2.Zero, (sum, line) => sum + line.a + line.b) / (2 * block.CollisionData.Count);
            Assert.Equal(pos.X + 200, centre.X, 2);
            Assert.Equal(pos.Y, centre.Y, 2);
        }

        [Fact]
        public void ACapsuleBouncesOffASlowImpactAndStopsOnAFastOne()
        {
            // The capsules differ only in starting speed, 1 and 4 downward, and both get the same
            // (0,-6) impact.
            Capsule capsule = new Capsule(null, Vector3.Zero, new Vector2(0, -1), 0, new Game.Customer(), 0);
            capsule.handleCollision(Vector3.Up, new Vector2(0, -6));
            // The slow capsule bounces back up at 0.7, while the fast one stops dead.
            Assert.Equal(0.7f, capsule.Move.Y, 4);
            capsule = new Capsule(null, Vector3.Zero, new Vector2(0, -4), 0, new Game.Customer(), 0);
            capsule.handleCollision(Vector3.Up, new Vector2(0, -6));
            Assert.Equal(Vector2.Zero, capsule.Move);
        }

        [Fact]
        public void ACameraFacingSpriteIsDrawnInPlaceAndOpaque()
        {
            new Play();
            // A sprite at the origin facing Vector3.Backward at scale 1 should need no world
            // transform.
            Sprite sprite = new Sprite(Game1.ContentManager.Load<Texture2D>("Content/HUD/RedArrow"), null, Vector3.Zero, Vector3.Backward, 1, Game1.spriteEffect);
            sprite.draw();
            Assert.Equal(Matrix.Identity, Game1.spriteEffect.Parameters["World"].Value);
            Assert.Equal(1, sprite.Alpha);
        }

        [Fact]
        public void StarRatingsFollowEachModesTimeLimits()
        {
            Guide.SimulateTrialMode = true;
            // In trial mode on level 1, 239999 earns two stars, 240000 drops to one and 300000
            // gives none.
            Assert.Equal(2, Game.getStarRating(1, 239999));
            Assert.Equal(1, Game.getStarRating(1, 240000));
            Assert.Equal(0, Game.getStarRating(1, 300000));
            Guide.SimulateTrialMode = false;
            // In full mode the limits are looser: 240000 still earns two stars, while 400000 earns
            // none.
            Assert.Equal(2, Game.getStarRating(1, 240000));
            Assert.Equal(0, Game.getStarRating(1, 400000));
            // The static flag is left on, the value this test first set.
            Guide.SimulateTrialMode = true;
        }

        [Fact]
        public void DuplicateLinesMatchInEitherDirectionOnly()
        {
            List<Game.LineSegment> lines = new List<Game.LineSegment> { Line(0, 0, 1, 0), Line(1, 0, 1, 1) };
            // The match returns the list index, 1 here, in either endpoint order. A segment that
            // only shares one endpoint returns -1.
            Assert.Equal(1, Game.checkDuplicateLines(Line(1, 0, 1, 1), lines));
            Assert.Equal(1, Game.checkDuplicateLines(Line(1, 1, 1, 0), lines));
            Assert.Equal(-1, Game.checkDuplicateLines(Line(0, 0, 1, 1), lines));
        }

        [Fact]
        public void UnknownFontsAndActionsFallBack()
        {
            // Name lookups are case-sensitive. Lowercase "exit" falls back to FontStyle.StartGame
            // for fonts and ACTION.NONE for buttons.
            Assert.Equal(FontStyle.TwoPlayers, Font.getFontStyle("2Players"));
            Assert.Equal(FontStyle.exit, Font.getFontStyle("Exit"));
            Assert.Equal(FontStyle.StartGame, Font.getFontStyle("exit"));
            Assert.Equal(Button.ACTION.START_2P_GAME, Button.getAction("StartGame2Players"));
            Assert.Equal(Button.ACTION.NONE, Button.getAction("exit"));
        }

        [Fact]
        public void GravityPullsDownConstantlyOrOverALogRangeByTaxiType()
        {
            Play play = new Play();
            play.StartGame();
            play.Place(-250, 0);
            play.Frames(1);
            // On the first level, gravity after one frame is exactly straight down by
            // Taxi.GRAVITY.
            Assert.Equal(new Vector2(0, -Taxi.GRAVITY), play.Taxi.Move);

            StateMachine.newGame(2);
            play.Frames(2);
            play.Place(200, 0);
            play.Frames(1);
            // On level 2, the pull at x = 200 is sideways with size 4 / (30 · ln 200). Since ln
            // 200 ≈ 5.298, that gives about -0.0252.
            Assert.Equal(-4 / (30 * (float)Math.Log(200)), play.Taxi.Move.X, 4);

            play = new Play(false);
            StateMachine.newGame(4);
            play.Frames(2);
            play.Place(200, -100);
            play.Frames(1);
            // On level 4, the taxi at (200,-100) moves only in X, by -4 / 80 / GRAVITY_MODIFIER.
            Assert.Equal(new Vector2(-4 / 80f / Taxi.GRAVITY_MODIFIER, 0), play.Taxi.Move);
        }

        [Fact]
        public void LevelEdgesHoldTheTaxiAndTheCamera()
        {
            Play play = new Play();
            play.StartGame();
            play.Place(485, 0);
            play.Taxi.Move = new Vector2(10, 0);
            // Sixty frames at 10 per frame would carry the taxi far past the edge, so ending at
            // MAX_LEVEL_X - 1 shows it is held there. The camera stops 265 short of the edge.
            play.Frames(60);
            Assert.Equal(Game.MAX_LEVEL_X - 1, play.Taxi.Position.X);
            Assert.Equal(Game.MAX_LEVEL_X - 265, Game1.cameraPosition.X, 2);
        }
    }
}
