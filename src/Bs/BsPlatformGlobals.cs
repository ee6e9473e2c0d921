/*
 * Adds an optimal font size to the shared platform globals.
 */
using Union.Common;

namespace Bs
{
    public class BsPlatformGlobals : PlatformGlobals
    {
        public float OptimalFontSize;

        public BsPlatformGlobals()
        {
        }
    }
}
