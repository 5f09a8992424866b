using System.Collections;
using UnityEngine;

// Callback types of the game framework.

// Event listener: called with the fired event (see EventController).
public delegate void CsCallbackFunc(XEvent e);

// Answer of a UI or request flow, e.g. the message box's {"btnIndex", "userdata"}.
public delegate void UIEventCallback(JsonTree result);

// Run as a coroutine when a level load reaches a step, e.g. ("scene_all_ready", ps).
public delegate IEnumerator LoadCallback(string eventName, JsonTree ps);

// Makes a new object for a pool that has no free one.
public delegate GameObject ObjectCreateCallback();

// Builds an effect of one effect type from its parameters.
public delegate XEffect CreateEffectMethod(JsonTree ps);

// Callback carried by an SDK event (StdEventArgs), answered with the SDK's data.
public delegate void StdCallbackFunc(JsonTree data);
