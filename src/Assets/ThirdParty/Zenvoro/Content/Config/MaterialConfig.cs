using UnityEngine;

namespace Zenvoro.Content
{
	public class MaterialConfig : IMaterialConfig
	{
		public MaterialConfig(string name, IMaterialProperty[] properties)
		{
			Name = name;
			Properties = properties;
		} // End of MaterialConfig.MaterialConfig

		public string Name { get; private set; }
		public IMaterialProperty[] Properties { get; private set; }

		public void Apply(Material toMat)
		{
			for (int i = 0; i < Properties.Length; i++)
			{
				Properties[i].Apply(toMat);
			}
		} // End of MaterialConfig.Apply
	} // End of MaterialConfig
} // End of namespace Zenvoro.Content
