/*
 * Extension methods that fetch a component from a GameObject. CheckAddComponent returns an
 * existing component of type T or adds one, logging an error if it is still absent. Every other
 * method is a GetComponent shortcut for one controller type and returns null when the object has
 * none. CityBuildingController and GameObjectEx reach the player's controllers through these.
 */
using UnityEngine;

public static class GameObjectComponentEx
{
    /// <summary>
    /// Example: on an object without T, GetComponent gives null, AddComponent runs, and the re-read
    /// returns the new component. An object that already has T gets that same instance back and
    /// nothing is added.
    /// </summary>
    public static T CheckAddComponent<T>(this GameObject go) where T : Component
    {
        T t = go.GetComponent<T> ();

        if (t == null)
        {
                go.AddComponent<T> ();
                t = go.GetComponent<T> ();
        }
        if(t == null)
        {
            // Reached only if AddComponent left no T on the object, and null is then returned to
            // the caller.
            Debug.LogError("fail to add component ");
        }
        return t;
    }

    public static CaveController GetCaveController(this GameObject go)
    {
        return go.GetComponent<CaveController>();
    }

    public static ActiveSkillController GetActiveSkillController(this GameObject go)
    {
        return go.GetComponent<ActiveSkillController>();
    }

    public static BehaviorController GetBehaviorController(this GameObject go)
    {
        // GameObjectEx reads currentStateName through this for IsDead, IsDeadOrSleeping and
        // IsInCombatState, so those require the component to be present.
        return go.GetComponent<BehaviorController>();
    }

    /// <summary>
    /// Used by IsTower, IsSummonMonster, IsStarted and IsMainPlayerHero in GameObjectEx, and by the
    /// level listener in CityBuildingController.
    /// </summary>
    public static PropController GetPropController(this GameObject go)
    {
        return go.GetComponent<PropController>();
    }

    public static MoveController GetMoveController(this GameObject go)
    {
        return go.GetComponent<MoveController>();
    }

    public static CombatController GetCombatController(this GameObject go)
    {
        return go.GetComponent<CombatController>();
    }

    public static EventController GetEventController(this GameObject go)
    {
        // GameObjectEx.FireEvent calls GetComponent for EventController directly instead of going
        // through this.
        return go.GetComponent<EventController>();
    }

    public static HeroController GetHeroController(this GameObject go)
    {
        return go.GetComponent<HeroController>();
    }

    public static AvatarController GetAvatarController(this GameObject go)
    {
        return go.GetComponent<AvatarController>();
    }

    public static AnimationController GetAnimationController(this GameObject go)
    {
        return go.GetComponent<AnimationController>();
    }

    public static ItemController GetItemController(this GameObject go)
    {
        return go.GetComponent<ItemController>();
    }

    public static SoulEquipController GetSoulEquipController(this GameObject go)
    {
        return go.GetComponent<SoulEquipController>();
    }
    
    public static EffectController GetEffectController(this GameObject go)
    {
        return go.GetComponent<EffectController>();
    }

    public static FormationController GetFormationController(this GameObject go)
    {
        return go.GetComponent<FormationController>();
    }

    public static ArenaController GetArenaController(this GameObject go)
    {
        return go.GetComponent<ArenaController>();
    }

    public static TwmController GetTwmController(this GameObject go)
    {
        return go.GetComponent<TwmController>();
    }

    public static WmlController GetWmlController(this GameObject go)
    {
        return go.GetComponent<WmlController>();
    }

    public static MainlineController GetMainlineController(this GameObject go)
    {
        return go.GetComponent<MainlineController>();
    }

    /// <summary>
    /// OpenUI in CityBuildingController calls this on the main actor for the "explore" building.
    /// </summary>
    public static ExploreController GetExploreController(this GameObject go)
    {
        return go.GetComponent<ExploreController>();
    }

    public static PropertyCDController GetPropertyCDController(this GameObject go)
    {
        return go.GetComponent<PropertyCDController>();
    }

    public static SkillController GetSkillController(this GameObject go)
    {
        return go.GetComponent<SkillController>();
    }
    public static MemoryController GetMemoryController(this GameObject go)
    {
        return go.GetComponent<MemoryController>();
    }
    public static MainActorController GetMainActorController(this GameObject go)
    {
        return go.GetComponent<MainActorController>();
    }

    public static SyncController GetSyncController(this GameObject go)
    {
        return go.GetComponent<SyncController>();
    }
    public static MailController GetMailController(this GameObject go)
    {
        return go.GetComponent<MailController>();
    }
    
    public static ChatController GetChatController(this GameObject go)
    {
        return go.GetComponent<ChatController>();
    }

    public static BloodBattleController GetBloodBattleController(this GameObject go)
    {
        return go.GetComponent<BloodBattleController>();
    }
    
    public static FriendController GetFriendController(this GameObject go)
    {
        return go.GetComponent<FriendController>();
    }

    public static TaskController GetTaskController(this GameObject go)
    {
        return go.GetComponent<TaskController>();
    }

    /// <summary>
    /// CityBuildingController calls this on the main actor for IsFeatureOpen and GetFeatureOpenStr.
    /// </summary>
    public static FeatureController GetFeatureController(this GameObject go)
    {
        return go.GetComponent<FeatureController>();
    }

    /// <summary>
    /// The method name and the returned type differ: this returns CombatTestController.
    /// </summary>
    public static CombatTestController GetTestController(this GameObject go)
    {
        return go.GetComponent<CombatTestController>();
    }

    public static PayController GetPayController(this GameObject go)
    {
        return go.GetComponent<PayController>();
    }
    
    public static GuideController GetGuideController(this GameObject go)
    {
        return go.GetComponent<GuideController>();
    }

    /// <summary>
    /// OpenUI in CityBuildingController calls this under exactly this name for the "nation"
    /// building.
    /// </summary>
    public static NationController GetNationCotroller(this GameObject go)
    {
        return go.GetComponent<NationController>();
    }

    public static SignInController GetSignInController(this GameObject go)
    {
        return go.GetComponent<SignInController>();
    }

    public static HandbookController GetHandbookController(this GameObject go)
    {
        return go.GetComponent<HandbookController>();
    }

    public static LotteryController GetLotteryController(this GameObject go)
    {
        return go.GetComponent<LotteryController>();
    }
}
