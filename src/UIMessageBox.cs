/*
 * A modal dialog driven by its show parameters: msg, mode, optional btnTexts, callback and
 * userdata. The buttons come from mode, or from btnTexts in CUSTOM mode. A button press records
 * its 1-based position and closes the dialog. OnClose passes that index and the userdata to the
 * callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

#region
public class UIMessageBox : XUI
{
	/// <summary>
	/// 1-based index of the pressed button. It starts at the button count, so closing without a
	/// button reports the last index, for example 2 in OK_CANCEL, the same as cancel.
	/// </summary>
	private int m_btnIndex;
	private JsonTree m_ps;

	private UIMessageBox()
	{
		modal = MODAL_TYPE.MODAL;
	}

	protected override void OnStart()
	{
		base.OnStart();
	}

	protected override void OnShow(XEvent e)
	{
		base.OnShow(e);
		try
		{
			m_ps = e.ps;

			string msgText = m_ps.GetString("msg");

			// 按钮
			MessageBoxMode mode = m_ps.GetEnum<MessageBoxMode>("mode");
			List<string> btnTexts = e.ps.GetObject("btnTexts") as List<string>;

			xWidget<UILabel>("Message").SetTextKey(msgText);

			// 设置按钮，会清空原有的按钮
			XList xbtnlist = xWidget<XList>("btnList");

			List<string> btnKeys = new List<string>();
			if (mode == MessageBoxMode.OK)
			{
				btnKeys.Add("s_ok");
			}
			else if (mode == MessageBoxMode.OK_CANCEL)
			{
				btnKeys.Add("s_ok");
				btnKeys.Add("s_cancel");
			}
			else if (mode == MessageBoxMode.OK_NO_CANCEL)
			{
				btnKeys.Add("s_ok");
				btnKeys.Add("s_no");
				btnKeys.Add("s_cancel");
			}
			else if (mode == MessageBoxMode.CUSTOM && btnTexts != null)
			{
				btnKeys = btnTexts;
			}

			m_btnIndex = btnKeys.Count;

			xbtnlist.Resize(btnKeys.Count);
			for (int i = 0; i < xbtnlist.count; ++i)
			{
				UILabel text = NGUIEx.GetWidget<UILabel>(xbtnlist[i], "Text");
				text.SetTextKey(btnKeys[i]);
				// The first button is styled white with an outline, and the rest pale yellow with
				// a shadow.
				if (i == 0)
				{
					text.color = Color.white;
					text.effectStyle = UILabel.Effect.Outline;
				}
				else
				{
					text.color = new Color32(255, 255, 176, 255);
					text.effectStyle = UILabel.Effect.Shadow;
				}

				// current is copied per iteration so each listener reports its own index.
				int current = i + 1;
				xbtnlist[i].GetComponent<UIButton>().SetListener(delegate()
				{
					m_btnIndex = current;
					CloseUI();
				});
			}
		}
		catch (Exception ex)
		{
			GlobalManager.LogException(ex);
		}
	}

	protected override void OnClose(XEvent e)
	{
		base.OnClose(e);

		// 回调函数
		UIEventCallback callback = m_ps.GetObject("callback") as UIEventCallback;
		object userdata = m_ps.GetObject("userdata");
		if (callback != null)
		{
			callback(JsonTree.Create(new object[] 
			{
				"userdata", userdata,
				"btnIndex", m_btnIndex
			}));
		}
	}
}
#endregion
