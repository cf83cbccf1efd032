/*
 * Empty component that only inherits GameBehaviour's shared manager accessors.
 */
using UnityEngine;

namespace DrasaNia
{
    public class RayCastClickHandler : GameBehaviour
    {

    }
}
