using UnityEngine;

namespace Bs.Host
{
	////-- pictures
	////
	//// purpose: the art the first commit lacks, drawn in code: a level's colours, its layers and its heights
	//// (flat-coloured shapes on a background), a logo, and plain shapes for buttons and icons
	internal static class Pictures
	{
		#region sizes

		public const int PictureWidth = 256;
		public const int PictureHeight = 144;

		// the hues of the layer picture, one for each of the map's layers (BsMapLayer ColorMin/ColorMax around them)
		public static readonly Color[] LayerColors = new Color[] { Color.red, Color.green, Color.blue };

		// warm backgrounds (their hues fall in the first layer)
		private static readonly Color[] Backgrounds = new Color[] { new Color(0.95f, 0.75f, 0.55f, 1f), new Color(0.9f, 0.6f, 0.5f, 1f), new Color(0.95f, 0.85f, 0.6f, 1f) };

		#endregion

		#region level pictures

		////-- a level: a background and two shapes, each in the colour of its own layer, placed by the level number
		public static Texture2D LevelColors(string name, int number)
		{
			Color background = Backgrounds[number % Backgrounds.Length];
			Color circle = new Color(0.2f, 0.7f + 0.05f * (number % 3), 0.25f, 1f);
			Color box = new Color(0.2f, 0.35f, 0.75f + 0.05f * (number % 4), 1f);
			return Draw(name + "-colors", number, background, circle, box);
		}

		////-- the layer of each pixel, told by its hue
		public static Texture2D LevelLayer(string name, int number)
		{
			return Draw(name + "-layer", number, LayerColors[0], LayerColors[1], LayerColors[2]);
		}

		////-- the depth of each pixel: the shapes stand out of the background
		public static Texture2D LevelHeight(string name, int number)
		{
			return Draw(name + "-height", number, new Color(0.4f, 0.4f, 0.4f, 1f), Color.white, new Color(0.8f, 0.8f, 0.8f, 1f));
		}

		private static Texture2D Draw(string name, int number, Color background, Color circle, Color box)
		{
			var pixels = new Color32[PictureWidth * PictureHeight];
			float cx = PictureWidth * (0.3f + 0.1f * (number % 3));
			float cy = PictureHeight * (0.45f + 0.1f * (number % 2));
			float radius = PictureHeight * 0.3f;
			int bx0 = (int)(PictureWidth * (0.55f + 0.05f * (number % 2))), bx1 = bx0 + PictureWidth / 4;
			int by0 = (int)(PictureHeight * (0.2f + 0.05f * (number % 3))), by1 = by0 + PictureHeight / 2;
			for (int y = 0; y < PictureHeight; y++)
			{
				for (int x = 0; x < PictureWidth; x++)
				{
					Color color = background;
					if (x >= bx0 && x < bx1 && y >= by0 && y < by1)
					{
						color = box;
					}
					float dx = x - cx, dy = y - cy;
					if (dx * dx + dy * dy <= radius * radius)
					{
						color = circle;
					}
					pixels[x + y * PictureWidth] = color;
				}
			}
			return Texture(name, PictureWidth, PictureHeight, pixels);
		}

		#endregion

		#region plain shapes

		////-- a flat rectangle (buttons, icons, the fader)
		public static Texture2D Plain(string name, int width, int height, Color color)
		{
			var pixels = new Color32[width * height];
			for (int i = 0; i < pixels.Length; i++)
			{
				pixels[i] = color;
			}
			return Texture(name, width, height, pixels);
		}

		////-- a flat disc on a transparent square (level icons, the logo)
		public static Texture2D Disc(string name, int size, Color color)
		{
			var pixels = new Color32[size * size];
			float r = size / 2f;
			for (int y = 0; y < size; y++)
			{
				for (int x = 0; x < size; x++)
				{
					float dx = x + 0.5f - r, dy = y + 0.5f - r;
					pixels[x + y * size] = (dx * dx + dy * dy <= r * r) ? color : new Color(0f, 0f, 0f, 0f);
				}
			}
			return Texture(name, size, size, pixels);
		}

		////-- a sprite of the whole texture, pivot in the middle, 100 pixels a unit as BsGameInfo.PixelPerUnit
		public static Sprite Sprite(Texture2D texture)
		{
			var sprite = UnityEngine.Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
			sprite.name = texture.name;
			return sprite;
		}

		private static Texture2D Texture(string name, int width, int height, Color32[] pixels)
		{
			var texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
			texture.name = name;
			texture.SetPixels32(pixels);
			texture.Apply();
			return texture;
		}

		#endregion
	}
}
