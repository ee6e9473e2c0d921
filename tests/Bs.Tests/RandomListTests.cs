/*
 * Checks two things about RandomList: instances seeded with the same SeedDefault draw identical
 * Range sequences, and a state string saved mid-sequence lets a fresh instance continue with
 * exactly the draws the original would make next.
 */
using Union.Common;
using Xunit;

namespace Bs.Tests
{
    public class RandomListTests : Engine
    {
        static float[] Draw(RandomList random, int count)
        {
            var values = new float[count];
            for (int i = 0; i < count; i++)
                values[i] = random.Range();
            return values;
        }

        [Fact]
        public void SeededSequenceRepeatsAndSavedStateResumesIt()
        {
            var first = Make<RandomList>();
            var second = Make<RandomList>();
            first.SeedDefault = second.SeedDefault = 1234;
            first.ResetRandom();
            second.ResetRandom();
            Assert.Equal(Draw(first, 20), Draw(second, 20));

            // The state is saved before the next ten draws, so the resumed instance must repeat
            // those ten, and each of them lies between 0 and 1.
            string state = first.SaveStateString();
            float[] expected = Draw(first, 10);
            var resumed = Make<RandomList>();
            resumed.LoadState(state);
            Assert.Equal(expected, Draw(resumed, 10));
            Assert.All(expected, value => Assert.InRange(value, 0f, 1f));
        }
    }
}
