using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Union.Common;
using Union.Menu;
using Union.Session;
using Union.Visuals;

namespace Bs.Host
{
	////-- menu report
	////
	//// purpose: what a scene of Union menus shows, in words: the active menu, an open message box or progress bar, the
	//// running transition, the session scene's action and what its interactors last routed, and the music; then the
	//// menu's buttons (with their labels), texts, sliders and checkboxes, named by their path under the menu, which the
	//// click and set commands take, and the session's items with the function of their interactor and their place
	internal static class MenuReport
	{
		#region status

		////-- the menu control of the scene, if the scene has one
		public static MenuControlScene Control
		{
			get { return Globals.Current != null ? Globals.Current.TransitionMenuControl : null; }
		}

		////-- the menu, its open box or progress bar, the transition to the next menu, the music; null without menus
		public static string StatusLine()
		{
			MenuControlScene control = Control;
			if (control == null)
			{
				return null;
			}
			var line = new StringBuilder();
			Menu menu = control.ActiveMenu;
			line.Append("menu: ").Append(menu != null ? menu.name : "none");
			if (menu != null && menu.ActiveMessageBox != null)
			{
				line.Append("  box: ").Append(menu.ActiveMessageBox.Name);
			}
			if (menu != null && menu.IsProgressBarActive)
			{
				line.Append("  progress: ").Append(menu.ProgressBar.name);
			}
			if (control.ActiveTransition != null)
			{
				line.Append("  transition: ").Append(control.ActiveTransition.Type).Append("->").Append(control.NextMenu != null ? control.NextMenu.name : control.NextScene);
			}
			var scene = Object.FindObjectOfType<BsGameScene>();
			if (scene != null)
			{
				line.Append("  scene: ").Append(scene.CurrentAction);
				object pressed = ScreenReport.Private(scene, "lastPressedButtonFunction");
				object clicked = ScreenReport.Private(scene, "lastClickedButtonFunction");
				line.Append((BsInteractor.Functions)pressed != BsInteractor.Functions.None ? "  pressed: " + pressed : string.Empty);
				line.Append((BsInteractor.Functions)clicked != BsInteractor.Functions.None ? "  clicked: " + clicked : string.Empty);
				line.Append((bool)ScreenReport.Private(scene, "isClickHappened") ? "  click: happened" : string.Empty);
			}
			var persistence = Globals.PersistenceGlobals;
			if (persistence != null && !string.IsNullOrEmpty(persistence.CurrentMusic))
			{
				line.Append("  music: ").Append(persistence.CurrentMusic);
			}
			return line.ToString();
		}

		#endregion

		#region look

		public static string Look(int frame, string statusLine)
		{
			var text = new StringBuilder();
			text.Append("frame ").Append(frame).Append(": ").Append(statusLine).Append('\n');
			Menu menu = Control.ActiveMenu;
			if (menu == null)
			{
				return text.Append("no menu").ToString();
			}
			text.Append("menu   ").Append(menu.name).Append(' ').Append(menu.CurrentControlStatus).Append('\n');
			for (int i = 0; i < menu.transform.childCount; i++)
			{
				Report(menu.transform.GetChild(i), menu.transform, text);
			}
			var scene = Object.FindObjectOfType<BsGameScene>();
			var camera = Globals.Current.MainCamera as OrthoCamera;
			if (scene != null && camera != null)
			{
				text.Append("scene  ").Append(scene.name).Append(' ').Append(scene.CurrentAction).Append(", last pressed at ").Append(ScreenReport.Point(camera, (Vector3)ScreenReport.Private(scene, "lastPressedButtonPos"))).Append('\n');
				foreach (Session session in scene.GetComponentsInChildren<Session>(true))
				{
					foreach (SessionItem item in session.GetItems())
					{
						var interactor = item.GetComponentInChildren<BsInteractor>();
						text.Append("item   ").Append(item.Name).Append(' ').Append(interactor != null ? interactor.Function.ToString() : "-").Append(" at ").Append(ScreenReport.Point(camera, item.transform.position)).Append('\n');
					}
				}
			}
			return text.ToString().TrimEnd('\n');
		}

		private static void Report(Transform transform, Transform menu, StringBuilder text)
		{
			if (!transform.gameObject.activeInHierarchy)
			{
				return;
			}
			string path = Path(transform, menu);
			var box = transform.GetComponent<MessageBox>();
			if (box != null)
			{
				text.Append("box    ").Append(path).Append(' ').Append(box.CurrentAction).Append('\n');
			}
			var bar = transform.GetComponent<ProgressBar>();
			if (bar != null)
			{
				text.Append("bar    ").Append(path).Append('\n');
			}
			var checkbox = transform.GetComponent<CheckboxButton>();
			if (checkbox != null)
			{
				text.Append("toggle ").Append(path).Append(checkbox.IsOn ? " on" : " off").Append('\n');
				return;
			}
			var button = transform.GetComponent<Button>();
			if (button != null)
			{
				var label = transform.GetComponentInChildren<TextMeshProSprite>();
				text.Append("button ").Append(path);
				if (label != null && !string.IsNullOrEmpty(label.Text))
				{
					text.Append(" \"").Append(label.Text).Append('"');
				}
				text.Append(button.interactable ? string.Empty : " (not interactable)").Append('\n');
				return;
			}
			var slider = transform.GetComponent<Slider>();
			if (slider != null)
			{
				text.Append("slider ").Append(path).Append(' ').Append(slider.value.ToString("0.##", CultureInfo.InvariantCulture)).Append('\n');
			}
			var textSprite = transform.GetComponent<TextMeshProSprite>();
			if (textSprite != null && !string.IsNullOrEmpty(textSprite.Text))
			{
				text.Append("text   ").Append(path).Append(" \"").Append(textSprite.Text).Append("\"\n");
			}
			for (int i = 0; i < transform.childCount; i++)
			{
				Report(transform.GetChild(i), menu, text);
			}
		}

		#endregion

		#region what the commands take

		////-- a component of the active menu that shows, by its name or its path under the menu
		public static T Find<T>(string name) where T : Component
		{
			MenuControlScene control = Control;
			Menu menu = control != null ? control.ActiveMenu : null;
			if (menu == null)
			{
				return null;
			}
			foreach (T component in menu.GetComponentsInChildren<T>())
			{
				if (component.name == name || Path(component.transform, menu.transform) == name)
				{
					return component;
				}
			}
			return null;
		}

		private static string Path(Transform transform, Transform menu)
		{
			return transform.parent == menu || transform.parent == null ? transform.name : Path(transform.parent, menu) + "/" + transform.name;
		}

		#endregion
	}
}
