/*
 * Exercises the Union.Common helpers with xUnit facts, each building its own inputs and asserting
 * exact results. The first facts cover Toolkit parsing, tag formatting, day counting, text
 * encoding, hierarchy search and destruction, easing and angle math, and export-data loading. The
 * later facts cover MultiDictionary, GridMap, RectSurface and MinMaxRange. The Make helper and
 * EngineHost frame steps come from the Engine base, and scene objects are built with the World
 * helpers that sit beside the visuals tests. A frame step is taken wherever an assertion depends
 * on deferred destruction or on a component having run once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Union.Common;
using UnityEngine;
using Xunit;

namespace Bs.Tests
{
    /// <summary>
    /// Derives from Engine so that Make and the EngineHost steps can be called without
    /// qualification.
    /// </summary>
    public class ToolkitTests : Engine
    {
        /// <summary>
        /// Has two known names, so enum parsing, fallback and round-tripping can be checked
        /// exactly.
        /// </summary>
        enum Fruit { Apple, Pear }

        [Fact]
        public void ToolkitParsesArraysEnumsAndTildedNumbers()
        {
            Assert.Equal(new[] { 4, 5, 6 }, Toolkit.ParseToArray<int>("[3][4][5][6]", true));
            // With these flags a comma-separated list is read, and neither the space after the
            // comma nor the trailing semicolon adds an element.
            Assert.Equal(new[] { 1.5f, -2f }, Toolkit.ParseToArray<float>("1.5, -2;", false, true));
            Assert.Equal("[2][4][5]", Toolkit.ToString<int>(new[] { 4, 5 }, true));
            // Enums round-trip: ToString with both flags false writes text that the default
            // ParseToArray reads back in the same order.
            Assert.Equal(new[] { Fruit.Pear, Fruit.Apple }, Toolkit.ParseToArray<Fruit>(Toolkit.ToString(new[] { Fruit.Pear, Fruit.Apple }, false, false)));
            // One unparsable element makes the whole result null, not a partial array.
            Assert.Null(Toolkit.ParseToArray<int>("[1][x][3]"));
            // A negative leading count is rejected with null.
            Assert.Null(Toolkit.ParseToArray<int>("[-1][3]", true));
            Assert.Equal(Fruit.Apple, Toolkit.ParseEnum("Banana", Fruit.Apple));
            Assert.Equal(Fruit.Pear, Toolkit.ParseEnum("Pear", Fruit.Apple));

            // value is boxed and passed by ref; TryParseString stores a new boxed value of the
            // requested type, which is why the checks compare against int 255 and float 2.5f. A
            // leading '#' marks hexadecimal.
            object value = 0;
            Assert.True(Toolkit.TryParseString(typeof(int), "#ff", ref value));
            Assert.Equal(255, value);
            // Leading whitespace and the C# float suffix 'f' are both accepted.
            Assert.True(Toolkit.TryParseString(typeof(float), " 2.5f", ref value));
            Assert.Equal(2.5f, value);
            Vector3 vector = Vector3.zero;
            // Two components give a vector whose z is 0.
            Assert.True(Toolkit.TryParseString("1,2", ref vector));
            Assert.Equal(new Vector3(1f, 2f, 0f), vector);

            // The suffix scales the number: "1.5k" gives 1.5 × 1000 = 1500. Text that is not a
            // number returns the supplied default, 7.
            Assert.Equal(1500f, Toolkit.ParseFloatWithMultiplicator("1.5k"));
            Assert.Equal(0.002f, Toolkit.ParseFloatWithMultiplicator("2x"), 6);
            Assert.Equal(7f, Toolkit.ParseFloatWithMultiplicator("seven", 7f));
            string text;
            float number;
            // The input splits at the tilde and both sides are trimmed. The number may carry a
            // suffix, as "~2m" giving 2000000 shows.
            Assert.True(Toolkit.SplitTextAndTildedNumber(" speed ~ 1.5", out text, out number, -1f));
            Assert.Equal(("speed", 1.5f), (text, number));
            // With nothing before the tilde, the text comes back null and not empty.
            Assert.True(Toolkit.SplitTextAndTildedNumber("~2m", out text, out number, -1f));
            Assert.Equal(((string)null, 2000000f), (text, number));
            // Without a tilde the method returns false, the whole input goes to text, and number
            // takes the passed default.
            Assert.False(Toolkit.SplitTextAndTildedNumber("plain", out text, out number, -1f));
            Assert.Equal(("plain", -1f), (text, number));
            Assert.Equal("speed", Toolkit.SplitTextFromTilded(" speed ~1.5"));
            string first, second;
            // Both halves come back trimmed.
            Assert.True(Toolkit.SplitTildedTexts("a ~ b", out first, out second));
            Assert.Equal(("a", "b"), (first, second));
        }

        [Fact]
        public void ToolkitFormatsTextWithTags()
        {
            // A bracketed name is replaced by its dictionary value. The value for "who" holds a
            // tag of its own, and that tag is formatted too, giving <b>bob</b>.
            var texts = new Dictionary<string, string> { { "who", "[b]bob[/]" }, { "n", "7" } };
            // [b] and [u] become bold and underline, [+2] a relative size and [*rrggbb] a colour.
            // Each [/] closes the latest open tag, so nested tags close inside out.
            Assert.Equal("<b><u>Hi</u></b> <size=+2>there</size> <color=#ff0000>x</color>",
                Toolkit.FormatWithTags("[b][u]Hi[/][/] [+2]there[/] [*ff0000]x[/]"));
            // [cap] capitalises the next letter and [%n] inserts the text value of n. A bare [n]
            // still becomes a newline, even though "n" is a key in the dictionary.
            Assert.Equal("Hello <b>bob</b>, 7 apples\n", Toolkit.FormatWithTags("[cap]hello [who], [%n] apples[n]", texts));
            // [^x~5] defines the number x as 5 and prints nothing, then [%#x] prints it. The float
            // dictionary supplies y, and z, found in neither dictionary, adds nothing.
            Assert.Equal("5 and 2.5", Toolkit.FormatWithTags("[^x~5][%#x] and [%%y][%z]", null, new Dictionary<string, float> { { "y", 2.5f } }));
            // Runs of spaces collapse and the outer ones go, and both sentence starts are
            // capitalised.
            Assert.Equal("One. Two", Toolkit.FormatWithTags("[cap][1space][trim]  one.   two  "));
            // An unknown tag is dropped, and an unclosed bracket drops the rest of the text, so
            // the space before it remains.
            Assert.Equal("left right ", Toolkit.FormatWithTags("left [unknown]right [broken tag"));
            Assert.True(Toolkit.IsFormattingWithTags("a [b]"));
            Assert.False(Toolkit.IsFormattingWithTags("plain"));
        }

        [Fact]
        public void ToolkitCountsDatesFrom2016AndDaysAcrossYears()
        {
            // CurrentDateTime counts seconds from the epoch built here. The five-second window
            // covers the time between the two reads.
            double expected = (DateTime.Now - new DateTime(2016, 1, 1)).TotalSeconds;
            Assert.InRange(Toolkit.CurrentDateTime, expected - 5, expected + 5);
            // CurrentDateYearsAndDays packs year × 1000 + day of year into one int, which is the
            // format the next calls take.
            Assert.Equal(DateTime.Now.Year * 1000 + DateTime.Now.DayOfYear, Toolkit.CurrentDateYearsAndDays);
            // Argument order does not matter. From day 365 of a leap year to day 1 of the next
            // year is two days, because day 366 lies between them.
            Assert.Equal(2, Toolkit.GetElapsedDaysBetweenYearsAndDays(2017001, 2016365));
            Assert.Equal(2, Toolkit.GetElapsedDaysBetweenYearsAndDays(2016365, 2017001));
            // Across two whole years the count is 366 + 365, because the first year is a leap
            // year.
            Assert.Equal(366 + 365, Toolkit.GetElapsedDaysBetweenYearsAndDays(2016010, 2018010));
        }

        [Fact]
        public void ToolkitStripsDiacriticsAndEncodesTextAsLettersAndNumbers()
        {
            // Each accented letter maps to its base letter and keeps its case.
            Assert.Equal("eAnu", new string("éÅñü".Select(Toolkit.GetLetterWithoutDiacritics).ToArray()));
            // A letter with no diacritic to strip is returned unchanged.
            Assert.Equal('ß', Toolkit.GetLetterWithoutDiacritics('ß'));

            // The encoding contains only ASCII letters and digits. Decoding with the same flags
            // restores the non-ASCII ë, the space and the '!'.
            string encoded = Toolkit.GetStringByLettersAndNumbers("Zoë 42!", false, true);
            Assert.Matches("^[A-Za-z0-9]+$", encoded);
            Assert.Equal("Zoë 42!", Toolkit.DecodeStringByLettersAndNumbers(encoded, false, true));
            // With default flags the plain letters pass through, and the other characters become
            // letter-and-digit sequences, in exactly the form the expected string shows.
            Assert.Equal("Abzx33y", Toolkit.GetStringByLettersAndNumbers("Ab !"));
        }

        /// <summary>
        /// Counts runs of its loading hook, so the test can see that InstantiateAndLoad runs it
        /// once on the copy.
        /// </summary>
        class Part : LoadableComponent
        {
            public int Loads;
            protected override void OnComponentIsLoading() { base.OnComponentIsLoading(); Loads++; }
        }

        [Fact]
        public void ToolkitFindsInstantiatesAndDestroysInTheHierarchy()
        {
            // Builds root / arm (2) / hand / finger. arm and hand carry Part, while finger is a
            // bare object.
            var root = new GameObject("root").transform;
            var arm = World.Child<Part>(root, "arm (2)");
            var hand = World.Child<Part>(arm.transform, "hand");
            World.Node("finger", hand.transform);
            // Path parts are separated by '/' and '*' works as a wildcard. A leading '/' finds a
            // name at any depth, while a plain name is looked up from root's direct children, so
            // "hand" alone is not found.
            Assert.Same(hand.transform, Toolkit.FindChild(root, "arm (2)/hand"));
            Assert.Same(hand.transform, Toolkit.FindChild(root, "arm*/hand"));
            Assert.Equal("finger", Toolkit.FindChild(root, "/finger").name);
            Assert.Null(Toolkit.FindChild(root, "hand"));
            // The search walks up from hand and returns the Part on arm.
            Assert.Same(arm, Toolkit.GetAnyParent<Part>(hand));
            // The path is relative to root and leaves out root's own name.
            Assert.Equal("arm (2)/hand/finger", Toolkit.GetPathOfChild(root, Toolkit.FindChild(root, "/finger")));

            // The copy gets the next index in its name, so "arm (2)" becomes "arm (3)". It is
            // parented under root, its whole subtree comes with it, and its loading hook runs
            // exactly once.
            var copy = Toolkit.InstantiateAndLoad(arm, root);
            Assert.Equal("arm (3)", copy.name);
            Assert.Equal(1, copy.Loads);
            Assert.Same(root, copy.transform.parent);
            Assert.Equal("hand", Toolkit.FindChild(copy.transform, "hand").name);
            // A name without an index gets (1). A given index string replaces an existing number.
            Assert.Equal("arm (1)", Toolkit.GetIndexedName("arm"));
            Assert.Equal("arm (x)", Toolkit.GetIndexedName("arm (2)", "x"));

            // Destroy returns null, so the result can be assigned back to the caller's reference.
            // At once, child LoadableComponents are marked Destroyed and the object is detached
            // from its parent; the objects themselves are gone only after the next frame step.
            Assert.Null(Toolkit.Destroy(arm));
            Assert.Equal(LoadableComponent.LoadingStates.Destroyed, hand.LoadingState);
            Assert.Null(arm.transform.parent);
            EngineHost.Step(0.02f);
            // Unity's overloaded == reports destroyed objects as null.
            Assert.True(arm == null && hand == null);
            // Only root's immediate children are returned, which now means just the copy.
            Assert.Equal(new[] { copy.transform }, Toolkit.GetDirectChildren<Transform>(root.gameObject));
            World.Node("off", root).SetActive(false);
            // With these flags, the inactive "off" child is not returned.
            Assert.Equal(new[] { copy.transform }, Toolkit.GetDirectChildren<Transform>(root.gameObject, false, true));
        }

        [Fact]
        public void ToolkitEasesRatiosAndAngles()
        {
            // The easing is (1 − cos(πt)) / 2: 0.5 maps to 0.5 and 0.25 maps to (1 − cos(π/4)) /
            // 2. An input above 1 gives 1.
            Assert.Equal(0.5f, Toolkit.GetSmoothRatio(0.5f), 5);
            Assert.Equal((1f - Mathf.Cos(Mathf.PI / 4f)) / 2f, Toolkit.GetSmoothRatio(0.25f), 5);
            Assert.Equal(1f, Toolkit.GetSmoothRatio(3f));
            Assert.Equal(0.25f, Toolkit.GetSmoothRatio(1f, 4f));
            // When the second argument is zero, the third value, 0.7, is returned.
            Assert.Equal(0.7f, Toolkit.GetSmoothRatio(1f, 0f, 0.7f));
            Assert.Equal(0.5f, Toolkit.GetLoopRatio(0.75f, 1f), 5);
            Assert.Equal(1f, Toolkit.GetHalfLoopRatio(0.5f), 5);
            // Here each extra unit of the second argument halves the result: 0.25, then 0.125.
            Assert.Equal(0.25f, Toolkit.ExpRatio(0.5f, 1f));
            Assert.Equal(0.125f, Toolkit.ExpRatio(0.5f, 2f));
            Assert.Equal(new[] { 0f, 1f }, new[] { Toolkit.GetSmoothExpRatio(0f), Toolkit.GetSmoothExpRatio(1f) });
            // MoveLerp moves toward the target by at most the third value. From 2 toward 3 with
            // step 5 it stops at 3, and toward −3 with step 0.5 it gives 1.5.
            Assert.Equal(3f, Toolkit.MoveLerp(2f, 3f, 5f));
            Assert.Equal(1.5f, Toolkit.MoveLerp(2f, -3f, 0.5f));
            // GetAngle360 wraps into 0..360, and GetAngle180 maps 270 to −90.
            Assert.Equal(270f, Toolkit.GetAngle360(-90f));
            Assert.Equal(10f, Toolkit.GetAngle360(370f));
            Assert.Equal(-90f, Toolkit.GetAngle180(270f));
            // The angle runs counter-clockwise from +x on a 0..360 scale, so (−1, −1) gives 225
            // and not −135.
            Assert.Equal(135f, Toolkit.GetAngle(new Vector2(-1f, 1f)), 3);
            Assert.Equal(225f, Toolkit.GetAngle(new Vector2(-1f, -1f)), 3);
        }

        [Fact]
        public async System.Threading.Tasks.Task ExportDataReadsNamedBranchesAndTheirValues()
        {
            // Brackets nest into branches, and name=value gives a branch its text. Names starting
            // with '@' are also keys in the returned dictionary. ';' comments out the rest of its
            // line, including brackets, and quotes keep brackets inside text.
            var branches = Toolkit.LoadExportData(
                "[@image=\"sky [blue]\"\n" +
                "  [width=64] ; a comment [ignored]\n" +
                "  [images [layer=front] [@back=far  blue hills]]\n" +
                "]");
            // The root key and the "@image" key give the same branch object.
            var root = branches[Toolkit.ExportData_Branch_Root];
            Assert.Same(branches["@image"], root);
            Assert.Equal("sky [blue]", root.Text.Trim());
            Assert.Equal("64", root.ChildrenByName["width"].Text.Trim());
            // The inner group is stored under the name held by ExportData_Branch_SubBranches, and
            // its children keep source order.
            var images = root.ChildrenByName[Toolkit.ExportData_Branch_SubBranches];
            Assert.Equal(new[] { "layer", "@back" }, images.Children.Select(b => b.Name));
            Assert.Same(images, branches["@back"].Parent);
            // A run of spaces in unquoted text collapses to one.
            Assert.Equal("far blue hills", branches["@back"].Text.Trim());
            // The commented-out bracket adds no child, which leaves width and images.
            Assert.Equal(2, root.Children.Count);
            Assert.Null(Toolkit.LoadExportData(""));
            // A missing closing bracket must not hang the loader. The load runs on a worker task,
            // has to finish within two seconds, and still returns the branch read so far.
            var cut = System.Threading.Tasks.Task.Run(() => Toolkit.LoadExportData("[@cut [w=1]"));
            Assert.Same(cut, await System.Threading.Tasks.Task.WhenAny(cut, System.Threading.Tasks.Task.Delay(2000)));
            Assert.Equal("1", (await cut)["@cut"].ChildrenByName["w"].Text.Trim());
        }

        [Fact]
        public void MultiDictionaryRemovesAKeyWithAllItsValues()
        {
            // the class is internal to the game's assembly
            var type = typeof(Toolkit).Assembly.GetType("Union.Common.MultiDictionary`2").MakeGenericType(typeof(string), typeof(string));
            // The type is reached only by reflection, so every call goes through Call, which picks
            // the overload from the runtime types of its string arguments.
            object names = Activator.CreateInstance(type);
            object Call(string method, params string[] args) => type.GetMethod(method, args.Select(a => a.GetType()).ToArray()).Invoke(names, args);
            Call("Add", "sky", "blue");
            Call("Add", "sky", "grey");
            Call("Add", "sea", "green");
            // A key keeps all its values in the order they were added. Remove drops them together,
            // after which GetValue gives null for that key while other keys are untouched.
            Assert.Equal(new[] { "blue", "grey" }, Call("GetValues", "sky"));
            Assert.True((bool)Call("Remove", "sky"));
            Assert.False((bool)Call("ContainsKey", "sky"));
            Assert.Null(Call("GetValue", "sky"));
            Assert.Equal("green", Call("GetValue", "sea"));
        }

        /// <summary>
        /// Its id and area are plain fields, so the test can place items at chosen rects.
        /// </summary>
        class Tile : GridItem
        {
            public int ID;
            public Rect Rect;
            public int GetGridID() { return ID; }
            public Rect GetGridRect() { return Rect; }
        }

        [Fact]
        public void GridMapFindsItemsByAreaAndFreePlaces()
        {
            var grid = Make<GridMap>();
            grid.MapSize = new Vector2(10f, 10f);
            EngineHost.Step(0.02f);
            var corner = new Tile { ID = 1, Rect = new Rect(-5f, -5f, 2f, 2f) };
            var middle = new Tile { ID = 2, Rect = new Rect(0f, 0f, 1f, 1f) };
            grid.AddItem(corner);
            grid.AddItem(middle);

            // A small rect inside the corner tile returns just that tile. The full query starting
            // at −5 shows that the 10 × 10 map is centred on the origin.
            Assert.Equal(new GridItem[] { corner }, grid.GetItemsFrom<GridItem>(new Rect(-4.8f, -4.8f, 0.5f, 0.5f)));
            Assert.Equal(new[] { 1, 2 }, grid.GetItemsFrom<Tile>(new Rect(-5f, -5f, 10f, 10f)).Select(t => t.ID).OrderBy(i => i));
            // The last argument is a minimum overlap. The 2 × 2 query at −4.2 shares 1.2 × 1.2 =
            // 1.44 with the tile, which is 0.36 of either rect, below 0.5, so the result is null.
            // The next query shares 1.5 × 2 = 3, which is 0.75 of the tile and all of the query.
            Assert.Null(grid.GetItemFrom<Tile>(new Rect(-4.2f, -4.2f, 2f, 2f), 0.5f));
            Assert.Same(corner, grid.GetItemFrom<Tile>(new Rect(-5f, -5f, 1.5f, 2f), 0.5f));

            // The returned rect is at least the requested size and holds no item.
            Rect place = grid.FindPlaceFor(new Vector2(3f, 3f));
            Assert.True(place.width >= 3f && place.height >= 3f, place.ToString());
            Assert.Empty(grid.GetItemsFrom<Tile>(place));
            grid.RemoveItem(middle);
            Assert.Empty(grid.GetItemsFrom<Tile>(new Rect(0f, 0f, 1f, 1f)));
        }

        [Fact]
        public void RectSurfaceAndRangesFollowTheirObject()
        {
            // WorldRect is Rect scaled by localScale and moved by position: (0, 0, 1, 0.5) at (1,
            // 2) with scale 2 becomes (1, 2, 2, 1).
            var surface = Make<RectSurface>();
            surface.Rect = new Rect(0f, 0f, 1f, 0.5f);
            surface.transform.position = new Vector3(1f, 2f, 0f);
            surface.transform.localScale = new Vector3(2f, 2f, 1f);
            Assert.Equal(new Rect(1f, 2f, 2f, 1f), surface.WorldRect);

            // Without a RandomList, GetValue returns the midpoint (2 + 6) / 2 = 4. With one, and
            // through Value, results stay within 2..6.
            var range = new MinMaxRange(2f, 6f);
            Assert.Equal(4f, range.GetValue(null));
            var random = Make<RandomList>();
            Assert.All(Enumerable.Range(0, 20), i => Assert.InRange(range.GetValue(random), 2f, 6f));
            Assert.All(Enumerable.Range(0, 20), i => Assert.InRange(range.Value, 2f, 6f));
        }
    }
}
