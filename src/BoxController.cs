/*
 * Base for pickup boxes: a shared keep time and an overridable open hook.
 */
using UnityEngine;

public class BoxController : XObjectBehaviour
{
	protected float m_keepTime = 1.5f;

	public virtual void OpenBox()
	{
	}
}
