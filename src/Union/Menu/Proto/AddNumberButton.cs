/*
 * Adds one serialized string, AdditionTarget, to the number button.
 */
using Union.Common;
using Union.Visuals;
using UnityEngine;

namespace Union.Menu.Proto
{
public class AddNumberButton : BasicNumberButton
{
	public string AdditionTarget;
}
}
