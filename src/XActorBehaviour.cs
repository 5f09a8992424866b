using UnityEngine;

// Base of the controllers on an actor object (the player and opponents): feature controllers such
// as MainlineController or FormationController. TestManager runs their Test one after the other.
public class XActorBehaviour : XSmartBehaviour
{
}
