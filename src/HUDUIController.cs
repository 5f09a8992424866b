using UnityEngine;

/// <summary>
/// Binds a HUD object to the unit it shows (master_object, set after creation); once bound, the HUD
/// goes away with its unit.
/// </summary>
public class HUDUIController : MonoBehaviour
{
	public GameObject master_object;

	private bool m_bound;

	void LateUpdate()
	{
		// Unity's null check is also true for a destroyed master.
		if (master_object != null)
		{
			m_bound = true;
		}
		else if (m_bound)
		{
			Destroy(gameObject);
		}
	}
}
