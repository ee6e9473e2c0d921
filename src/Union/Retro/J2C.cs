/*
 * A LoadableComponent subclass that adds no members beyond a constructor.
 */
using System.Xml.Serialization;
using UnityEngine;

namespace Union.Retro
{
    public class J2C : Union.Common.LoadableComponent
    {
        public J2C()
        {
        }
    }
}
