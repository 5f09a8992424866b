/*
 * Works out each hero's skill state for the guide hints and the skill UI, and sends skill requests
 * to the server. OnStart takes the main actor's guide controller and then listens for "hero"
 * property changes. On each change, every hero is rechecked and the flag "actor.hero.<uid>.skill"
 * is set when any non-common-attack skill can take activation points. Skill trees get their config
 * prototype attached lazily in GetSkillProp. Quality tiers come from the "skill_quality" config,
 * matched by level range. IsSkillCanAddPoint combines the tier cap, the soul-equip star
 * requirement, skill points and money. Most request callbacks refresh SkillUI through
 * UIMgr.OnEvent.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class SkillController : XActorBehaviour
{
    private GuideController m_guideCtrl = null;
    protected override void OnStart ()
    {
        base.OnStart ();

        GameObject mainActor = GlobalManager.main_actor;

        // This must be set before InitGuidePoint, because the first check writes the flag through
        // it.
        m_guideCtrl = GlobalManager.main_actor.GetGuideController ();
        InitGuidePoint ();
    }

    private void InitGuidePoint ()
    {
        PropController propCtrl = gameObject.GetPropController ();
        // Any change to the "hero" property rechecks all heroes, not just the one that changed.
        propCtrl.SetPropertyChangeEventListener ("hero", this, (e) => {
            CheckAllHerosNeedHandle();
        });

        CheckAllHerosNeedHandle ();
    }
    private void CheckAllHerosNeedHandle ()
    {
        HeroController heroCtrl = GlobalManager.main_actor.GetHeroController ();
        foreach (JsonTree hero in heroCtrl) {
            // A null entry ends the whole method, so heroes after it are not checked.
            if (hero == null) {
                return;
            }
            string heroUID = hero.GetString ("uid");
            // The check runs on the tree returned by GetHeroByUID, not on the enumerated entry.
            JsonTree heroProp = heroCtrl.GetHeroByUID (heroUID);

            CheckSkillIsNeedHandle (heroProp);
        }
    }
    private void CheckSkillIsNeedHandle (JsonTree hero)
    {
        List<JsonTree> skillList = GetSkillList (hero);

        bool needHandle = false;
        foreach (JsonTree skill in skillList) {
            string id = skill.GetString ("id");

            // The loop stops at the first skill that can be activated, since one such skill is
            // enough to raise the flag.
            if (IsSkillCanAddActivatePoint (hero, skill)) {
                needHandle = true;
                break;
            }
        }

        // For example, a hero with uid "h1" sets the key "actor.hero.h1.skill".
        m_guideCtrl.SetHandleState ("actor.hero." + hero.GetString ("uid") + ".skill", needHandle);
    }

	public JsonTree GetSkillProp(JsonTree hero, string id) {
		JsonTree skillCollection = hero.GetSubJsonTree ("skill");
		JsonTree skill = skillCollection.GetSubJsonTree (id);
		// An unknown id is logged and yields null.
		if (skill == null) {
            UnityEngine.Debug.LogError("fail to find skill");
			return null;
		}

		// The prototype is filled from the "skill" config only on first access; later calls reuse
		// it.
		if (skill.prototype == null) {
			JsonTree skillCfg = ConfigManager.GetConfig ("skill", id);
			skill.prototype = skillCfg;
		}

		return skill;
	}

	public List<JsonTree> GetSkillList(JsonTree hero) {
		return GetSkillList (hero, false);
	}

	public List<JsonTree> GetSkillList(JsonTree hero, bool includingCommonAttack) {
		List<JsonTree> skillList = new List<JsonTree> ();
		JsonTree skillCollection = hero.GetSubJsonTree ("skill");

		foreach (var key_value in skillCollection) {
			string id = key_value.Key;
			JsonTree skill = GetSkillProp (hero, id);

			// Skills with skill_type 1 are dropped unless includingCommonAttack is true.
			if (includingCommonAttack == false && skill.GetInt("skill_type") == 1)
				continue;

			skillList.Add (skill);
		}

		return skillList;
	}

	public static JsonTree GetSkillQualityConfig(int skill_level) {
		JsonTree skillQualityList = ConfigManager.GetConfig ("skill_quality");
		JsonTree suitableTree = null;

		// Tiers are keyed "1", "2", and so on, and scanned upward until one's start_level to
		// end_level range contains the level. With tiers 1:1-10 and 2:11-20, level 15 picks tier
		// 2.
		int count = 1;
		while (true) {
			JsonTree qualityCfg = skillQualityList.GetSubJsonTree (count.ToString ());
			if (skill_level >= qualityCfg.GetInt ("start_level") && skill_level <= qualityCfg.GetInt ("end_level")) {
				suitableTree = qualityCfg;
				break;
			}
			count++;
		}

		return suitableTree;
	}

	public static JsonTree GetSkillQualityConfig(JsonTree skill) {
		int skill_level = 0;
		// A usable skill is matched by its current level; an inactive one by its init_skill_level.
		if (skill.GetBool ("usable") == true)
			skill_level = skill.GetInt ("level");
		else
			skill_level = skill.GetInt ("init_skill_level");
		
		return GetSkillQualityConfig (skill_level);
	}

	/// 得到下个技能等级段的技能配置。如果技能未激活则得到他当前的技能等级段配置。
	/// <returns>如果已经是最高级则得到空.</returns>
	/// <param name="skill">Skill.</param>
	public static JsonTree GetSkillNextQualityCfg(JsonTree skill) {
		if (skill.GetBool ("usable") == false) {
			return GetSkillQualityConfig (skill);
		}

		JsonTree currentCfg = GetSkillQualityConfig (skill);
		int skillQuality = currentCfg.GetInt ("quality");
		int maxSkillQuality = ConfigManager.GetConfig ("misc").GetInt ("max_skill_quality");

		// At the maximum quality there is no next tier. Otherwise the next tier is read using
		// quality+1 as the config key.
		if (skillQuality >= maxSkillQuality)
			return null;

		return ConfigManager.GetConfig ("skill_quality", skillQuality + 1);
	}

	/// 得到达到下一技能等级段技能需求魂装备的Id。如果已经是最高技能等级段则返回空字符串表示不需要。
	/// <returns>The upgrade need item identifier.</returns>
	/// <param name="hero">Hero.</param>
	/// <param name="skill">Skill.</param>
	public JsonTree GetUpgradeNeededSoulEquipInfo(JsonTree hero, JsonTree skill) {
		// These defaults, an empty id and star level 0, are returned when there is no next tier,
		// meaning nothing is required.
		string soul_equip_id = string.Empty;
		int star_level = 0;
		
        JsonTree nextQualityCfg = GetSkillNextQualityCfg (skill);
        if (nextQualityCfg == null) {
            return JsonTree.Create(new object[] {
                "soul_equip_id", soul_equip_id,
                "star_level", star_level,
            });
        }

		int skill_level = skill.GetInt ("level");
		int skillQuality = nextQualityCfg.GetInt ("quality");
		
		List<int> qualities_list = skill.GetIntList ("qualities");

		// the next skill quality information. e.g. skillQuality, soul_equip_id, star_level,...
		for (int i = 0; i < qualities_list.Count - 1; i += 3) {
			if (qualities_list [i] == skillQuality) {
				soul_equip_id = qualities_list [i + 1].ToString ();
				star_level = qualities_list [i + 2];
				break;
			}
		}

		return JsonTree.Create(new object[] {
            "soul_equip_id", soul_equip_id,
            "star_level", star_level,
		});
	}

	public static float GetSkillEffectValue(JsonTree skill, string effect_id) {
		JsonTree effectCfg = ConfigManager.GetConfig ("effect", effect_id);
		// A skill without a level is evaluated at level 1.
		return SkillNumericEffect.GetSkillEffectValue (effectCfg, skill.GetInt("level", 1));
	}

	public bool IsSkillCanAddActivatePoint(JsonTree hero, JsonTree skill) {
		// Activation points only go to skills that are not yet usable.
		if (skill.GetBool ("usable") == true) {
			return false;
		}

		if (skill.GetInt ("activate_level") > hero.GetInt ("level")) {
			return false;
		}

		JsonTree skills = hero.GetSubJsonTree ("skill");
		string id = skill.GetString ("id");
		// Every skill that comes before this one in the hero's collection order must already be
		// usable. The scan stops on reaching this skill.
		foreach (var key_value in skills) {
            JsonTree tempSkill = GetSkillProp(hero, key_value.Key);
			if (id == key_value.Key) {
				break;
			} else {
				if (GetSkillProp (hero, key_value.Key).GetBool ("usable") == false) {
					return false;
				}
			}
		}

		return true;
	}

	public bool IsSkillCanAddPoint(JsonTree hero, JsonTree skill) {
		bool usable = skill.GetBool ("usable");
		if (usable == false) {
			return false;
		}
		
		PropController propCtrl = gameObject.GetPropController ();

		JsonTree currentCfg = GetSkillQualityConfig (skill);
		int skill_level = skill.GetInt ("level");

		// 是否已到当前技能等级段的上限
		bool hero_skill_level_add = skill_level == currentCfg.GetInt ("end_level");
		// 是否满足升级到下一阶段的技能等级需要
		bool quality_resource_enough = true;

        if (hero_skill_level_add) {
            JsonTree nextQualityCfg = GetSkillNextQualityCfg (skill);
            if (nextQualityCfg == null)
                return false;

            JsonTree resourceInfo = GetUpgradeNeededSoulEquipInfo (hero, skill);
            string needSoulEquipID = resourceInfo.GetString ("soul_equip_id");
            int needStarLevel = resourceInfo.GetInt ("star_level");
            // An empty id means the next tier needs no soul equip.
            if (string.IsNullOrEmpty (needSoulEquipID))
                quality_resource_enough = true;
            else {
                JsonTree needSoulEquip = SoulEquipController.GetSoulEquip (hero, needSoulEquipID);
                quality_resource_enough = SoulEquipController.GetSoulEquipStarLevel (needSoulEquip) >= needStarLevel;
            }
        }

        if (quality_resource_enough == false) {
            return false;
        }

        // 技能点够不够
		JsonTree skillList = ConfigManager.GetConfig ("skill_levelup", skill_level);
		int needMoney = skillList.GetInt ("need_money");
		int needSkillPoint = skillList.GetInt ("need_skill_points");

		if (propCtrl.GetInt ("skill_points") < needSkillPoint) {
			return false;
		}

        // 升级钱够不够
		if (propCtrl.GetInt ("money") < needMoney) {
			return false;
		}

		return true;
	}

	public void BuySkillPoints() {
		MainActorController actorCtrler = GlobalManager.main_actor.GetMainActorController ();
		PropController prop = GlobalManager.main_actor.GetPropController ();

		// Once the buy limit is reached, a message is shown and no prompt or request follows.
		if (actorCtrler.buy_sp_times >= actorCtrler.max_buy_sp_times) {
			UIMgr.instance.ShowMessage ("s_buy_times_used_up");
			return;
		}

		JsonTree nextBuySpCfg = actorCtrler.GetBuyResourceCfg (actorCtrler.buy_sp_times);
		// The gap to the skill-point maximum is shown in the prompt as one of its format
		// arguments.
		int delta = prop.GetInt ("max_skill_points") - prop.GetInt ("skill_points");
		string msg = string.Format (Localization.Get("s_buy_sp_prompt"), 
			nextBuySpCfg.GetInt("buy_sp"),
			delta,
			actorCtrler.buy_sp_times).ToString();

		UIMgr.instance.ShowOKCancelMessageBox (msg,
			()=>{
			// The request is sent only when the player confirms; cancel does nothing.
			GlobalManager.requestMgr.Request ("/vip/buySkillPoints", 
				new JsonTree (),
				(url, req, error, res) => {
				// The UI refresh fires whatever the response or error.
				UIMgr.instance.OnEvent ("SkillUI", "UpdateUI", null);
			});
		},
			null
		);
	}

	public void UpgradeSkill(string heroUID, string skillID, EventDelegate.Callback cb) {
		GlobalManager.requestMgr.Request ("skill/upgradeSkill", 
			JsonTree.Create(new object[] {
				"hero_uid", heroUID,
				"skill_id", skillID,
			}),
			(url, req, error, ret) => {
				// The callback runs whatever the response or error.
				if (cb != null)
					cb ();
			});
	}

	public void AddActivateSkillPoint(JsonTree hero, JsonTree skill, int skillPoint) {
		if (skill.GetBool ("usable") == true) {
			UIMgr.instance.ShowMessage ("s_skill_had_activate");
			return;
		}
		JsonTree data = new JsonTree ();
		data.SetString ("hero_uid", hero.GetString ("uid"));
		data.SetString ("skill_id", skill.GetString ("id"));
		data.SetInt ("skill_point", skillPoint);
		GlobalManager.requestMgr.Request ("/skill/addActivateSkillPoint",
			data,
			(url, req, error, res) => {
				UIMgr.instance.OnEvent ("SkillUI", "UpdateUI", null);

				// After the response, if the passed skill tree now reads as usable, the activation
				// popup is shown.
				if (skill.GetBool ("usable")) {
					UINewSkillActivate.Show (skill);
				}
			});
	}

	public override IEnumerator Test() {
		yield break;
	}
}
