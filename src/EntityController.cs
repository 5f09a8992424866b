using UnityEngine;

/// <summary>
/// Size of a unit's body: m_r is its radius, taken from its sphere collider.
/// </summary>
public class EntityController : MonoBehaviour
{
	public float m_r;

	void Awake()
	{
		SphereCollider sc = GetComponent<SphereCollider>();
		if (sc != null)
		{
			m_r = sc.radius;
		}
	}
}
