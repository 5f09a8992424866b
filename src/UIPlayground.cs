/*
 * A test screen for several custom widgets. Showing it fills the grow bar. Pressing play starts
 * effects, a star level, a counter, a timed layout animation of skill icons and a scale-and-glow
 * animation on the view box. It also wires the checkbox to add 192 to the grow bar when checked
 * and remove 192 when unchecked. TimeSequence components on the root, the skill list and the view
 * box schedule the timed steps, and each is cleared before it is reused.
 */
using UnityEngine;using System;using System.Collections.Generic;using System.Xml;
public class UIPlayground : XUI {
	private UIPlayground() {}
	protected override void OnStart() {base.OnStart();}
	protected override void OnShow(XEvent e) {
		try {
			base.OnShow(e);
			xWidget<XGrowSlideBar>("XGrowProcessBar").SetTargetValue(10, 1, false, 11, HeroController.s_heroGrowList);
			NGUIEx.SetListener(xButton("play"), () => {
				UIMgr.instance.PlayFX(xWidget<UIWidget>("abcd"), "ui/pointOfInterest", 5f);
				UIMgr.instance.PlayFX(xWidget<UIWidget>("vb_glow"), "ui/pointOfInterest", 5f);
				var star = xWidget<XStarLevel>("star");
				star.SetStarLevel(3, "1");
				var ts = gameObject.CheckAddComponent<TimeSequence>();
				ts.Clear();
				// __layout is scheduled at 0 s and again at 5 s; its no argument decides which
				// target layout that run uses.
				ts.AddDelayedAction(0f, null, __layout);
				ts.AddDelayedAction(5f, null, __layout);
				ts.Begin();
				xWidget<XCounter>("counter").StartCount(80, 1254, 2);
				vbScaleAnimation();
				xWidget<XCheckBox>("XCheckbox").SetListener(delegate(bool isCheck){
					Debug.Log(isCheck);
					if(isCheck){
						xWidget<XGrowSlideBar>("XGrowProcessBar").AddValue(192, true);
					} else {
						xWidget<XGrowSlideBar>("XGrowProcessBar").ReduceValue(192, true);
					}
				});
				xWidget<XCheckBox>("XCheckbox").SetCheck(false);
			});
		} catch(Exception ex) {
			GlobalManager.LogException(ex);
		}
	}
	void __layout(object userdata, int no) {
		var skill_list = gameObject.FindSubObjectRecursive("skill_list");
		var ts = skill_list.CheckAddComponent<TimeSequence>();
		ts.Clear();
		// A no of 0 picks layout_1; any other value picks layout_2.
		var layout = gameObject.FindSubObjectRecursive((no == 0) ? "layout_1" : "layout_2");
		for(int i = 0; i < skill_list.transform.childCount; i++) {
			var skill = skill_list.transform.GetChild(i).gameObject;
			// Each skill child starts its move half a second after the previous one, so child 3
			// starts at 1.5 s. Each move lasts 0.5 s and goes to the position of the layout child
			// indexed by the callback's number.
			ts.AddDelayedAction(i * 0.5f, null, (__userdata, __no) => {
				var target = layout.transform.GetChild(__no).gameObject;
				var tween_sequence = skill.CheckAddComponent<UITweenSequence>();
				var position = target.transform.position;
				var tween = TweenPosition.Begin(skill, 0.5f, position, true);
			});
		}
		ts.Begin();
	}
	void vbScaleAnimation() {
		var viewbox_config = ConfigManager.GetConfig("item", "2001");
		var ts = xWidget<XViewBox>("vb").gameObject.CheckAddComponent<TimeSequence>();
		ts.Clear();
		var viewbox = xWidget<XViewBox>("vb");
		viewbox.SetItem(viewbox_config);
		var oldScale = viewbox.transform.localScale;
		// The view box jumps to 2.5 times its scale (1 becomes 2.5) and is then tweened back to
		// the original over 0.4 s. The glow runs from 0.4 s to 0.7 s.
		var newScale = oldScale * 2.5f;
		viewbox.transform.localScale = newScale;
		ts.AddDelayedAction(0f, null, (userdata, __no) => {
			TweenScale.Begin(viewbox.gameObject, 0.4f, oldScale);
		});
		ts.AddDelayedAction(0.4f, null, (userdata, __no) => {
			viewbox.StartGlow("vb_glow");
		});
		ts.AddDelayedAction(0.4f + 0.3f, null, (userdata, __no) => {
			viewbox.EndGlow();
		});
		ts.Begin();
	}
	[ContextMenu("Show")]
	void Test() {
		UIMgr.instance.ShowUI("PlaygroundUI");
	}
}
