using UnityEngine;

/// <summary>
/// Keeps a particle effect shown on a UI widget (m_target) drawn just above that widget: the
/// render queue of the effect's materials follows the widget's draw call.
/// </summary>
public class UIFXRenderQueueModifier : MonoBehaviour
{
	public UIWidget m_target;

	void LateUpdate()
	{
		if (m_target == null || m_target.drawCall == null)
			return;
		int queue = m_target.drawCall.renderQueue + 1;
		foreach (Renderer r in GetComponentsInChildren<Renderer>())
		{
			if (r.sharedMaterial != null && r.sharedMaterial.renderQueue != queue)
			{
				r.sharedMaterial.renderQueue = queue;
			}
		}
	}
}
