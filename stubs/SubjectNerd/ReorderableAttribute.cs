// Stand-in for SubjectNerd.Utilities (Reorderable inspector lists): the [Reorderable] attribute.
using System;
using UnityEngine;

namespace SubjectNerd.Utilities
{
    /// <summary>Marks a list field to be drawn as a reorderable list in the inspector.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ReorderableAttribute : PropertyAttribute
    {
    }
}
