/*
 * Parses commands encoded in a GameObject's name into a per-object component. The text before the
 * first "-z" or "-x" becomes SimpleName, and each later segment becomes a command type with
 * optional data, stored by type. The static ProcessCommands attaches the component only when the
 * name holds such a marker. Awake and that static call both reach the instance parser, which
 * parses only once. ImportedRoot reads the z and f commands from it, and ImportedSprite exposes
 * the component.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Union.Visuals
{
	public class ImportedCommands : MonoBehaviour
	{
		public ImportedSprite Sprite;
		public string SimpleName;

		/// <summary>
		/// "-z" starts a command whose type begins with z. "-x" starts a custom command whose x is
		/// dropped, so "-xf" yields type "f" (Type_FixZ).
		/// </summary>
		public static char Sign = '-';
		public static char TypeSign_Z = 'z';
		public static char TypeSign_Custom = 'x';

		public static string Type_Z = "z";
		public static string Type_FixZ = "f";

		/// <summary>
		/// Null until ProcessCommands runs; Count, Commands and the lookups need it set.
		/// </summary>
		private Dictionary<string, ImportedCommand> commandsByType;
		public int Count
		{
			get
			{
				return commandsByType.Count;
			}
		}
		public ImportedCommand[] Commands
		{
			get
			{
				// Returns a new array in dictionary enumeration order, so changes to it do not
				// affect the component.
				Dictionary<string, ImportedCommand>.ValueCollection coll = commandsByType.Values;
				ImportedCommand[] result = new ImportedCommand[coll.Count];
				coll.CopyTo(result, 0);
				return result;
			}
		}

		private void ProcessCommands()
		{
			// This guard makes parsing happen once even though both Awake and the static
			// ProcessCommands call it.
			if(commandsByType != null)		return;

			commandsByType = new Dictionary<string, ImportedCommand>();

			string name = this.name;

			int signStart = -1;

			int signStart_Z = name.IndexOf(Sign.ToString() + TypeSign_Z);
			// Only markers after position 0 count, and the earlier of the two starts the command
			// list.
			if(signStart_Z > 0)
			{
				if(signStart < 0 || signStart_Z < signStart)	signStart = signStart_Z;
			}

			int signStart_Custom = name.IndexOf(Sign.ToString() + TypeSign_Custom);
			if(signStart_Custom > 0)
			{
				if(signStart < 0 || signStart_Custom < signStart)	signStart = signStart_Custom;
			}

			if(signStart < 0)
			{
				SimpleName = name;

				return;
			}

			SimpleName = name.Substring(0, signStart);

			// Example: "Hill-xf-z3" gives SimpleName "Hill", command f with no data (it is
			// followed directly by "-z") and command z with data "3". A type runs up to the next
			// digit or '-', and a later duplicate type replaces the earlier one's data.
			while(++signStart < name.Length)
			{
				char current = name[signStart];

				if(current == TypeSign_Custom)
				{
					if(++signStart >= name.Length)	break;
				}

				int typeStart = signStart;

				int typeEnd = typeStart;
				for(; typeEnd < name.Length; typeEnd++)
				{
					current = name[typeEnd];

					if(char.IsDigit(current) || current == Sign)
					{
						break;
					}
				}

				// A marker followed directly by a digit gives an empty type and is skipped.
				if(typeStart >= typeEnd)	continue;

				string type = name.Substring(typeStart, typeEnd - typeStart);

				signStart = typeEnd;

				string data = null;

				while(true)
				{
					if(signStart >= name.Length)	break;

					current = name[signStart];

					// A '-' right after the type keeps its sign only when a digit follows, so
					// "-z-5" stores "-5". Any other character after the '-' skips it and is read
					// as data, while "-z" or "-x" ends this command with no data.
					if(current == Sign)
					{
						if(signStart + 1 >= name.Length)	break;

						char next = name[signStart + 1];

						if(next == TypeSign_Z || next == TypeSign_Custom)	break;
						else if(!char.IsDigit(next))	++signStart;
					}

					int dataEnd = signStart + 1;

					for(; dataEnd < name.Length; dataEnd++)
					{
						current = name[dataEnd];

						if(current == Sign)		break;
					}

					data = name.Substring(signStart, dataEnd - signStart);

					signStart = dataEnd;

					break;
				}

				if(data == null)
				{
					AddCommand(type);
				}
				else
				{
					AddCommand(type, data);
				}
			}
		}

		public static ImportedCommands ProcessCommands(GameObject gameObject)
		{
			if(gameObject == null)	return null;

			ImportedCommands result = gameObject.GetComponent<ImportedCommands>();
			if(result != null)	return result;

			string name = gameObject.name;

			// Returns null without adding a component when the name holds no marker.
			if(name.IndexOf(Sign.ToString() + TypeSign_Z) < 0 && name.IndexOf(Sign.ToString() + TypeSign_Custom) < 0)	return null;

			result = gameObject.AddComponent<ImportedCommands>();
			result.ProcessCommands();
			return result;
		}

		public void AddCommand(string type)
		{
			ImportedCommand command = null;

			// Re-adding an existing type clears its data.
			if(!commandsByType.TryGetValue(type, out command))
			{
				command = new ImportedCommand(type);

				commandsByType.Add(type, command);
			}
			else
			{
				command.Type = type;
				command.Data = null;
			}
		}

		public void AddCommand(string type, string data)
		{
			ImportedCommand command = null;

			if(!commandsByType.TryGetValue(type, out command))
			{
				command = new ImportedCommand(type, data);

				commandsByType.Add(type, command);
			}
			else
			{
				command.Type = type;
				command.Data = data;
			}
		}

		public ImportedCommand GetCommand(string type)
		{
			ImportedCommand command = null;

			if(!commandsByType.TryGetValue(type, out command))	return null;

			return command;
		}

		public bool IsCommand(string type)
		{
			return commandsByType.ContainsKey(type);
		}

		public virtual void Awake()
		{
			this.ProcessCommands();
		}
	}

	public class ImportedCommand
	{
		public string Type;

		public string Data;

		public ImportedCommand(string type)
		{
			Type = type;
			Data = null;
		}

		public ImportedCommand(string type, string data)
		{
			Type = type;
			Data = data;
		}

		/// <summary>
		/// Returns 0 when Data is missing or does not parse.
		/// </summary>
		public float FloatData
		{
			get
			{
				if(Data == null)	return 0;

				float result = 0;

				if(!float.TryParse(Data, out result))	return 0;

				return result;
			}
		}

		/// <summary>
		/// Parses Data as an integer, so "1.5" also gives 0.
		/// </summary>
		public float IntData
		{
			get
			{
				if(Data == null)	return 0;

				int result = 0;

				if(!int.TryParse(Data, out result))	return 0;

				return result;
			}
		}
	}
}
