/*
 * Lists resize modes: none, scaling led by X or by Y, aspect fit and aspect fill.
 */
using UnityEngine;

namespace eldalio.DIGUI {
	public enum RatioType {
		None, XScaleDominant, YScaleDominant, AspectFit, AspectFill
	}
}
