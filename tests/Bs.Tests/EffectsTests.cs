/*
 * Tests of the Union effects, movers, value helpers, pools, recycler and scatter, run under
 * Engine. Objects come from Make, World.Node and World.Child. Where a component must see its
 * settings when it starts, its object is kept inactive until they are set. Time advances only
 * through EngineHost.Step, so every duration and worked number below follows from the step sizes.
 * The plain value helpers are instead updated by calling them directly.
 */
using System.Collections.Generic;
using System.Linq;
using Union.Common;
using Union.Effects;
using Union.Effects.Movers;
using Union.Menu.Proto;
using Union.Scatter;
using Union.Visuals;
using UnityEngine;
using Xunit;

namespace Bs.Tests
{
    public class EffectsTests : Engine
    {
        #region effects and motion

        class Glow : EffectAssistant
        {
            /// <summary>
            /// Records IsOn at each on/off notification, so a test sees how many notifications came
            /// and in what order.
            /// </summary>
            public List<bool> Changes = new List<bool>();
            protected override void OnEffectIsChangedOnOff() { Changes.Add(IsOn); }
        }

        static T Effect<T>(Transform parent, string name) where T : EffectAssistant
        {
            var node = World.Node(name, parent);
            // The EffectItem goes on the node before the effect assistant itself.
            node.AddComponent<EffectItem>();
            return node.AddComponent<T>();
        }

        [Fact]
        public void SceneStartsItsEffectsAndLaterOnesAtOnce()
        {
            var scene = Make<Scene>();
            scene.xFollowPause = false;
            var early = Effect<Glow>(scene.transform, "early");
            var alone = Make<Glow>("alone");
            EngineHost.Step(0.02f);
            // After one step the effect already in the scene was switched on exactly once.
            Assert.Equal(new[] { true }, early.Changes);
            // An effect with no Scene above it also comes on by itself.
            Assert.True(alone.IsOn);

            var late = Effect<Glow>(scene.transform, "late");
            EngineHost.Step(0.02f);
            // An effect added after the scene started is switched on at the next step.
            Assert.True(late.IsOn);
            late.IsOn = false;
            late.IsOn = false;
            // Setting IsOn false twice notifies once: a repeated value is not reported again.
            Assert.Equal(new[] { true, false }, late.Changes);

            // an effect in a scene not started yet waits for it
            var idle = Make<Scene>("idle");
            idle.enabled = false;
            var waiting = Effect<Glow>(idle.transform, "waiting");
            EngineHost.Step(0.02f);
            Assert.False(waiting.IsOn);
            Assert.False(waiting.IsStarted);
        }

        [Fact]
        public void ZigZagMoverWandersInsideItsBounds()
        {
            var scene = Make<Scene>();
            scene.xFollowPause = false;
            var mover = Effect<ZigZagMover>(scene.transform, "mover");
            mover.transform.position = new Vector3(10f, 5f, 0f);
            // The bounds are centred on zero, but the checks below are around (10, 5), so the
            // bounds are taken relative to the mover's starting position. Half sizes are 2 and 1,
            // with 0.1 of slack in the checks.
            mover.MotionBounds = new Bounds(Vector3.zero, new Vector3(4f, 2f, 0f));
            mover.MotionSpeed = new MinMaxRange(1f, 2f);
            mover.MotionChangeTime = new MinMaxRange(0.5f, 1f);
            var positions = new List<Vector3>();
            for (int i = 0; i < 400; i++)
            {
                EngineHost.Step(0.05f);
                positions.Add(mover.transform.position);
                // The mover also tilts, but never more than 5 degrees either way (0.01 of slack).
                Assert.InRange(Toolkit.GetAngle180(mover.transform.localEulerAngles.z), -5.01f, 5.01f);
            }
            Assert.All(positions, p => Assert.InRange(p.x, 10f - 2.1f, 10f + 2.1f));
            Assert.All(positions, p => Assert.InRange(p.y, 5f - 1.1f, 5f + 1.1f));
            // The x range over the 20 s must exceed 1, so a mover that stays still fails.
            Assert.True(positions.Max(p => p.x) - positions.Min(p => p.x) > 1f);
        }

        [Fact]
        public void WindRotatorLeansWithTheGustsOfTheWindAboveAndSwingsTheJointUnderIt()
        {
            var wind = Make<WindGenerator>("wind");
            wind.Speed = new MinMaxRange(0f, 4f);
            // A fixed 1 s loop with 0.5 s of low wind, so 200 steps of 0.02 s cover four gust
            // cycles.
            wind.LoopTime = new MinMaxRange(1f, 1f);
            wind.LowTime = new MinMaxRange(0.5f, 0.5f);
            var rotator = World.Child<WindRotator>(wind.transform, "rotator");
            var tip = World.Child<JointRotator>(rotator.transform, "tip");
            rotator.AngleAtWindMin = 0f;
            rotator.AngleAtWindMax = 40f;
            rotator.MarginAngle = new MinMaxRange(-30f, 30f);
            var angles = new List<float>();
            var tipAngles = new List<float>();
            for (int i = 0; i < 200; i++)
            {
                EngineHost.Step(0.02f);
                angles.Add(rotator.AdditionalAngle);
                tipAngles.Add(Toolkit.GetAngle180(tip.transform.localEulerAngles.z));
                // The joint angle stays within MarginAngle and is the rotator's own z rotation.
                Assert.InRange(rotator.JointAngle, -30f, 30f);
                Assert.Equal(rotator.JointAngle, Toolkit.GetAngle180(rotator.transform.localEulerAngles.z), 2);
            }
            // Wind was never assigned; the rotator found the generator above it.
            Assert.Same(wind, rotator.Wind);
            // AngleAtWindMax is 40, but the added angle never passes 30, the top of MarginAngle.
            Assert.All(angles, a => Assert.InRange(a, 0f, 30f));
            Assert.Contains(angles, a => a > 1f);
            // Some later angle falls more than 1 below the peak, so the lean eases between gusts
            // rather than only growing.
            Assert.Contains(angles.Skip(1), a => a < angles.Max() - 1f);
            // the joint under the rotator lags behind its turns
            Assert.All(tipAngles, a => Assert.InRange(a, -15f, 15f));
            // The tip swings back past -1 degrees, against the rotator's positive lean.
            Assert.Contains(tipAngles, a => a < -1f);
        }

        [Fact]
        public void ObjectMotionTweensToTheEndAndBack()
        {
            var motion = Make<ObjectMotion>();
            motion._RunMode = RunMode.Update;
            motion.position_Start = Vector3.zero;
            motion.position_End = new Vector3(4f, 0f, 0f);
            EngineHost.Step(0.02f);
            Assert.True(motion.IsAtStart);

            motion.IsGoingToEnd = true;
            EngineHost.Step(0.5f);
            // Halfway in space at 0.5 s, 2 of 4 units, which fits one second for the whole move.
            VisualsTests.Near(new Vector3(2f, 0f, 0f), motion.transform.localPosition);
            EngineHost.Step(0.6f);
            Assert.True(motion.IsAtEnd);
            Assert.False(motion.IsPlaying);
            Assert.Equal(new Vector3(4f, 0f, 0f), motion.transform.localPosition);

            motion.IsGoingToStart = true;
            EngineHost.Step(0.25f);
            // Strictly between 2 and 4 after 0.25 s back: the motion has turned round but has not
            // arrived.
            Assert.InRange(motion.transform.localPosition.x, 2.01f, 3.99f);
            EngineHost.Step(1f);
            Assert.True(motion.IsAtStart);
            Assert.Equal(Vector3.zero, motion.transform.localPosition);
        }

        [Fact]
        public void SymbolRotatesInWholeSteps()
        {
            var symbol = Make<SymbolRotation>();
            symbol.Speed = 1f;
            symbol.TotalSteps = 8f;
            EngineHost.Step(0.1f);
            // At 8 steps a turn and Speed 1, 0.1 s is 0.8 of a step, and nothing shows until a
            // whole step is done.
            Assert.Equal(Quaternion.identity, symbol.transform.localRotation);
            EngineHost.Step(0.2f);
            // After 0.3 s, 2.4 steps give 2 whole steps of 45 degrees, that is -90, read back as
            // 270.
            Assert.Equal(270f, symbol.transform.localEulerAngles.z, 3);
            EngineHost.Step(0.7f);
            // After 1 s, 8 steps make a full turn, back to 0. With IsRotating off, it then stays
            // there.
            Assert.Equal(0f, symbol.transform.localEulerAngles.z, 3);
            symbol.IsRotating = false;
            EngineHost.Step(0.5f);
            Assert.Equal(0f, symbol.transform.localEulerAngles.z, 3);
        }

        static ValuePicker Fixed(float value)
        {
            // Equal bounds, so the picker always gives this value.
            return new ValuePicker(value, value);
        }

        static WaveLayer Wave(Transform parent, string name, float length, float radius, float offset)
        {
            var wave = World.Child<WaveLayer>(parent, name);
            wave.Length = Fixed(length);
            wave.Radius = Fixed(radius);
            wave.Offset = Fixed(offset);
            // No angle step, full following and no mixing, so each wave is a plain sine and a
            // follower adds all of its leader.
            wave.AngleStep = Fixed(0f);
            wave.FollowRatio = Fixed(1f);
            wave.MixingRatio = Fixed(0f);
            return wave;
        }

        [Fact]
        public void WaveHolderTurnsItsLayersAndAFollowerAddsTheLeader()
        {
            var holder = Make<WaveHolder>();
            var leader = Wave(holder.transform, "leader", 2f, 1f, 0.5f);
            var follower = Wave(holder.transform, "follower", 4f, 2f, 0f);
            follower.FollowedLayerObject = leader.gameObject;
            EngineHost.Step(0.5f);

            // The layers are listed in child order.
            Assert.Equal(new[] { leader, follower }, holder.WaveLayers);
            Assert.Equal(270f, leader.AngleValue, 3);
            // 0.5 s of a 2 s length is a quarter turn, 90 degrees. AngleValue reads 180 more, 270.
            Assert.Equal(90f, leader.AngleCollected, 3);
            // Radius 1 times sin(270) plus offset 0.5 gives -0.5.
            Assert.Equal(Mathf.Sin(1.5f * Mathf.PI) + 0.5f, leader.Value, 4);
            Assert.Equal(225f, follower.AngleValue, 3);
            // Length 4 collects 45 degrees, and AngleValue reads 225. The value is radius 2 times
            // sin(225), about -1.414, plus the leader's -0.5, about -1.914.
            Assert.Equal(2f * Mathf.Sin(225f * Mathf.PI / 180f) + leader.Value, follower.Value, 4);

            holder.IsUpdatingWaveLayers = false;
            EngineHost.Step(0.5f);
            // With updating off, the angles stay where they were.
            Assert.Equal(270f, leader.AngleValue, 3);
        }

        [Fact]
        public void ValuePickerClampsPicksAndLinksOverItsTime()
        {
            var picker = new ValuePicker(0f, 10f) { TimeMin = 1f, TimeMax = 3f };
            // A new picker starts at the middle of its range.
            Assert.Equal(5f, picker.Value);
            picker.Value = 12f;
            Assert.Equal(10f, picker.Value);
            // 2.5 is a quarter of the way from 0 to 10.
            Assert.Equal(0.25f, picker.GetRatio(2.5f));

            picker.LinkTo(2f);
            Assert.True(picker.IsLinking);
            picker.UpdateValue(1f);
            // The link starts from the clamped 10 and moves 4 per second toward 2, so the link
            // takes 2 s: 10 - 4 = 6 after 1 s.
            Assert.Equal(6f, picker.Value, 4);
            // Looking 0.5 s ahead from 6 gives 4.
            Assert.Equal(4f, picker.GetNextValue(0.5f), 4);
            picker.UpdateValue(1.5f);
            // 1.5 s goes past the end of the link, and the value lands exactly on 2 and stops
            // linking.
            Assert.Equal(2f, picker.Value);
            Assert.False(picker.IsLinking);

            var random = Make<RandomList>();
            random.SeedDefault = 7;
            random.ResetRandom();
            picker.Random = random;
            // With a seeded RandomList, 20 picks all stay within 0 to 10.
            Assert.All(Enumerable.Range(0, 20), i => Assert.InRange(picker.Pick(), 0f, 10f));
            Assert.Equal(3f, Fixed(3f).Pick(random));
        }

        [Fact]
        public void FollowerValueSwingsToItsTargetWithinItsTime()
        {
            var follower = new FollowerValueByOvershoot { LimitMin = -10f, LimitMax = 10f, OvershootRatio = 0.2f, TimeReference = 1f, TimeMin = 0.5f, LoopTimeReference = 0.5f, LoopTimeMin = 0.5f };
            follower.CurrentValue = 30f;
            // Setting 30 clamps to LimitMax 10.
            Assert.Equal(10f, follower.CurrentValue);
            follower.CurrentValue = 0f;
            follower.NextValue = 5f;
            Assert.True(follower.IsFollowing);
            var values = new List<float>();
            for (int i = 0; i < 10; i++)
            {
                EngineHost.Step(0.1f);
                // The follower is a plain object, not run by the engine, so UpdateValue is called
                // after every step.
                follower.UpdateValue();
                values.Add(follower.CurrentValue);
            }
            // For 0.9 s the value stays below 5 and no lower than -1, which is 0.2 of the 5 move
            // below the start. At 1 s, TimeReference, it sits on 5 and stops following.
            Assert.All(values.Take(9), v => Assert.InRange(v, -1f, 4.99f));
            Assert.Equal(5f, follower.CurrentValue);
            Assert.False(follower.IsFollowing);

            // a new target while following: the value ends there, the older move fading out
            follower.NextValue = -5f;
            EngineHost.Step(0.3f);
            follower.UpdateValue();
            follower.NextValue = 2f;
            for (int i = 0; i < 20; i++)
            {
                EngineHost.Step(0.1f);
                follower.UpdateValue();
            }
            Assert.Equal(2f, follower.CurrentValue);
            Assert.False(follower.IsFollowing);

            follower.SetLimitsOvershooted(0f, 10f, 1f);
            // 12 is 10 plus OvershootRatio 0.2 times the range of 10, and the minimum stays 0.
            Assert.Equal((0f, 12f), (follower.LimitMin, follower.LimitMax));
        }

        #endregion

        #region pools

        static AudioSource Audio(string name, float seconds, Transform parent = null)
        {
            var source = World.Node(name, parent).AddComponent<AudioSource>();
            // 1000 samples a second on one channel, so timeSamples counts milliseconds and a 0.5 s
            // clip has 500 samples.
            source.clip = AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false);
            return source;
        }

        [Fact]
        public void AudioPoolPlaysAsManyAsItHoldsAndTakesThemBackWhenDone()
        {
            var pool = new GameObject("pool");
            // The pool stays inactive while its fields are set, so it builds its copies from them
            // when it starts.
            pool.SetActive(false);
            var audio = pool.AddComponent<AudioPool>();
            audio.SourceAx = Audio("click", 0.5f, pool.transform);
            audio.MoreSourceAxs = new AudioSource[0];
            audio.Number = 2;
            pool.SetActive(true);
            EngineHost.Step(0.02f);
            AudioSource[] sources = pool.GetComponentsInChildren<AudioSource>(true);
            // Number 2 plus the source itself gives 3 sources, all switched off until played.
            Assert.Equal(3, sources.Length);
            Assert.All(sources, s => Assert.False(s.gameObject.activeSelf));

            for (int i = 0; i < 4; i++)
                audio.PlayAx();
            // Four plays but only three sources, so the fourth finds none.
            Assert.Equal(3, sources.Count(s => s.isPlaying));
            EngineHost.Step(0.3f);
            audio.PlayAx();
            // At 0.3 s the 0.5 s clips are still playing, so a fifth play finds nothing free.
            Assert.Equal(3, sources.Count(s => s.isPlaying));
            EngineHost.Step(0.3f);
            // At 0.6 s every clip is done, and each source has been switched off and taken back.
            Assert.Equal(0, sources.Count(s => s.gameObject.activeSelf));
            audio.PlayAx();
            Assert.Equal(1, sources.Count(s => s.isPlaying));

            audio.DestroyPooling();
            EngineHost.Step(0.02f);
            // After DestroyPooling and a frame, the copies compare equal to null as destroyed
            // Unity objects, and only the original source remains.
            Assert.Equal(new[] { audio.SourceAx }, sources.Where(s => s != null));
        }

        [Fact]
        public void ParticlePoolLendsItsSystemsAndReusesThemWhenStopped()
        {
            var pool = new GameObject("pool");
            pool.SetActive(false);
            var particles = pool.AddComponent<ParticlePool>();
            particles.SourcePx = new GameObject("sparks").AddComponent<ParticleSystem>();
            var main = particles.SourcePx.main;
            main.loop = false;
            main.duration = 1f;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.5f);
            particles.Number = 2;
            particles.Offset = new Vector3(0f, 1f, 0f);
            pool.SetActive(true);
            EngineHost.Step(0.02f);

            var target = new GameObject("target").transform;
            target.position = new Vector3(5f, 0f, 0f);
            // The system goes under the target at its position (5, 0, 0), plus the offset (1, 0,
            // 0), plus the pool's Offset (0, 1, 0), which gives (6, 1, 0), with scale 2 on every
            // axis.
            var first = particles.NewPx(target, new Vector3(1f, 0f, 0f), 2f);
            Assert.Same(target, first.transform.parent);
            Assert.Equal(new Vector3(6f, 1f, 0f), first.transform.position);
            Assert.Equal(new Vector3(2f, 2f, 2f), first.transform.localScale);
            particles.FlashPx(new Vector3(0f, 0f, 3f));
            // With one lent and one flashed, the pool of 2 has nothing left.
            Assert.Null(particles.NewPx(Vector3.zero));

            particles.DeletePx(first);
            Assert.Same(particles.transform, first.transform.parent);
            // Giving the same system back twice throws.
            Assert.Throws<UnityException>(() => particles.DeletePx(first));
            EngineHost.Step(0.02f);
            // The system returned one frame earlier is lent again, and the one after it still
            // finds none.
            Assert.Same(first, particles.NewPx(Vector3.zero));
            Assert.Null(particles.NewPx(Vector3.zero));

            // a flashed system comes back once its duration and its particles' lifetime are over
            EngineHost.Step(1.4f);
            // From the flash this is 1.42 s, short of the 1 s duration plus 0.5 s particle
            // lifetime.
            Assert.Null(particles.NewPx(Vector3.zero));
            EngineHost.Step(0.2f);
            // 1.62 s is past 1.5, and the flashed system is free again.
            Assert.NotNull(particles.NewPx(Vector3.zero));
        }

        [Fact]
        public void SoundMixerRestartsASyncedChannelWhenItsLeaderLoops()
        {
            var mixerObject = new GameObject("mixer");
            mixerObject.SetActive(false);
            mixerObject.AddComponent<RandomList>();
            var mixer = mixerObject.AddComponent<SoundMixer>();
            var beat = Audio("beat", 1f, mixerObject.transform);
            var melody = Audio("melody", 3f, mixerObject.transform);
            var pad = Audio("pad", 3f, mixerObject.transform);
            mixer.Channels = new[]
            {
                new SoundMixerChannel { Source = beat, Clips = new[] { beat.clip }, LoopCounter = 2 },
                new SoundMixerChannel { Source = melody, Clips = new[] { melody.clip }, LoopCounter = 1, SyncIndex = 0 },
                new SoundMixerChannel { Source = pad, Clips = new[] { pad.clip }, SyncIndex = 0 },
            };
            // The mixer stays inactive until its channels are set.
            mixerObject.SetActive(true);
            EngineHost.Step(0.02f);
            Assert.True(beat.isPlaying && melody.isPlaying && pad.isPlaying);

            for (int i = 0; i < 5; i++)
                EngineHost.Step(0.25f);
            Assert.True(beat.isPlaying);
            // The beat looped at 1 s. Melody, synced to channel 0, restarted then, so at about
            // 1.27 s it is only about 270 samples in.
            Assert.InRange(melody.timeSamples, 0, 300);
            // The pad also names channel 0 as SyncIndex, but it played on without a restart, at
            // about 1270 samples.
            Assert.InRange(pad.timeSamples, 1000, 1500);
            // After one loop, the beat's counter, from LoopCounter 2, reads 1.
            Assert.Equal(1, mixer.Channels[0].ActiveLoopCounter);
        }

        #endregion

        [Fact]
        public void RecyclerReusesItsInstancesAndTellsThem()
        {
            var template = Make<Recycler>("spark");
            template.gameObject.AddComponent<Listener>();
            var first = template.ReuseInstance();
            // The first instance is a new copy, named with the "(Re)" prefix and switched on.
            Assert.Equal("(Re)spark", first.name);
            Assert.Equal(new[] { "created" }, first.GetComponent<Listener>().Messages);
            Assert.True(first.gameObject.activeSelf);

            first.RecycleIt();
            Assert.False(first.gameObject.activeSelf);
            Assert.Same(template.transform, first.transform.parent);
            // A recycled instance waits switched off under the template, and the next
            // ReuseInstance gives it back detached, with no parent.
            Assert.Same(first, template.ReuseInstance());
            Assert.Null(first.transform.parent);
            Assert.Equal(new[] { "created", "recycled", "reused" }, first.GetComponent<Listener>().Messages);
            Assert.True(first.gameObject.activeSelf);

            // without recycling an instance is simply destroyed, taken out of where it was
            var holder = Node("holder", null).transform;
            var plain = Node("plain", holder).AddComponent<Recycler>();
            // With recycling off, RecycleInstance detaches the instance and destroys it, and the
            // recycler itself stays under the holder.
            plain.IsRecyclingStart = false;
            holder.gameObject.SetActive(true);
            var once = plain.ReuseInstance();
            once.transform.SetParent(holder);
            plain.RecycleInstance(once);
            Assert.Null(once.transform.parent);
            Assert.Same(holder, plain.transform.parent);
            EngineHost.Step(0.02f);
            // Destroyed at the end of the frame, the instance then compares equal to null.
            Assert.True(once == null);
        }

        class Listener : MonoBehaviour
        {
            public List<string> Messages = new List<string>();
            /// <summary>
            /// Assigns a new list rather than adding, so the list holds only this instance's
            /// messages from its creation on.
            /// </summary>
            void OnRecyclerIsCreated() { Messages = new List<string> { "created" }; }
            void OnRecyclerIsReused() { Messages.Add("reused"); }
            void OnRecyclerIsRecycled() { Messages.Add("recycled"); }
        }

        #region scatter

        [Fact]
        public void ScatterScattersItsUnitsAtStartWhilePlaying()
        {
            var area = new GameObject("area");
            area.SetActive(false);
            // 100 by 50 pixels at 10 pixels a unit makes an area of 10 by 5 units.
            area.AddComponent<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(100, 50, TextureFormat.ARGB32, false), new Rect(0, 0, 100, 50), new Vector2(0.5f, 0.5f), 10f, 0, SpriteMeshType.Tight, Vector4.zero);
            area.AddComponent<ScScatter>();
            var source = World.Child<ScUnit>(area.transform, "unit");
            source.transform.localScale = new Vector3(5f, 5f, 1f);
            area.SetActive(true);
            EngineHost.Step(0.02f);
            // The source unit is switched off, and copies of it fill the area.
            Assert.False(source.gameObject.activeSelf);
            Assert.NotEmpty(area.GetComponentsInChildren<ScUnit>());
        }

        [Fact]
        public void ScatterPlacesUnitsOnlyWhereItsMapIsFree()
        {
            var area = new GameObject("area");
            area.SetActive(false);
            var picture = new Texture2D(100, 50, TextureFormat.ARGB32, false);
            area.AddComponent<SpriteRenderer>().sprite = Sprite.Create(picture, new Rect(0, 0, 100, 50), new Vector2(0.5f, 0.5f), 10f, 0, SpriteMeshType.Tight, Vector4.zero);
            var scatter = area.AddComponent<ScScatter>();
            // Auto scattering is off, so units are placed only by the calls below.
            scatter.IsAutoScatteringAtStart = false;
            ScUnit Unit(float x, float y, float size)
            {
                var unit = World.Child<ScUnit>(area.transform, "unit" + x);
                unit.transform.position = new Vector3(x, y, 0f);
                unit.transform.localScale = new Vector3(size, size, 1f);
                return unit;
            }
            var a = Unit(-2f, 0f, 2f);
            var b = Unit(-1f, 0.5f, 2f);
            var c = Unit(3f, 0f, 1f);
            area.SetActive(true);
            EngineHost.Step(0.02f);
            Assert.False(scatter.IsScatteringRunning);
            // 10 / 128, about 0.078, for this area 10 units wide.
            Assert.Equal(10f / 128f, scatter.FineUnit, 4);

            foreach (var unit in new[] { a, b, c })
                unit.RefreshMap();
            Assert.True(scatter.TryPlace(a));
            // b, 1 to the right and 0.5 up from a at the same size, overlaps a, so it is refused.
            // c, at x 3, is clear.
            Assert.False(scatter.IsAvailableToPlace(b));
            Assert.False(scatter.TryPlace(b));
            Assert.True(scatter.TryPlace(c));
            // Placing c a second time throws, unlike TryPlace, which returns false.
            Assert.Throws<UnityException>(() => scatter.Place(c));

            scatter.Clear();
            Assert.True(scatter.TryPlace(b));
            // After Clear, b goes in first and now a is the one refused.
            Assert.False(scatter.TryPlace(a));
        }

        [Fact]
        public void ScUnitStatsCountsTheUnitsInTheSizeRangesItIsGiven()
        {
            var stats = Node("scatter", null).AddComponent<ScUnitStats>();
            // One density gives one boundary at 16, so there are two ranges: up to 16, and from 16
            // up to the top value of 102400.
            stats.PixelDensityForSize = new[] { 16f };
            foreach (int size in new[] { 8, 20, 30 })
                Node("unit", stats.transform).AddComponent<ScUnit>().AlphaMapWidth = size;
            stats.PrintStats();
            // Widths 8, 20 and 30 give 1 and 2 units. The shares are cut down, not rounded: 1/3
            // gives 33 and 2/3 gives 66.
            Assert.Equal(new[] { "Size ranges of units:3", "S:0 - 16: 1 > 33%", "S:16 - 102400: 2 > 66%" }, Logged);
        }

        #endregion
    }
}
