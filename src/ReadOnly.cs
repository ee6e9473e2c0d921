/*
 * Declares an empty marker attribute on Unity's PropertyAttribute, holding no data.
 */
using UnityEngine;

public class ReadOnlyAttribute: PropertyAttribute
{
	public ReadOnlyAttribute()
	{
	}
}
