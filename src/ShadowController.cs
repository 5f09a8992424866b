using UnityEngine;

/// <summary>
/// Keeps a blob shadow under its unit (master_object, set after creation); once bound, the shadow
/// goes away with its unit.
/// </summary>
public class ShadowController : MonoBehaviour
{
	public GameObject master_object;

	private bool m_bound;

	void LateUpdate()
	{
		if (master_object != null)
		{
			m_bound = true;
			transform.position = master_object.transform.position;
		}
		else if (m_bound)
		{
			Destroy(gameObject);
		}
	}
}
