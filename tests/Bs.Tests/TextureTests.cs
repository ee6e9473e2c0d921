/*
 * Tests for the TextureX bitmap helpers, GaussianBlur, AlphaJPGSprite and ProceduralMesh. Picture
 * builds a Texture2D from a function of each pixel, Pixel reads a single pixel back, and Bitmap
 * builds a grey TextureXBitmap. All of them index pixels row by row as x + y × width.
 */
using System.Linq;
using Union.Common;
using Union.Visuals;
using UnityEngine;
using Xunit;

namespace Bs.Tests
{
    public class TextureTests : Engine
    {
        static readonly Color32 Clear = new Color32(0, 0, 0, 0);
        static readonly Color32 White = new Color32(255, 255, 255, 255);

        /// <summary>
        /// ARGB32 with no mipmaps. Apply runs after SetPixels32 so the pixels are uploaded before
        /// the texture is used.
        /// </summary>
        static Texture2D Picture(int width, int height, System.Func<int, int, Color32> pixel)
        {
            var texture = new Texture2D(width, height, TextureFormat.ARGB32, false);
            var pixels = new Color32[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    pixels[x + y * width] = pixel(x, y);
            texture.SetPixels32(pixels);
            texture.Apply();
            return texture;
        }

        static Color32 Pixel(Texture2D texture, int x, int y)
        {
            return texture.GetPixels32()[x + y * texture.width];
        }

        /// <summary>
        /// Each byte becomes a grey of that level with full alpha, laid out in row order.
        /// </summary>
        static TextureXBitmap Bitmap(int width, int height, params byte[] greys)
        {
            return new TextureXBitmap(greys.Select(g => new Color32(g, g, g, 255)).ToArray(), width, height);
        }

        [Fact]
        public void TextureXDividesEnlargesAndScalesBitmaps()
        {
            Rect rect;
            // The expected 45 and 60 are the means of the left and right 2×2 blocks:
            // (0+100+20+60)/4 = 45 and (200+40+0+0)/4 = 60. The 4×3 result frames that 2×1 core at
            // rect (1,1,2,1), with edges repeating it, so row 0 equals row 1.
            var divided = TextureX.DividePixels(out rect, Bitmap(4, 2, 0, 100, 200, 40, 20, 60, 0, 0), 2, 1);
            Assert.Equal(new Rect(1f, 1f, 2f, 1f), rect);
            Assert.Equal(4, divided.Width);
            Assert.Equal(3, divided.Height);
            Assert.Equal(new byte[] { 45, 45, 60, 60 }, divided.Pixels.Skip(4).Take(4).Select(c => c.r));
            Assert.Equal(divided.Pixels.Skip(4).Take(4), divided.Pixels.Take(4));

            // 3×3 grows to 4×4 by repeating the last column and row, so 3, 6 and 9 appear twice
            // and the bottom row copies 7, 8, 9.
            var enlarged = TextureX.EnlargeToPOT(new TextureXBitmap(), Bitmap(3, 3, 1, 2, 3, 4, 5, 6, 7, 8, 9));
            Assert.Equal(4, enlarged.Width);
            Assert.Equal(4, enlarged.Height);
            Assert.Equal(new byte[] { 1, 2, 3, 3, 4, 5, 6, 6, 7, 8, 9, 9, 7, 8, 9, 9 }, enlarged.Pixels.Take(16).Select(c => c.r));
            int width, height;
            // 64 and 32 are already powers of two.
            Assert.False(TextureX.GetSizeOfEnlargedToPOT(out width, out height, 64, 32));
            // 200 drops to 128, and width keeps the ratio: 300 × 128 / 200 = 192.
            Assert.True(TextureX.GetSizeOfScaleDownToPOT(out width, out height, 300, 200));
            Assert.Equal((192, 128), (width, height));

            var scaled = TextureX.ScalePixels(new TextureXBitmap(2, 2), 2, 2, Bitmap(4, 4, Enumerable.Repeat((byte)90, 16).ToArray()));
            Assert.All(scaled.Pixels, c => Assert.Equal(new Color32(90, 90, 90, 255), c));
            // Left half white and right half clear on a 4×2 picture give a 2-wide result with an
            // opaque white left pixel and a transparent right one.
            var half = TextureX.ScalePixels(2, 1, 2, 1, Picture(4, 2, (x, y) => x < 2 ? White : Clear), true);
            Assert.Equal(2, half.width);
            Assert.Equal(255, Pixel(half, 0, 0).r);
            Assert.Equal(0, Pixel(half, 1, 0).a);
        }

        [Fact]
        public void TextureXDrawsPointsLinesAndArcs()
        {
            var blend = new TextureXBlend(TextureXBlend.Types.OneMinusAlpha);
            var target = new TextureXBitmap(8, 5, true);
            TextureX.DrawPoint(target, 0, 0, White, 1f, blend);
            // x 9 lies beyond the 8-pixel width and must not throw.
            TextureX.DrawPoint(target, 9, 0, White, 1f, blend);
            Assert.Equal(White, target.Pixels[0]);
            // Black at half strength over white gives 255 × 0.5 = 127.5, truncated to 127.
            TextureX.DrawPoint(target, 0, 0, new Color32(0, 0, 0, 255), 0.5f, blend);
            Assert.Equal(127, target.Pixels[0].r);

            // The line at y 2 from x 1 to 6 has thickness 2. Pixels x 2 to 5 come out fully red,
            // the end pixel at x 1 is partly covered, and row 1 stays clear.
            TextureX.DrawLine(target, 1f, 2f, 6f, 2f, new Color32(255, 0, 0, 255), blend, 2);
            Assert.All(Enumerable.Range(2, 4), x => Assert.Equal(new Color32(255, 0, 0, 255), target.Pixels[x + 2 * 8]));
            Assert.InRange(target.Pixels[1 + 2 * 8].a, 100, 160);
            Assert.All(Enumerable.Range(0, 8), x => Assert.Equal(Clear, target.Pixels[x + 1 * 8]));

            // a ring of radius 4 and thickness 2, red on one half and blue on the other
            var ring = new TextureXBitmap(17, 17, true);
            TextureX.DrawCircleArcs(ring, 8f, 8f, 4f, 0f, blend, new[]
            {
                new TextureXCircleArc(1f, new Color32(255, 0, 0, 255), 0.5f, 0f, 180f),
                new TextureXCircleArc(1f, new Color32(0, 0, 255, 255), 0.5f, 0f, 180f),
            });
            // Centre (8,8) and radius 4 put (8,4) and (8,12) on the ring, 4 pixels either side in
            // y. The centre and the corner stay transparent.
            Color32 At(int x, int y) { return ring.Pixels[x + y * 17]; }
            Assert.Equal(0, At(8, 8).a);
            Assert.Equal(0, At(0, 0).a);
            Assert.Equal(new Color32(255, 0, 0, 255), At(8, 4));
            Assert.Equal(new Color32(0, 0, 255, 255), At(8, 12));
        }

        [Fact]
        public void TextureXReadsHuesAlphaMapAndUsedRect()
        {
            var red = new Color32(255, 0, 0, 255);
            var green = new Color32(0, 255, 0, 255);
            var grey = new Color32(128, 128, 128, 255);
            var texture = Picture(8, 4, (x, y) => y == 3 ? Clear : x < 4 ? red : x < 7 ? green : grey);
            var counts = new int[6];
            float saturation;
            TextureX.CountColorsOnTexture(counts, out saturation, texture, new Rect(0, 0, 8, 4), 10f);
            // There are 6 hue buckets. Red fills 4 columns × 3 rows = 12 and green 3 × 3 = 9,
            // while the grey column and the clear row add nothing.
            Assert.Equal(new[] { 12, 0, 9, 0, 0, 0 }, counts);
            Assert.Equal(1f, saturation);

            // reds either side of hue 0 make a range that wraps round it
            var reds = Picture(10, 1, (x, y) => x < 5 ? new Color32(255, 0, 50, 255) : new Color32(255, 30, 0, 255));
            float hueMin, hueMax;
            // (255,0,50) has a hue of about 0.967 and (255,30,0) about 0.020. The expected edges
            // 0.9 and 0 fall on tenths, and min is larger than max because the range wraps.
            TextureX.CalculateTopRangeOfHueOnTexture(out hueMin, out hueMax, out saturation, reds, new Rect(0, 0, 10, 1), 10, 50f, 0f);
            Assert.Equal(0.9f, hueMin, 4);
            Assert.Equal(0f, hueMax, 4);

            var dots = Picture(8, 4, (x, y) => (x == 5 && y == 1) || (x == 0 && y == 3) ? White : Clear);
            int[] map;
            int mapWidth, mapHeight;
            TextureX.CreateAlphaMapOnTexture(dots, new Rect(0, 0, 8, 4), 0.5f, 2, out map, out mapWidth, out mapHeight);
            Assert.Equal((4, 2), (mapWidth, mapHeight));
            // With cells of 2, the 8×4 picture gives a 4×2 map, one int per row with bit x set.
            // The dot at (5,1) is cell (2,0), giving 1<<2 in row 0, and the dot at (0,3) is cell
            // (0,1), giving 1<<0 in row 1.
            Assert.Equal(new[] { 1 << 2, 1 << 0 }, map);
            // The dots span x 0–5 and y 1–3, so pixels cover x 0..6 and y 1..4. A margin of 1
            // widens this to x −1..7 and y 0..5, which is Rect(-1,0,8,5).
            Assert.Equal(new Rect(-1f, 0f, 8f, 5f), TextureX.CalculateUsedRectOnTexture(dots, new Rect(0, 0, 8, 4), 1f));
        }

        [Fact]
        public void TextureXDecodesJpegBytes()
        {
            var picture = Picture(16, 8, (x, y) => x < 8 ? new Color32(200, 40, 40, 255) : new Color32(40, 40, 200, 255));
            byte[] jpg = picture.EncodeToJPG(90);

            var texture = TextureX.DecodeJPG(jpg, false);
            Assert.Equal((16, 8), (texture.width, texture.height));
            // JPEG is lossy, so channels are checked within a range rather than for exact values.
            Assert.InRange(Pixel(texture, 2, 2).r, 180, 220);
            var bitmap = TextureX.DecodeJPG(new TextureXBitmap(true), jpg, true);
            Assert.Equal((16, 8), (bitmap.Width, bitmap.Height));
            Assert.InRange(bitmap.Pixels[14 + 3 * 16].b, 180, 220);
        }

        [Fact]
        public void GaussianBlurSpreadsAPixelAroundIt()
        {
            var source = new Color32[5 * 5];
            source[12] = White;
            var blur = new GaussianBlur { BlurType = GaussianBlur.BlurTypes.Average, BlurSize = 1f, IsBluredTextureEnlargedByBlurSize = true };
            blur.BlurOverlayHSB.a = 0f;
            Color32[] pixels;
            int width, height;
            // A 5×5 source with one white centre grows to 9×9, moving the centre from (2,2) to
            // (4,4). The spread is symmetric around it, and the colour stays white while only
            // alpha fades.
            Assert.True(blur.CreateBlurBitmap(out pixels, out width, out height, -1, source, 5, 5, new Rect(0, 0, 5, 5)));
            Assert.Equal((9, 9), (width, height));
            Color32 At(int x, int y) { return pixels[x + y * 9]; }
            Assert.InRange(At(4, 4).a, 1, 254);
            Assert.Equal(At(4, 4), At(5, 4));
            Assert.Equal(At(3, 3), At(5, 5));
            Assert.Equal(255, At(4, 4).r);
            Assert.Equal(0, At(0, 0).a);
            Assert.Equal(Vector2.one, blur.GeneratedBlurScale);
        }

        #region alpha jpg

        /// <summary>
        /// The tests' alpha assets differ only by bytes and by the extension in this name.
        /// </summary>
        static TextAsset Asset(string name, byte[] bytes)
        {
            return new TextAsset(bytes) { name = name };
        }

        /// <summary>
        /// Sets up globals, the AlphaJPGManager tag and persistence before the sprite is made. It
        /// gives an 8×4 JPEG of one colour, and the texture loads on the first Step because
        /// IsTextureAtStart is set.
        /// </summary>
        AlphaJPGSprite AlphaSprite(TextAsset alpha)
        {
            World.Globals();
            EngineHost.DefineTags(AlphaJPGManager.Tag);
            World.Persistence();

            var colours = Picture(8, 4, (x, y) => new Color32(200, 100, 50, 255));
            var sprite = Make<AlphaJPGSprite>();
            sprite.Source.IsDefined = true;
            sprite.Source.TextureWidth = 8;
            sprite.Source.TextureHeight = 4;
            sprite.Source.SpriteRect = new Rect(0f, 0f, 1f, 1f);
            sprite.TextureRGBAsset = Asset("picture.jpg", colours.EncodeToJPG(95));
            sprite.TextureAlphaAsset = alpha;
            sprite.IsTextureAtStart = true;
            EngineHost.Step(0.02f);
            return sprite;
        }

        [Fact]
        public void AlphaJpgJoinsTheColoursWithAPngAlpha()
        {
            // The alpha picture is fully opaque grey, and the expected alpha of 64 shows the alpha
            // is taken from its colour, not from its own alpha channel.
            var alpha = Picture(8, 4, (x, y) => x < 4 ? White : new Color32(64, 64, 64, 255));
            var sprite = AlphaSprite(Asset("picture.png", alpha.EncodeToPNG()));

            Texture2D texture = sprite.Texture;
            Assert.NotNull(texture);
            Assert.Equal((8, 4), (sprite.LoadedWidth, sprite.LoadedHeight));
            Assert.Equal(255, Pixel(texture, 1, 1).a);
            Assert.Equal(64, Pixel(texture, 6, 2).a);
            Assert.InRange(Pixel(texture, 6, 2).r, 185, 215);
            Assert.Same(texture, sprite.GetComponent<SpriteRenderer>().sprite.texture);
            Assert.Equal(1, AlphaJPGManager.Current.TexturesUseCounter);

            // a second sprite of the same picture shares the texture; flushing gives it back
            var again = World.Child<AlphaJPGSprite>(null, "again");
            again.Source = sprite.Source;
            again.TextureRGBAsset = sprite.TextureRGBAsset;
            again.TextureAlphaAsset = sprite.TextureAlphaAsset;
            // The second sprite reuses the loaded texture and raises the use count to 2. Flushing
            // it drops the count back to 1 and leaves the first sprite's texture in place.
            Assert.True(again.LoadTexture());
            Assert.Same(texture, again.Texture);
            Assert.Equal(2, AlphaJPGManager.Current.TexturesUseCounter);
            Assert.True(again.FlushTexture());
            Assert.Null(again.Texture);
            Assert.Equal(1, AlphaJPGManager.Current.TexturesUseCounter);
        }

        [Fact]
        public void AlphaJpgUnpacksARunLengthAlpha()
        {
            // 3 opaque, 1 half, 28 clear: "255 count", "128", "0 count"
            var sprite = AlphaSprite(Asset("picture.alpha", new byte[] { 255, 2, 128, 0, 27 }));
            Texture2D texture = sprite.Texture;
            // Each stored count is one less than its run: 2 gives 3 and 27 gives 28, so 3 + 1 + 28
            // = 32 = 8 × 4 pixels.
            Assert.Equal(new byte[] { 255, 255, 255, 128, 0, 0, 0, 0 }, Enumerable.Range(0, 8).Select(x => Pixel(texture, x, 0).a));
            Assert.All(Enumerable.Range(0, 8), x => Assert.Equal(0, Pixel(texture, x, 3).a));
        }

        #endregion

        /// <summary>
        /// A 2×1×1 box with one part each way gets a matching BoxCollider. OpAdd then merges the
        /// box with a copy of itself shifted by 2 on x into a new child named "sum". The merged
        /// mesh has twice the vertices and spans x from −1 to 3, the box's −1..1 plus the copy's
        /// 1..3.
        /// </summary>
        [Fact]
        public void ProceduralMeshBuildsABoxWithItsColliderAndAddsASecondOne()
        {
            var root = new GameObject("root");
            var box = World.Child<ProceduralMesh>(root.transform, "box");
            box.Operation = ProceduralMesh.Operations.Shape;
            box.Shape = ProceduralMesh.Shapes.Box;
            box.Scale = new Vector3(2f, 1f, 1f);
            box.LongitudeParts = box.LatitudeParts = 1;
            box.ColliderShape = ProceduralMesh.ColliderShapes.Box;
            box.Process();

            Mesh mesh = box.GetComponent<MeshFilter>().sharedMesh;
            Assert.Same(box.ResultMesh, mesh);
            VisualsTests.Near(new Vector3(2f, 1f, 1f), new Vector3(mesh.vertices.Max(v => v.x) - mesh.vertices.Min(v => v.x), mesh.vertices.Max(v => v.y) - mesh.vertices.Min(v => v.y), mesh.vertices.Max(v => v.z) - mesh.vertices.Min(v => v.z)));
            Assert.Equal(new Vector3(2f, 1f, 1f), box.GetComponent<BoxCollider>().size);
            Assert.Equal(mesh.vertices.Length, mesh.uv.Length);

            // the same box added again two units to the right, into a new object
            var add = World.Child<ProceduralMesh>(root.transform, "add");
            add.Operation = ProceduralMesh.Operations.OpAdd;
            add.SourceObject = add.OpSourceObject = box.gameObject;
            add.OpSourceOffset = new Vector3(2f, 0f, 0f);
            add.ResultName = "sum";
            add.Process();

            var sum = Toolkit.FindChild(root.transform, "sum");
            Assert.NotNull(sum);
            Mesh merged = sum.GetComponent<MeshFilter>().sharedMesh;
            Assert.Equal(2 * mesh.vertices.Length, merged.vertices.Length);
            Assert.Equal(-1f, merged.vertices.Min(v => v.x), 3);
            Assert.Equal(3f, merged.vertices.Max(v => v.x), 3);
        }
    }
}
