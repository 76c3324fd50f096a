/*
 * Value type that bundles a Mesh with the OBJ object name, group names, material names and
 * material library file names read for it, exposed through IObjData and IObj.
 */
using UnityEngine;

namespace eldalio.Misc.Obj
{
	public struct ObjInfo : IObjData, IObj
	{
		Mesh mesh;
		string objName;
		string[] groupNames;
		string[] mtlNames;
		string[] mtlLibFilenames;
		
		public Mesh Mesh { get { return this.mesh; } set { this.mesh = value; } }
		public string ObjName { get { return this.objName; } set { this.objName = value; } }
		/// <summary>
		/// The array getters never return null: a null field is replaced by a zero-length array and
		/// stored, so callers can read Length without checks. Setting null is allowed and is turned
		/// back into an empty array on the next read.
		/// </summary>
		public string[] GroupNames 
		{ 
			get 
			{ 
				if (object.ReferenceEquals(this.groupNames, null))
				{
					this.groupNames = new string[0];
				}
				return this.groupNames; 
			} 
			set { this.groupNames = value; } 
		}
		public string[] MtlNames 
		{
			get 
			{
				if (object.ReferenceEquals(this.mtlNames, null))
				{
					this.mtlNames = new string[0];
				}
				return this.mtlNames; 
			} 
			set { this.mtlNames = value; } 
		}
		public string[] MtlLibFilenames
		{
			get 
			{
				if (object.ReferenceEquals(this.mtlLibFilenames, null))
				{
					this.mtlLibFilenames = new string[0];
				}
				return this.mtlLibFilenames; 
			} 
			set { this.mtlLibFilenames = value; } 
		}
	}
}
