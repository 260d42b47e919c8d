using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IxveNix;
using Microsoft.DirectX;
using Xunit;
using static IxveNix.RENRINEX_BaseLevel;
using static IxveNix.RENRINEX_Game;
using static IxveNix.RENRINEX_GameLevel;
using static IxveNix.RENRINEX_Hud;

namespace RENRINEX.Tests
{
    public class RaceTests : IDisposable
    {
        public RaceTests()
        {
            Rand = new Random(5);
        }

        // Releases every race key on the DirectInput path, also after a failed assertion.
        public void Dispose()
        {
            foreach (Keys k in new[] { Keys.Return, Keys.Space, Keys.D, Keys.Right, Keys.W, Keys.S, Keys.ShiftKey })
            {
                Message m = Message.Create(IntPtr.Zero, 0x101, (IntPtr)(int)k, IntPtr.Zero);
                Application.FilterMessage(ref m);
            }
            Rand = new Random();
        }

        private static RENRINEX_GameLevel StartRace(GameHarness game, out RENRINEX_PlayerShip ship)
        {
            game.Press(Keys.Space);   // ends the menu intro
            game.Frames(2, 0.1f);
            game.Press(Keys.Space);   // START
            ship = (RENRINEX_PlayerShip)GameHarness.Get(CurrentLevel, "mPlayer");
            return (RENRINEX_GameLevel)CurrentLevel;
        }

        private static RENRINEX_GameLevel Race(GameHarness game, out RENRINEX_PlayerShip ship)
        {
            var level = StartRace(game, out ship);
            game.Hold(Keys.Return, true);
            game.Frame(0.1f);
            game.Hold(Keys.Return, false);
            game.Frames(11, 0.1f);    // level time 10.1: the race runs
            return level;
        }

        private static RENRINEX_HeroAsteroid Rock(RENRINEX_GameLevel level, Vector3 at)
        {
            var rock = new RENRINEX_HeroAsteroid(at, level);
            rock.reset();
            level.mAsteroids.Add(rock);
            return rock;
        }

        [Fact]
        public void ReturnSkipsIntroThenRaceClockSpawnsAsteroidsUnderCapAndSpacing()
        {
            using (var game = new GameHarness())
            {
                var level = StartRace(game, out var ship);
                game.Frames(3, 0.1f);
                Assert.Equal(200f, level.mRaceTime);

                game.Hold(Keys.Return, true);
                game.Frame(0.1f);
                game.Hold(Keys.Return, false);
                Assert.Equal(mIntroLength - 1f, mLevelTime);
                Assert.Equal(0f, ship.mEnergy);   // the race starts from rest

                game.Frames(10, 0.2f);
                Assert.InRange(level.mRaceTime, 198.7f, 199.1f);   // one second of race has run

                // A braking ship is slow, so from 20 s on (asteroids shot down at once) only the
                // 1500 spacing limits new ones.
                game.Hold(Keys.S, true);
                int spawns = 0;
                float lastZ = float.MinValue;
                while (level.mRaceTime > 176f)
                {
                    game.Frame(0.2f);
                    Assert.True(level.mAsteroids.Count <= (int)(mRaceLength - level.mRaceTime) / 10);
                    var newest = level.mAsteroids.LastOrDefault();
                    if (newest != null && newest.position.Z != lastZ)
                    {
                        Assert.True(newest.position.Z - lastZ > 1500f);
                        lastZ = newest.position.Z;
                        spawns++;
                    }
                    if (level.mRaceTime < 180f)
                        level.mAsteroids.Clear();
                }
                Assert.True(spawns >= 4);
            }
        }

        [Fact]
        public void SteeringSpeedAfterburnerAndEdgeBandMoveTheShip()
        {
            using (var game = new GameHarness())
            {
                var level = Race(game, out var ship);
                ship.position.X = -500f;

                foreach (Keys right in new[] { Keys.D, Keys.Right })
                {
                    float x = ship.position.X;
                    game.Hold(right, true);
                    game.Frames(3, 0.05f);
                    game.Hold(right, false);
                    Assert.True(ship.position.X > x + 100f);
                    game.Frames(8, 0.05f);   // sideways drift dies out
                }

                game.Hold(Keys.W, true);
                game.Frames(20, 0.05f);
                game.Hold(Keys.W, false);
                Assert.True(ship.mSpeed > 0.6f);

                game.Hold(Keys.ShiftKey, true);
                game.Frames(20, 0.05f);
                game.Hold(Keys.ShiftKey, false);
                Assert.Equal(0.9f, ship.mFuel, 0.005f);
                Assert.Equal(1f, ship.mEnergy);

                // Full throttle into the right edge band: clamped, slowed down to a crawl, flashing.
                game.Hold(Keys.W, true);
                game.Hold(Keys.D, true);
                game.Frames(40, 0.05f);
                Assert.Equal(RENRINEX_PlayerShip.MAXLEFTRIGHT + 240f, ship.position.X);
                Assert.True(ship.mSpeed < 0.1f);
                Assert.True(mFlashRightTime > 0.9f);
            }
        }

        [Fact]
        public void FiringAddsShotPairsThatFlyAndExpireUntilOverheated()
        {
            using (var game = new GameHarness())
            {
                var level = Race(game, out var ship);
                game.Hold(Keys.Space, true);
                game.Frame(0.05f);
                Assert.Equal(2, level.mShots.Count);
                var first = level.mShots[0];
                float z = first.position.Z;

                var fired = new HashSet<RENRINEX_GameObject>(level.mShots);
                for (int i = 1; i < 150; i++)
                {
                    game.Frame(0.05f);
                    fired.UnionWith(level.mShots);
                    if (i == 1)
                        Assert.Equal(z + 14500f * 0.05f, first.position.Z, 0.5f);
                    if (i == 33)
                        Assert.Contains(first, level.mShots);      // 1.7 s old
                    if (i == 35)
                        Assert.DoesNotContain(first, level.mShots); // 1.8 s old
                }
                // 17 shots of 0.08 heat pass MAXHEAT 1.3; holding the trigger adds no more.
                Assert.True(ship.mLaserHeat >= ship.MAXHEAT);
                Assert.Equal(34, fired.Count);
            }

            // Fired while banking, the pair lies along the ship's banked wings.
            using (var game = new GameHarness())
            {
                game.Hold(Keys.Space, false);
                var level = Race(game, out var ship);
                game.Hold(Keys.Right, true);
                game.Frames(4, 0.05f);
                game.Hold(Keys.Space, true);
                game.Frame(0.05f);
                Assert.True(ship.zAngle < -5f);
                Matrix wings = Matrix.Translation(95f, 0f, 0f) * Matrix.RotationZ((float)Math.PI * ship.zAngle / 180f);
                Vector3 pair = level.mShots[1].position - level.mShots[0].position;
                Assert.Equal(wings.M41, pair.X, 2);
                Assert.Equal(wings.M42, pair.Y, 2);
            }
        }

        [Fact]
        public void RelocatedGatesStayWithinMaxDeltaAndScoreHitsAndMisses()
        {
            using (var game = new GameHarness())
            {
                var level = Race(game, out var ship);
                var gates = level.mGates;

                // Gates start checked: the first pass, even outside the posts, does not score.
                ship.position = new Vector3(gates[0].position.X + 300f, 0f, gates[0].position.Z);
                game.Frame(0.02f);
                Assert.Equal(0, missedGates);

                // Passing them all relocates them in list order, each within MAXDELTA of the last.
                for (int round = 0; round < 10; round++)
                {
                    ship.position.Z = gates.Max(g => g.position.Z) + 1600f;
                    game.Frame(0.02f);
                    for (int i = 0; i < gates.Count; i++)
                    {
                        Assert.InRange(gates[i].position.X, -900f, 900f);
                        if (i > 0)
                            Assert.InRange(gates[i].position.X - gates[i - 1].position.X, -1100.01f, 1100.01f);
                    }
                }

                ship.position = new Vector3(gates[0].position.X, 0f, gates[0].position.Z);
                game.Frames(2, 0.02f);   // the second frame in the gate counts nothing more
                Assert.Equal(1, hitGates);
                Assert.Equal(0, missedGates);

                ship.position = new Vector3(gates[1].position.X + 300f, 0f, gates[1].position.Z);
                game.Frame(0.02f);
                Assert.Equal(1, hitGates);
                Assert.Equal(1, missedGates);

                // The miss flashes the left side, and the flash runs down to zero.
                Assert.True(mFlashLeftTime > 0.3f);
                game.Frames(25, 0.02f);
                Assert.Equal(0f, mFlashLeftTime);
                Assert.Equal(0f, mFlashRightTime);
            }
        }

        [Fact]
        public void AsteroidBreaksOnFifthShotAndCountsCollisionWhenFlownInto()
        {
            using (var game = new GameHarness())
            {
                var level = Race(game, out var ship);
                var at = ship.position + new Vector3(0f, 0f, 5000f);
                var rock = Rock(level, at);

                level.fire(at, 0f);
                level.fire(at, 0f);
                game.Frame(0.01f);
                Assert.Empty(level.mShots);   // four shots hit and are gone
                Assert.Equal(0, hitAsteroids);
                Assert.Empty(level.mParts);

                level.mShots.Add(new RENRINEX_LXRWeapon(at, 0f, true, level));
                game.Frame(0.01f);
                Assert.Equal(1, hitAsteroids);
                Assert.InRange(level.mParts.Count, 8, 15);
                game.Frame(0.01f);
                Assert.DoesNotContain(rock, level.mAsteroids);

                var wall = Rock(level, ship.position + new Vector3(0f, 0f, 50f));
                game.Frame(0.01f);
                Assert.Equal(1, collidedAsteroids);
                Assert.Equal(1, hitAsteroids);
                Assert.DoesNotContain(wall, level.mAsteroids);
                Assert.True(mFlashLeftTime > 0f && mFlashRightTime > 0f);
            }
        }

        [Fact]
        public void SymbolAndFuelPickupAreTakenWhenFlownThrough()
        {
            using (var game = new GameHarness())
            {
                var level = Race(game, out var ship);
                level.mSymbols.Add(new RENRINEX_Symbol(ship.position + new Vector3(0f, 0f, 40f), level));
                game.Frame(0.01f);
                Assert.Equal(1, numSymbols);
                Assert.Empty(level.mSymbols);
                Assert.True(mFlashLeftTime > 0.4f);

                // The level puts the next fuel pickup 20000 ahead once its timer runs out.
                typeof(RENRINEX_GameLevel).GetField("mTimeToAfterburn", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(level, -1f);
                game.Frame(0.01f);
                var fuel = (RENRINEX_GameObject)GameHarness.Get(level, "mAfterBurn");
                Assert.True(fuel.position.Z > ship.position.Z + 19000f);

                ship.mFuel = 0.2f;
                ship.position = new Vector3(fuel.position.X, 0f, fuel.position.Z);
                game.Frame(0.01f);
                Assert.Equal(1f, ship.mFuel);
                Assert.Null(GameHarness.Get(level, "mAfterBurn"));
            }

            // A missing logo sound shows its warning, and the logo is still taken.
            using (var missing = new MissingFile("sound", "renrinex.wav"))
            using (var game = new GameHarness())
            {
                var level = Race(game, out var ship);
                Assert.Equal(1, missing.BoxesClosed);
                level.mSymbols.Add(new RENRINEX_Symbol(ship.position + new Vector3(0f, 0f, 40f), level));
                game.Frame(0.01f);
                Assert.Equal(1, numSymbols);
            }
        }

        [Fact]
        public void DebrisGoesOncePassedWhileItsSymbolStaysUntilPassed()
        {
            using (var game = new GameHarness())
            {
                var level = Race(game, out var ship);
                Rand = new Random(1);   // with this seed the break drops a symbol
                var at = ship.position + new Vector3(400f, 0f, 2000f);
                level.createParts(at);
                Assert.Single(level.mSymbols);
                int parts = level.mParts.Count;

                // Beside the symbol and 900 past it: neither taken nor passed.
                ship.position.Z = at.Z + 900f;
                game.Frame(0.01f);
                Assert.Single(level.mSymbols);
                Assert.Equal(parts, level.mParts.Count);

                ship.position.Z = level.mParts.Max(p => p.position.Z) + 1001f;
                game.Frame(0.01f);
                Assert.Empty(level.mParts);
                Assert.Empty(level.mSymbols);
                Assert.Equal(0, numSymbols);
            }
        }

        [Fact]
        public void ExtroFollowsItsAnimationAndReturnSkipsItFromFiveSeconds()
        {
            using (var game = new GameHarness())
            {
                var level = Race(game, out var ship);
                float intro = mIntroLength, race = mRaceLength;
                level.mRaceTime = 0.05f;   // the race's last moment
                mLevelTime = intro + race - 0.05f;
                float lastZ = ship.position.Z;
                game.Frame(0.1f);
                Assert.True(level.mRaceTime < 0f);

                game.Frames(39, 0.1f);   // extro time 3.95: the blend is full from 3 s
                float t = mLevelTime - intro - race;
                var extro = new RENRINEX_Animation("extro");
                var pos = extro.getValue(extro.getChannelIndex("ShipPos"), t);
                Assert.Equal(pos.X, ship.position.X, 0.5f);
                Assert.Equal(pos.Y, ship.position.Y, 0.5f);
                Assert.Equal(pos.Z, ship.position.Z - lastZ, 0.5f);

                game.Hold(Keys.Return, true);
                game.Frames(10, 0.1f);
                Assert.InRange(mLevelTime - intro - race, 4.9f, 5f);
                game.Frame(0.1f);
                Assert.Equal(intro + race + mExtroLength - 1f, mLevelTime);
            }
        }

        [Fact]
        public void NameEntryEditsNameAndReturnSavesOneScoreLine()
        {
            using (KeptFile scores = new KeptFile("renrinex_game_highscore.csv"))
            using (var game = new GameHarness())
            {
                var level = Race(game, out _);
                float end = mIntroLength + mRaceLength + mExtroLength;
                level.mRaceTime = -1f;
                mLevelTime = end - 0.25f;
                game.Press(Keys.A);   // still in the extro
                Assert.Equal("", GameHarness.Get(level, "mPlayerName"));
                game.Frame(0.5f);

                Func<string[]> lines = () => File.Exists(scores.Path) ? File.ReadAllLines(scores.Path) : new string[0];
                int before = lines().Length;
                game.Press(Keys.Return);   // no name yet
                Assert.Same(level, CurrentLevel);
                Assert.Equal(before, lines().Length);

                foreach (Keys k in new[] { Keys.Back, Keys.T, Keys.R, Keys.Space, Keys.D7, Keys.NumPad9, Keys.X, Keys.Back })
                    game.Press(k);
                Assert.Equal("TR 79", GameHarness.Get(level, "mPlayerName"));

                hitGates = 3; missedGates = 1; hitAsteroids = 2; collidedAsteroids = 1; numSymbols = 1;
                game.Press(Keys.Return);
                Assert.Equal(before + 1, lines().Length);
                var fields = lines().Last().Split(';');
                Assert.Equal(new[] { "TR 79", "1200", "3", "1", "2", "1", "1" }, fields.Take(7));
                Assert.Equal(8, fields.Length);
                DateTime date;
                Assert.True(DateTime.TryParse(fields[7], out date));
                Assert.IsType<RENRINEX_MainMenu>(CurrentLevel);
            }
        }
    }
}
