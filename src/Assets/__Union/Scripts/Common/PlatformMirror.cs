/*
 * Declares an empty class with no fields, methods or behavior.
 */
using UnityEngine;
using UnityEngine.UI;
namespace Assets.__Union.Scripts.Common
{
    class PlatformMirror
    {
    }
}
