/*
 * Tests for snapshot points. A point holds named sessions, items and typed values, is encoded as
 * bracketed text and is saved per user level in PlayerPrefs. Boot starts persistence, and
 * EngineHost.Reset followed by a second Boot stands in for a new run that must read back what was
 * saved. The other facts check that encoding round-trips exactly, and that malformed text keeps
 * whatever it decoded before the fault.
 */
using Union.Common;
using UnityEngine;
using Xunit;
using Types = Union.Common.SnapshotPoint.Types;

namespace Bs.Tests
{
    /// <summary>Snapshots: points of a user's level, encoded as "[ | ]" text in its PlayerPrefs.</summary>
    public class SnapshotTests : GlobalsEngine
    {
        /// <summary>
        /// Needs Boot first, since it reads the current user's prefs.
        /// </summary>
        static PersistenceUserLevelPrefs Level(int index)
        {
            return PersistenceGlobals.CurrentUserPrefs.SeekLevel(index);
        }

        [Fact]
        public void ACheckPointIsSavedWithItsLevelAndFoundByTheNextRun()
        {
            var persistence = Boot();
            var session = Level(0).GetGlobalSessionOfSnapshot(Types.CheckPoint, true);
            session.Item("$Common$").Value("CurrentLevel").Set("garden-2");
            var state = session.Item("garden-1").Value("State");
            // Save clears IsDirty, and any value set afterwards raises it again, so the next Save
            // writes the change.
            persistence.Prefs.Save();
            Assert.False(persistence.Prefs.IsDirty);

            state.Set(3); // a change after the save makes the next save write it
            Assert.True(persistence.Prefs.IsDirty);
            persistence.Prefs.Save();
            // Each level and point type gets its own key; here the user 0, level 0 checkpoint.
            Assert.StartsWith("\n[CheckPoint|1", PlayerPrefs.GetString("User.0.Level.0.CheckPoint", null));
            EngineHost.Reset();

            Boot();
            // Only a checkpoint was saved, so the new run finds no exit point.
            Assert.False(Level(0).HasExitPoint);
            session = Level(0).GetGlobalSessionOfSnapshot(Types.CheckPoint);
            Assert.Equal("garden-2", session.Item("$Common$").Value("CurrentLevel").Get((string)null));
            Assert.Equal(3, session.Item("garden-1").Value("State").Get(0));
        }

        [Fact]
        public void AnEncodedPointDecodesToTheSameSessionsItemsAndValues()
        {
            Boot();
            var point = new SnapshotPoint(null, Types.CustomPoint);
            var hero = point.Session("play").Item("hero");
            hero.Value("lives").Set(-3);
            hero.Value("alive").Set(true);
            hero.Value("speed").Set(2.5f);
            hero.Value("name").Set("Bob the 2nd");
            hero.Value("note").Set(string.Empty);
            point.Session(SnapshotPoint.GlobalSessionName).Item("$Common$").Value("LastLevel").Set("garden-1");
            // A session with no items still survives encoding, and the decoded keys keep the order
            // in which the sessions were created.
            point.Session("empty");
            string text = point.GetEncoded();

            var copy = new SnapshotPoint(null, Types.CustomPoint);
            copy.SetEncoded(text);
            Assert.Equal(text, copy.GetEncoded());
            Assert.False(copy.IsChangedSinceSnapshot);
            Assert.Equal(new[] { "play", SnapshotPoint.GlobalSessionName, "empty" }, copy.SessionsByName.Keys);
            hero = copy.Session("play").Item("hero");
            Assert.Equal(-3, hero.Value("lives").Get(0));
            Assert.True(hero.Value("alive").Get(false));
            Assert.Equal(2.5f, hero.Value("speed").Get(0f));
            Assert.Equal("Bob the 2nd", hero.Value("name").Get((string)null));
            // An empty string is expected to read back as null.
            Assert.Null(hero.Value("note").Get((string)null));
        }

        /// <summary>
        /// "garbage" and "" yield no sessions. The text cut off mid-value and the text whose counts
        /// claim more than it holds both keep play and hero, with lives 7 and alive true.
        /// </summary>
        [Theory]
        [InlineData("garbage")]
        [InlineData("")]
        [InlineData("[CustomPoint|1[play|1[hero|3[lives|2|7][alive|1|True][spe")]
        [InlineData("[CustomPoint|4[play|3[hero|2[lives|2|7][alive|1|True]]]]")]
        public void MalformedTextDecodesWhatItHoldsUpToTheFault(string text)
        {
            Boot();
            var level = Level(1);
            level.SetEncodedPoint(Types.CustomPoint, text);

            var point = level.CustomPoint;
            if (!text.Contains("hero"))
            {
                Assert.Empty(point.SessionsByName);
                return;
            }
            Assert.Equal(new[] { "play" }, point.SessionsByName.Keys);
            var hero = point.Session("play").Item("hero");
            Assert.Equal(7, hero.Value("lives").Get(0));
            Assert.True(hero.Value("alive").Get(false));
        }
    }
}
