using System;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Bs.Host
{
	////-- game host
	////
	//// purpose: the engine's part of the start: it builds the scenes, runs the frame loop and turns typed commands into
	//// input; a test runs it in-process with Start and Execute, Program feeds it lines from standard input or a file
	public class GameHost
	{
		#region members

		public const float FrameTime = 1f / 60f;
		public const int ScreenWidth = 1280;
		public const int ScreenHeight = 720;

		public const string Help =
			"frames N            run N frames (60 a second)\n" +
			"until WORD [N]      run frames until WORD is in the status line of look (at most N frames, 3600 by default)\n" +
			"tap X Y             press the mouse at screen point X,Y (pixels, 0,0 is bottom left) for 3 frames, then release\n" +
			"press X Y           press the mouse at X,Y and run a frame\n" +
			"release [X Y]       release the mouse (at X,Y) and run a frame\n" +
			"drag X1 Y1 X2 Y2 [N]  press at X1,Y1, move to X2,Y2 in N frames (10 by default), release\n" +
			"key NAME [N]        hold a key (KeyCode name, e.g. LeftArrow, Alpha1) for N frames (1 by default), then release\n" +
			"type TEXT           put TEXT into the input field on the screen and end its editing\n" +
			"pick PATH           the file that the file picker returns next (a picture for my photos)\n" +
			"focus off|on        take the focus away from the application and pause it, or resume it and give the focus back\n" +
			"tilt X Y Z [N]      the sensor of the phone reads X,Y,Z (0 0 -1 lying face up) and N frames run (1 by default)\n" +
			"look                print the game's action and the buttons, texts and sprites on the screen\n" +
			"click NAME          press the button NAME (or PATH) of the menu on the screen\n" +
			"set NAME VALUE      set the slider NAME of the menu to VALUE, or its checkbox to on or off\n" +
			"quit                stop";

		private int mFrame;
		private Vector2 mMouse = new Vector2(ScreenWidth / 2f, ScreenHeight / 2f);
		private int mOpenedUrls;

		// the start option that runs the game as a phone, and the phone's side of the engine (null on a desktop)
		public const string PhoneOption = "phone";
		private Phone mPhone;
		private bool mIsDown;

		public bool IsQuitting { get; private set; }

		#endregion

		#region start

		////-- builds the title and main scenes on a fresh engine and starts with the title scene, keeping the game's files
		//// (PlayerPrefs, my photos) in persistentDataPath; the option is the program's third argument ("phone": as a phone)
		public void Start(string persistentDataPath, string option = null)
		{
			Directory.CreateDirectory(persistentDataPath);
			EngineHost.PersistentDataPath = persistentDataPath;
			EngineHost.Reset();
			EngineHost.SetScreen(ScreenWidth, ScreenHeight);
			EngineHost.DefineTags(Scenes.Tags);
			mPhone = option == PhoneOption ? new Phone() : null;
			if (mPhone != null)
			{
				mPhone.Start();
			}

			var scenes = new Scenes();
			scenes.UsePlatform = mPhone != null ? Union.Common.Globals.Platforms.Phone : Union.Common.Globals.Platforms.NotSelected;
			scenes.BuildPrefabs();
			EngineHost.RegisterScene(Scenes.TitleScene, scenes.BuildTitle);
			EngineHost.RegisterScene(Scenes.MainScene, scenes.BuildMain);
			var menuScenes = new MenuScenes(scenes);
			EngineHost.RegisterScene(MenuScenes.MenusScene, menuScenes.BuildMenus);
			var sessionScenes = new SessionScenes(scenes, menuScenes);
			sessionScenes.BuildPrefabs();
			EngineHost.RegisterScene(SessionScenes.SessionScene, sessionScenes.BuildSession);

			mFrame = 0;
			mOpenedUrls = 0;
			mIsDown = false;
			IsQuitting = false;
			EngineHost.SetMouse(mMouse, false);
			EngineHost.LoadFirstScene(option == MenuScenes.Option ? MenuScenes.MenusScene : Scenes.TitleScene);
		}

		#endregion

		#region commands

		////-- runs one command line and returns what it prints
		public string Execute(string line)
		{
			string[] words = (line ?? string.Empty).Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length <= 0 || words[0].StartsWith("#"))
			{
				return string.Empty;
			}
			try
			{
				switch (words[0].ToLowerInvariant())
				{
					case "frames":
						return Frames(Int(words, 1, 1));
					case "until":
						return Until(Word(words, 1), Int(words, 2, 3600));
					case "tap":
						SetMouse(Float(words, 1), Float(words, 2), true);
						Run(3);
						SetMouse(mMouse.x, mMouse.y, false);
						return Frames(3);
					case "press":
						SetMouse(Float(words, 1), Float(words, 2), true);
						return Frames(1);
					case "release":
						SetMouse(words.Length > 2 ? Float(words, 1) : mMouse.x, words.Length > 2 ? Float(words, 2) : mMouse.y, false);
						return Frames(1);
					case "drag":
						return Drag(Float(words, 1), Float(words, 2), Float(words, 3), Float(words, 4), Int(words, 5, 10));
					case "key":
						return Key(Word(words, 1), Int(words, 2, 1));
					case "type":
						return Type(line.Trim().Substring(words[0].Length).Trim());
					case "pick":
						SFB.StandaloneFileBrowser.PickedPath = line.Trim().Substring(words[0].Length).Trim();
						return "picker returns " + SFB.StandaloneFileBrowser.PickedPath;
					case "focus":
						return Focus(Word(words, 1));
					case "tilt":
						EngineHost.SetAcceleration(new Vector3(Float(words, 1), Float(words, 2), Float(words, 3)));
						return Frames(Int(words, 4, 1));
					case "look":
						return MenuReport.Control != null ? MenuReport.Look(mFrame, ScreenReport.StatusLine()) : ScreenReport.Look(mFrame);
					case "click":
						return Click(line.Trim().Substring(words[0].Length).Trim());
					case "set":
						return Set(Word(words, 1), Word(words, 2));
					case "quit":
						IsQuitting = true;
						return "quit";
					case "help":
						return Help;
					default:
						return "unknown command: " + words[0] + "\n" + Help;
				}
			}
			catch (FormatException exception)
			{
				return "wrong command: " + line.Trim() + " (" + exception.Message + ")";
			}
		}

		private string Frames(int frames)
		{
			Run(frames);
			return Status();
		}

		////-- runs frames without a status line: what the game asks of the system meanwhile is printed with the next one
		private void Run(int frames)
		{
			for (int i = 0; i < frames && !IsQuitting; i++)
			{
				Step();
			}
		}

		private string Until(string word, int frames)
		{
			for (int i = 0; i < frames && !IsQuitting; i++)
			{
				if (ScreenReport.HasWord(word))
				{
					return Status();
				}
				Step();
			}
			return ScreenReport.HasWord(word) ? Status() : Status() + "\n" + word + " not reached in " + frames + " frames";
		}

		private string Drag(float x1, float y1, float x2, float y2, int frames)
		{
			SetMouse(x1, y1, true);
			Step();
			for (int i = 1; i <= frames; i++)
			{
				SetMouse(Mathf.Lerp(x1, x2, i / (float)frames), Mathf.Lerp(y1, y2, i / (float)frames), true);
				Step();
			}
			SetMouse(x2, y2, false);
			return Frames(1);
		}

		private string Key(string name, int frames)
		{
			KeyCode key;
			if (!Enum.TryParse(name, true, out key))
			{
				throw new FormatException("no key " + name);
			}
			EngineHost.SetKey(key, true);
			Frames(frames);
			EngineHost.SetKey(key, false);
			return Frames(1);
		}

		////-- the input field on the screen takes the text, and the end of its editing goes where the scene wires it
		private string Type(string text)
		{
			TMPro.TMP_InputField field = null;
			foreach (var candidate in UnityEngine.Object.FindObjectsOfType<TMPro.TMP_InputField>())
			{
				if (candidate.gameObject.activeInHierarchy)
				{
					field = candidate;
					break;
				}
			}
			if (field == null)
			{
				return "no input field on the screen";
			}
			field.text = text;
			var game = UnityEngine.Object.FindObjectOfType<BsGame>();
			if (game != null && game.Settings != null && game.Settings.CheatInputField == field)
			{
				game.OnCheatIsEntered();
			}
			return Frames(1);
		}

		////-- the engine's messages when the application loses the focus and goes to the background, and when it comes back
		private string Focus(string state)
		{
			if (state == "off")
			{
				EngineHost.SendApplicationFocus(false);
				EngineHost.SendApplicationPause(true);
			}
			else if (state == "on")
			{
				EngineHost.SendApplicationPause(false);
				EngineHost.SendApplicationFocus(true);
			}
			else
			{
				throw new FormatException("focus is off or on");
			}
			return Frames(1);
		}

		////-- the event system submits the button of the menu on the screen, which calls what its onClick is wired to
		private string Click(string name)
		{
			var button = MenuReport.Find<UnityEngine.UI.Button>(name);
			if (button == null)
			{
				return "no button " + name + " on the screen";
			}
			if (!button.interactable)
			{
				return "button " + name + " is not interactable";
			}
			button.OnSubmit(new UnityEngine.EventSystems.BaseEventData(UnityEngine.EventSystems.EventSystem.current));
			return Frames(1);
		}

		////-- a slider of the menu on the screen is moved to the value; a checkbox is switched by the button it shows
		private string Set(string name, string value)
		{
			var checkbox = MenuReport.Find<Union.Menu.CheckboxButton>(name);
			if (checkbox != null)
			{
				if (value != "on" && value != "off")
				{
					throw new FormatException("on or off for a checkbox");
				}
				return (value == "on") == checkbox.IsOn ? Frames(1) : Click(name + "/" + (checkbox.IsOn ? "On" : "Off"));
			}
			var slider = MenuReport.Find<UnityEngine.UI.Slider>(name);
			if (slider == null)
			{
				return "no slider or checkbox " + name + " on the screen";
			}
			if (!slider.interactable)
			{
				return "slider " + name + " is not interactable";
			}
			slider.value = float.Parse(value, CultureInfo.InvariantCulture);
			return Frames(1);
		}

		#endregion

		#region frames and input

		private void SetMouse(float x, float y, bool isDown)
		{
			mMouse = new Vector2(x, y);
			mIsDown = isDown;
			EngineHost.SetMouse(mMouse, isDown);
		}

		private void Step()
		{
			if (mPhone != null)
			{
				mPhone.Touch(mMouse, mIsDown);
			}
			EngineHost.Step(FrameTime);
			mFrame++;
			if (EngineHost.QuitRequested)
			{
				IsQuitting = true;
			}
		}

		////-- a line after each command that runs frames: the frame, the game's action, and what the game asked of the system
		private string Status()
		{
			string status = "frame " + mFrame + ": " + ScreenReport.StatusLine();
			while (mOpenedUrls < EngineHost.OpenedUrls.Count)
			{
				status += "\nopened url " + EngineHost.OpenedUrls[mOpenedUrls++];
			}
			if (EngineHost.QuitRequested)
			{
				status += "\nthe game quit";
			}
			return status;
		}

		private static string Word(string[] words, int index)
		{
			if (index >= words.Length)
			{
				throw new FormatException("missing argument");
			}
			return words[index];
		}

		private static int Int(string[] words, int index, int defaultValue)
		{
			return index < words.Length ? int.Parse(words[index], CultureInfo.InvariantCulture) : defaultValue;
		}

		private static float Float(string[] words, int index)
		{
			return float.Parse(Word(words, index), CultureInfo.InvariantCulture);
		}

		#endregion
	}
}
