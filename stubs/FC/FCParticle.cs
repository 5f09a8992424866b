// Replaces the chest-FX asset's FCParticle base: a particle effect component; with no particles drawn there is no emitter position to refresh.
using UnityEngine;

public class FCParticle : MonoBehaviour
{
    public void UpdateParticlePosition()
    {
    }
}
