/*
 * Describes an event at a key frame of a named animation that names a function to call. Four Has
 * flags go with int, float, string and Unity object value getters.
 */
using System;

using UnityEngine;

namespace Zenvoro.Content
{
	public interface IAnimEventData
	{
		#region === Get/Set Fields ===

		int KeyFrame
		{
			get;
		}

		string AnimName
		{
			get;
		}

		string FunctionName
		{
			get;
		}

		bool HasIntParam
		{
			get;
		}

		bool HasFloatParam
		{
			get;
		}

		bool HasStringParam
		{
			get;
		}

		bool HasObjectParam
		{
			get;
		}

		int IntParam
		{
			get;
		}

		float FloatParam
		{
			get;
		}

		string StringParam
		{
			get;
		}

		UnityEngine.Object ObjectParam
		{
			get;
		}
		#endregion
	}
}
