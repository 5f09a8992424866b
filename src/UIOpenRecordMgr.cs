using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Record of the opened screens that take part in going back (XUI.isNeedGoBack), in opening order
/// with the parameters they were shown with. A full-screen screen starts a page; the pop-up screens
/// recorded after it are its sub screens, shown again when the page comes back. Going back closes
/// the current page and restores the one before it; MainUI when there is none.
/// </summary>
public class UIOpenRecordMgr
{
	private class Record
	{
		public string name;
		public JsonTree ps;
		public bool fullScreen;
	}

	private const string DEFAULT_UI = "MainUI";

	private static UIOpenRecordMgr s_instance = new UIOpenRecordMgr();

	private List<Record> m_records = new List<Record>();

	public static UIOpenRecordMgr instance
	{
		get { return s_instance; }
	}

	public void Init()
	{
		m_records.Clear();
	}

	/// <summary>
	/// Showing a screen that is already recorded updates its record in place; for a page, the pages
	/// recorded after it (and their sub screens) are dropped, its own sub screens stay.
	/// </summary>
	public void AddUIRecord(GameObject ui, JsonTree ps)
	{
		int idx = Find(ui.name);
		if (idx >= 0)
		{
			Record old = m_records[idx];
			old.ps = ps;
			if (old.fullScreen)
			{
				int end = GroupEnd(idx);
				m_records.RemoveRange(end, m_records.Count - end);
			}
			return;
		}
		XUI xui = ui.GetComponent<XUI>();
		Record r = new Record();
		r.name = ui.name;
		r.ps = ps;
		r.fullScreen = xui != null && xui.isFullScreenType;
		m_records.Add(r);
	}

	/// <summary>
	/// A closed page takes its sub screens with it.
	/// </summary>
	public void RemoveUIRecord(GameObject ui)
	{
		int idx = Find(ui.name);
		if (idx < 0)
			return;
		int end = m_records[idx].fullScreen ? GroupEnd(idx) : idx + 1;
		m_records.RemoveRange(idx, end - idx);
	}

	/// <summary>
	/// Shows again the sub screens recorded after the page ui.
	/// </summary>
	public void ShowSubUI(GameObject ui)
	{
		int idx = Find(ui.name);
		if (idx < 0)
			return;
		List<Record> subs = m_records.GetRange(idx + 1, GroupEnd(idx) - idx - 1);
		foreach (Record r in subs)
		{
			UIMgr.instance.ShowUI(r.name, r.ps, true);
		}
	}

	/// <summary>
	/// Closes the current page (and what is open over it) and restores the page before it.
	/// </summary>
	public void BackToLastUI()
	{
		int page = LastPage();
		if (page >= 0)
		{
			List<Record> closing = m_records.GetRange(page, m_records.Count - page);
			m_records.RemoveRange(page, m_records.Count - page);
			foreach (Record r in closing)
			{
				UIMgr.instance.SystemCloseUI(r.name);
			}
		}
		Record last = LastPageRecord();
		if (last != null)
		{
			UIMgr.instance.ShowUI(last.name, last.ps, true);
		}
		else
		{
			UIMgr.instance.ShowUI(DEFAULT_UI);
		}
	}

	/// <summary>
	/// Shows the last recorded page (MainUI when none) and waits until it is ready.
	/// </summary>
	public IEnumerator ShowLastUIAsync()
	{
		Record last = LastPageRecord();
		if (last != null)
		{
			yield return GlobalManager.instance.StartCoroutine(UIMgr.instance.ShowUIAsync(last.name, last.ps, true));
		}
		else
		{
			yield return GlobalManager.instance.StartCoroutine(UIMgr.instance.ShowUIAsync(DEFAULT_UI, JsonTree.Empty, false));
		}
	}

	int Find(string name)
	{
		for (int i = m_records.Count - 1; i >= 0; --i)
		{
			if (m_records[i].name == name)
				return i;
		}
		return -1;
	}

	// End (exclusive) of the page at idx and the sub screens after it.
	int GroupEnd(int idx)
	{
		int end = idx + 1;
		while (end < m_records.Count && !m_records[end].fullScreen)
		{
			end++;
		}
		return end;
	}

	int LastPage()
	{
		for (int i = m_records.Count - 1; i >= 0; --i)
		{
			if (m_records[i].fullScreen)
				return i;
		}
		return -1;
	}

	Record LastPageRecord()
	{
		int page = LastPage();
		return page >= 0 ? m_records[page] : null;
	}
}
