/*
 * Debug panel whose buttons send named test commands through the main actor's test controller,
 * start test coroutines, or switch debug flags on. OnStart wires every listener once. Each command
 * is a JsonTree whose "name" field selects the action, and its other fields are read from the
 * panel's text inputs at the moment of the click. The developer console is shown while the panel
 * is open and hidden again on close. The static Show opens the panel by its registered UI name,
 * "TestUI".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UITest : XUI {

    protected override void OnStart()
    {
        base.OnStart();

        NGUIEx.SetListener(xButton("total_test"), TotalTest);

        NGUIEx.SetListener(xButton("play_with"), () => {
            // The coroutine runs on the global manager instead of this panel, so its lifetime is
            // tied to that object and not to this panel.
            GlobalManager.instance.StartCoroutine(
                GlobalManager.main_actor.GetTestController().TestCombat(xWidget<UIInput>("id").value));
        });

        NGUIEx.SetListener(xButton("test_combat"), () => {
            // This is the same combat test as play_with, but the id argument is int.MaxValue
            // written as text instead of the id field's contents.
            GlobalManager.instance.StartCoroutine(
                GlobalManager.main_actor.GetTestController().TestCombat(int.MaxValue.ToString()));
        });

        NGUIEx.SetListener(xButton("get_all_heros"), () => {
            GlobalManager.main_actor.GetTestController().ExecTestCmd(
                JsonTree.Create("name", "activateAllHeros")
            );
        });

        NGUIEx.SetListener(xButton("hero_full_level"), () => {
            // Non-numeric text in the field makes Convert.ToInt32 throw inside the listener, and
            // then no command is sent.
            int level = Convert.ToInt32(xWidget<UIInput>("level").value);
            GlobalManager.main_actor.GetTestController().ExecTestCmd(
                JsonTree.Create("name", "setHeroLevel", "level", level)
            );
        });

        NGUIEx.SetListener(xButton("hero_full_quality"), () => {
            int quality = Convert.ToInt32(xWidget<UIInput>("quality").value);
            int sub_quality = Convert.ToInt32(xWidget<UIInput>("sub_quality").value);
            GlobalManager.main_actor.GetTestController().ExecTestCmd(
                JsonTree.Create("name", "setHeroQuality", "quality", quality,
                    "sub_quality", sub_quality)
            );
        });

        NGUIEx.SetListener(xButton("hero_full_equip"), () => {
            // The star level is read from the same "quality" field that hero_full_quality uses.
            int starlevel = Convert.ToInt32(xWidget<UIInput>("quality").value);
            GlobalManager.main_actor.GetTestController().ExecTestCmd(
                JsonTree.Create("name", "activateAllSoulEquips", "star_level", starlevel)
            );
        });

        NGUIEx.SetListener(xButton("hero_full_skill"), () => {
            int level = Convert.ToInt32(xWidget<UIInput>("level").value);
            GlobalManager.main_actor.GetTestController().ExecTestCmd(
                JsonTree.Create("name", "activateAllSkills", "level", level)
            );
        });

        NGUIEx.SetListener(xButton("del_actor"), () => {
            GlobalManager.main_actor.GetTestController().ExecTestCmd(
                JsonTree.Create("name", "delActor"),
                (JsonTree res) => {
                    // Once the server answers, the game switches to the UserPlatformLogin state.
                    // The response content is not read.
                    GlobalManager.instance.GotoState("UserPlatformLogin");
                });
        });

        NGUIEx.SetListener(xButton("force_add_friends"), () => {
            GlobalManager.main_actor.GetTestController().ExecTestCmd(
                JsonTree.Create("name", "forceAddFriend"));
        });

        NGUIEx.SetListener(xButton("play_mainline"), () => {
            TestManager.instance.TestMainline();
        });

        NGUIEx.SetListener(xButton("add_item"), () => {
            string id = xWidget<UIInput>("item_id").value;
            int count = Convert.ToInt32(xWidget<UIInput>("item_count").value);
            GlobalManager.main_actor.GetTestController().ExecTestCmd(
                JsonTree.Create("name", "addItem",
                    "id", id,
                    "count", count
                )
            );
        });

        NGUIEx.SetListener(xButton("rebind_actor"), () => {
            string actor_name = xWidget<UIInput>("actor_name").value;
            // An empty name is rejected locally with a message, and no request is made.
            if (string.IsNullOrEmpty(actor_name)) {
                UIMgr.instance.ShowMessage("actor name is empty");
                return;
            }
            GlobalManager.main_actor.GetTestController().ExecTestCmd(
                JsonTree.Create("name", "rebindActorUID", "actor_name", actor_name),
                (JsonTree res) => {
                    GlobalManager.instance.GotoState("UserPlatformLogin");
                });
        });

        NGUIEx.SetListener(xButton("resetTreasureLevel"), () => {
            GlobalManager.main_actor.GetTestController().ExecTestCmd(
                JsonTree.Create("name", "resetAllTreasureLevel"));
        });

        NGUIEx.SetListener(xButton("activateMainline"), () => {
            GlobalManager.main_actor.GetTestController().ExecTestCmd(
                JsonTree.Create("name", "activateAllMainline"));
        });

        NGUIEx.SetListener(xButton("showFps"), () => {
            DebugInfo.isShowFps = true;
        });

        NGUIEx.SetListener(xButton("PrintMemory"), () => {
            ResourceManager.instance.StartCoroutine(
                __PrintMemory());
        });

        NGUIEx.SetListener(xButton("TestBloodBattle"), () => {
            GlobalManager.instance.StartCoroutine(
                GlobalManager.main_actor.GetBloodBattleController().Test()
            );
        });

        NGUIEx.SetListener(xButton("ok"), () => {
            CloseUI();
        });

        // This fires on every edit, so the time scale follows the field as it is typed. Text that
        // is not a number makes Convert.ToSingle throw.
        xWidget<UIInput>("time_scale").onChange.Add(new EventDelegate(() => {
            TestManager.instance.time_scale = Convert.ToSingle(xWidget<UIInput>("time_scale").value);
        }));
    }

    IEnumerator __PrintMemory()
    {
        // Unloading first and then waiting until the end of the frame means the memory report is
        // printed after the unload has been requested. The coroutine runs on the resource manager.
        ResourceManager.UnloadUnusedResources();
        yield return new WaitForEndOfFrame();
        ResourceManager.PrintMemoryUsage();
    }

    protected override void OnShow (XEvent ev)
    {
        try {
            base.OnShow(ev);
            // Console visibility is switched on here and off again in OnClose, so it tracks
            // whether the panel is open. If base.OnShow throws, the exception is logged and the
            // console stays as it was.
            Debug.developerConsoleVisible = true;
        } catch (Exception e) {
            GlobalManager.LogException(e);
        }
    }

    protected override void OnClose (XEvent ev)
    {
        base.OnClose (ev);
        Debug.developerConsoleVisible = false;
    }

    void TotalTest()
    {
        // The panel closes itself before the test manager's full run starts.
        CloseUI();
        TestManager.instance.TotalTest();
    }

    public static void Show()
    {
        UIMgr.instance.ShowUI("TestUI");
    }
}
