/*
 * Abstract field attribute with shared options: a text-field fallback, a data field name, a name
 * prefix, and whether a none entry is included.
 */
using System;
using UnityEngine;
using UnityEditor;
using Spine;
using Spine.Unity;

namespace Spine.Unity{
	[AttributeUsageAttribute(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public abstract class SpineAttributeBase : PropertyAttribute {
		public bool fallbackToTextField;
		public string dataField = string.Empty;
		public string startsWith = string.Empty;
		public bool includeNone = true;
	}
}
