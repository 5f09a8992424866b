/*
 * Singleton that sequences world entry. It builds the main player, waits for actor data start-up,
 * and then either runs the new-actor guide, which enters the city when it finishes, or enters the
 * "City" state directly. A null hero ends the sequence early.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CityMgr : XSmartBehaviour
{
    static CityMgr s_instance = null;

    public static CityMgr instance { get { return s_instance; } }

    void Awake()
    {
        // The last CityMgr to wake becomes the instance, and the instance stays null until one has
        // woken.
        s_instance = this;
    }

    public IEnumerator EnterWorldAsync(JsonTree heroData, JsonTree cfg)
    {
        Coroutine<GameObject> w = this.StartCoroutine<GameObject>(ObjectBuilder.CreateMainPlayer(heroData));
        yield return w.coroutine;
        GameObject hero = w.Value;
        
        if (hero == null) 
        {
            yield break; 
        }
        
        Coroutine wait = StartCoroutine(GlobalDataMgr.instance.ActorDataStartUp());
        yield return wait;
        
        if(cfg.GetBool("new_actor"))
        {
            JsonTree guideCfg = ConfigManager.GetConfig("newbie_guide_type", "new_actor_guide");
            // EnterWorldAsync does not wait for the guide; city entry happens later in its
            // callback, with an empty config.
            GlobalManager.instance.guideMgr.StartGuide(guideCfg, JsonTree.Empty, () =>
            {
                EnterCity();
            });
        } 
        else 
        {
            yield return StartCoroutine(EnterCityAsync(cfg));
        }

    }

    public void EnterCity()
    {
        StartCoroutine(EnterCityAsync(new JsonTree()));
    }

    public IEnumerator EnterCityAsync(JsonTree cfg)
    {
        yield return StartCoroutine(GlobalManager.instance.GotoStateAsync("City", cfg));
    }

}
