/*
 * One named material property with a MaterialPropertyType, value getters for float, color,
 * Vector4, texture and cubemap, and Apply on a Unity Material.
 */
using System;

using UnityEngine;

namespace Zenvoro.Content
{
	/// <summary>
	/// Material property.
	/// </summary>
	public interface IMaterialProperty
	{
		#region === Get/Set Fields ===

		string Name
		{
			get;
		}

		MaterialPropertyType Type
		{
			get;
		}

		float ValF
		{
			get;
		}

		Color ValCol
		{
			get;
		}

		Vector4 ValVec
		{
			get;
		}

		Texture ValTex
		{
			get;
		}

		Cubemap ValCube
		{
			get;
		}
		#endregion

		#region === Methods ===

		void Apply(Material toMat);

		#endregion
	}
}
