using UnityEngine;

/// <summary>
/// Pages through the elements of the XList under this object inside its scroll view: one element
/// at a time is moved to the centre of the view, and the listener hears which (element, page
/// count, page index).
/// </summary>
public class UICenterXListOnScrollView : MonoBehaviour
{
	public delegate void OnCenterCallback(GameObject child, int pageCount, int pageIndex);

	private const float SPRING_STRENGTH = 8f;

	private OnCenterCallback m_listener;
	private int m_index;

	public void SetListener(OnCenterCallback cb)
	{
		m_listener = cb;
	}

	public void CenterPre()
	{
		Recenter(m_index - 1);
	}

	public void CenterNext()
	{
		Recenter(m_index + 1);
	}

	/// <summary>
	/// Centres element index (clamped to the list); a negative index recentres the current one.
	/// </summary>
	public void Recenter(int index)
	{
		XList list = GetComponentInChildren<XList>();
		UIScrollView sv = NGUITools.FindInParents<UIScrollView>(gameObject);
		if (list == null || list.count == 0)
			return;
		m_index = Mathf.Clamp(index < 0 ? m_index : index, 0, list.count - 1);
		GameObject child = list[m_index].gameObject;
		if (sv != null)
		{
			UIPanel panel = sv.panel;
			Transform pt = panel.transform;
			Vector3[] corners = panel.worldCorners;
			Vector3 center = (corners[2] + corners[0]) * 0.5f;
			Vector3 offset = pt.InverseTransformPoint(child.transform.position) - pt.InverseTransformPoint(center);
			if (!sv.canMoveHorizontally)
				offset.x = 0f;
			if (!sv.canMoveVertically)
				offset.y = 0f;
			offset.z = 0f;
			SpringPanel.Begin(panel.gameObject, pt.localPosition - offset, SPRING_STRENGTH);
		}
		if (m_listener != null)
		{
			m_listener(child, list.count, m_index);
		}
	}
}
