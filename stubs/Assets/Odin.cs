// Stand-in for Odin Inspector's [Button] attribute, which shows a method as a button in the editor's inspector.
using System;

namespace Sirenix.OdinInspector
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ButtonAttribute : Attribute
    {
    }
}
