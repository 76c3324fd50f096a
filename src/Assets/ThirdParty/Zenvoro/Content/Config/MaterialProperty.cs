using UnityEngine;
using Zenvoro.Misc;

namespace Zenvoro.Content
{
	public enum MaterialPropertyType
	{
		Unknown = 0,
		Color,
		Cubemap,
		Float,
		Texture2D,
		Vector
	}

	/* One shader property of a MaterialConfig; texture values name a file and are not loaded here */
	public class MaterialProperty : IMaterialProperty
	{
		public MaterialProperty(string name, MaterialPropertyType type, string value)
		{
			Name = name;
			Type = type;
			switch (type)
			{
				case MaterialPropertyType.Color:
					ValCol = StringConverter.GetColor(value);
					break;
				case MaterialPropertyType.Float:
					ValF = StringConverter.GetFloat(value);
					break;
				case MaterialPropertyType.Vector:
					ValVec = StringConverter.GetVector4(value);
					break;
			}
		} // End of MaterialProperty.MaterialProperty

		public string Name { get; private set; }
		public MaterialPropertyType Type { get; private set; }
		public float ValF { get; private set; }
		public Color ValCol { get; private set; }
		public Vector4 ValVec { get; private set; }
		public Texture ValTex { get { return null; } }
		public Cubemap ValCube { get { return null; } }

		public void Apply(Material toMat)
		{
			switch (Type)
			{
				case MaterialPropertyType.Color:
					toMat.SetColor(Name, ValCol);
					break;
				case MaterialPropertyType.Float:
					toMat.SetFloat(Name, ValF);
					break;
				case MaterialPropertyType.Vector:
					toMat.SetVector(Name, ValVec);
					break;
			}
		} // End of MaterialProperty.Apply
	} // End of MaterialProperty
} // End of namespace Zenvoro.Content
