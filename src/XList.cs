/*
 * Keeps a list of UIWidget clones of a template element under this object and arranges them as a
 * table through UIGridEx.TableLayout. The children list is built lazily from the existing
 * sub-objects on first access, then updated by every add, remove and clear. Adding or removing a
 * number of elements runs Layout and then UpdateScroll, which can bring the first or last element
 * into view in an enclosing UIScrollView. The class is enumerable, so callers can loop over its
 * widgets with foreach.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class XList : MonoBehaviour, IEnumerable, IEnumerable<UIWidget>
{
	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.GetEnumerator();
	}

	public XList.AUTO_SCROLL_MODE autoScrollMode
	{
		get
		{
			return this.m_scrollMode;
		}
		set
		{
			this.m_scrollMode = value;
		}
	}

	/// <summary>
	/// Built on first access from the objects already under this one, so elements placed in the
	/// editor are included.
	/// </summary>
	private List<UIWidget> children
	{
		get
		{
			if (this.m_children == null)
			{
				this.m_children = new List<UIWidget>();
				foreach (GameObject child in base.gameObject.GetSubObjects())
				{
					this.m_children.Add(child.GetComponent<UIWidget>());
				}
			}
			return this.m_children;
		}
	}

	public int count
	{
		get
		{
			return this.children.Count;
		}
	}

	public int Count()
	{
		return this.children.Count;
	}

	public IEnumerator<UIWidget> GetEnumerator()
	{
		return this.children.GetEnumerator();
	}

	public GameObject element
	{
		get
		{
			return this.m_element;
		}
		set
		{
			this.m_element = value;
		}
	}

	public UIWidget this[int index]
	{
		get
		{
			return this.children[index];
		}
	}

	public UIWidget AddElement()
	{
		UIWidget widget = this.__CreateElement();
		if (widget)
		{
			this.Layout();
		}
		return widget;
	}

	/// <summary>
	/// For example, with 3 children, Resize(5) adds 2 and Resize(1) removes the last 2. An equal
	/// count does nothing.
	/// </summary>
	public void Resize(int count)
	{
		if (count > this.children.Count)
		{
			this.AddElement(count - this.children.Count);
		}
		else if (count < this.children.Count)
		{
			this.RemoveElement(this.children.Count - count);
		}
	}

	public void AddElement(int count)
	{
		for (int i = 0; i < count; i++)
		{
			this.__CreateElement();
		}
		this.Layout();
		this.UpdateScroll();
	}

	public void RemoveElement(int count)
	{
		// Asking for more removals than there are children removes them all. With 5 children,
		// removing 2 destroys indexes 3 and 4.
		count = Mathf.Min(this.children.Count, count);
		for (int i = this.children.Count - count; i < this.children.Count; i++)
		{
			NGUITools.Destroy(this.children[i].gameObject);
		}
		this.children.RemoveRange(this.children.Count - count, count);
		this.Layout();
		this.UpdateScroll();
	}

	public void Clear()
	{
		// Takes a copy of the children first so that destroying them does not disturb the loop
		// over the transform. Every child object is removed, including any that are not in the
		// list.
		List<GameObject> childObjects = new List<GameObject>(base.gameObject.transform.childCount);
		foreach (Transform child in base.gameObject.transform)
		{
			childObjects.Add(child.gameObject);
		}
		foreach (GameObject childObject in childObjects)
		{
			NGUITools.Destroy(childObject);
		}
		this.children.Clear();
	}

	/// <summary>
	/// Can be run from the component's context menu as "Execute": it rebuilds the list with
	/// m_initCount fresh clones.
	/// </summary>
	[ContextMenu("Execute")]
	public void Generate()
	{
		this.Clear();
		base.gameObject.CheckAddComponent<UIWidget>();
		for (int i = 0; i < this.m_initCount; i++)
		{
			this.__CreateElement();
		}
		this.Layout();
	}

	/// <summary>
	/// The clone is named after its index, so the third element is called "2". If the template has
	/// no UIWidget, the clone is destroyed and null is returned.
	/// </summary>
	private UIWidget __CreateElement()
	{
		GameObject clone = NGUITools.AddChild(base.gameObject, this.m_element);
		UIWidget widget = clone.GetComponent<UIWidget>();
		if (widget)
		{
			this.children.Add(widget);
			widget.name = (this.children.Count - 1).ToString();
		}
		else
		{
			NGUITools.Destroy(clone);
		}
		return widget;
	}

	public void Layout()
	{
		UIMgr.AdjustDepthRecursive(base.gameObject, true, 0);
		int columns = this.m_columns;
		if (this.m_dir == XList.DIR.Horizontal)
		{
			// In horizontal mode m_columns acts as a row count: 7 children with m_columns 3 give
			// (7 + 2) / 3 = 3 columns.
			columns = (this.children.Count + this.m_columns - 1) / this.m_columns;
		}
		UIGridEx.TableLayout(this.parentWidget, this.children, columns, this.x_padding, this.y_padding, this.m_align, this.m_autoAdjustSize);
	}

	public UIWidget parentWidget
	{
		get
		{
			return NGUITools.FindInParents<UIWidget>(base.transform);
		}
	}

	/// <summary>
	/// Scrolls only when an enclosing UIScrollView exists. NONE leaves the view where it is.
	/// </summary>
	public void UpdateScroll()
	{
		if (this.m_children.Count == 0)
		{
			return;
		}
		if (this.m_scrollMode == XList.AUTO_SCROLL_MODE.LAST)
		{
			UIWidget lastWidget = this.m_children[this.m_children.Count - 1];
			UIScrollView scrollView = NGUITools.FindInParents<UIScrollView>(base.transform);
			if (scrollView != null)
			{
				scrollView.SetGameObjectOnView(lastWidget.gameObject, true);
			}
		}
		else if (this.m_scrollMode == XList.AUTO_SCROLL_MODE.FIRST)
		{
			UIWidget firstWidget = this.m_children[0];
			UIScrollView scrollView = NGUITools.FindInParents<UIScrollView>(base.transform);
			if (scrollView != null)
			{
				scrollView.SetGameObjectOnView(firstWidget.gameObject, true);
			}
		}
	}

	private XList.AUTO_SCROLL_MODE m_scrollMode;

	public GameObject m_element;

	public UIWidget.Pivot m_align;

	public int m_columns;

	public int m_initCount;

	public int x_padding;

	public int y_padding;

	public bool m_autoAdjustSize;

	public XList.DIR m_dir;

	private List<UIWidget> m_children;

	public enum AUTO_SCROLL_MODE
	{
		NONE,
		FIRST,
		LAST
	}

	public enum DIR
	{
		Vertical,
		Horizontal
	}
}
