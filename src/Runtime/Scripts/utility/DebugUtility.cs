/*
 * Declares a callback mapping the current Transform to a look-at Transform.
 */
using UnityEngine;

namespace belmevel.Internal
{
  public delegate Transform UpdateLookAtTransformLogic(Transform currentT);
}
