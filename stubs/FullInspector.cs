// Stand-in for FullInspector, the inspector plug-in whose BaseBehavior restores a script's serialized fields.
using System;
using UnityEngine;

namespace FullInspector
{
	public class BaseBehavior : MonoBehaviour
	{
		/// <summary>
		/// FullInspector restores the serialized fields here; the example sets them before it activates the object.
		/// </summary>
		protected virtual void Awake()
		{
		}
	}

	public class InspectorShowIfAttribute : Attribute
	{
		public InspectorShowIfAttribute(string memberName)
		{
		}
	}

	public class InspectorButtonAttribute : Attribute
	{
	}
}
