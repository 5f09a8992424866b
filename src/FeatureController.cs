/// <summary>
/// Decides whether a named feature is open for this player and builds the text telling when it
/// opens, both from the feature config entry. Checks run in order: closed flag, required nobility,
/// then level range. Nobility is read through the main actor controller in IsFeatureOpen and
/// through the arena controller in GetFeatureOpenStr.
/// </summary>
public class FeatureController : XActorBehaviour {
    private PropController m_psCtrl;
    private MainActorController m_actorCtrl;
    private ArenaController m_arenaCtrl;

    protected override void OnStart() {
        base.OnStart();
        m_psCtrl = gameObject.GetPropController();
        m_actorCtrl = gameObject.GetMainActorController();
        m_arenaCtrl = gameObject.GetArenaController();
    }

    public bool IsFeatureOpen( string featureName ) {
        var prop = ConfigManager.GetConfig( "feature", featureName );
        if ( prop == null ) {
            // A feature with no config entry counts as open.
            return true;
        }

        if ( prop.GetBool( "is_close" ) ) {
            return false;
        }

        var nobility_need = prop.GetInt( "need_nobility" );
        if ( nobility_need > 0 &&  m_actorCtrl.nobiltiy.GetInt( "nobility" ) < nobility_need ) {
            return false;
        }

        var level = m_psCtrl.GetInt( "level" );
        var levelList = prop.GetIntList( "limit_level" );
        // Two limit_level values form a half-open range, so [10, 30] opens at level 10 and closes
        // again at 30; a single value is only a minimum.
        if ( levelList.Count == 2 ) {
            return level >= levelList[ 0 ] && level < levelList[ 1 ];
        } else {
            return level >= levelList[ 0 ];
        }
    }

    public string GetFeatureOpenStr( string featureName ) {
        var prop = ConfigManager.GetConfig( "feature", featureName );
        // Unlike IsFeatureOpen, a missing entry is logged and yields empty text.
        if ( prop == null ) {
            UnityEngine.Debug.LogError( "can not found the feature, name :" + featureName );
            return string.Empty;
        }

        if ( prop.GetBool( "is_close" ) ) {
            return Localization.Get( "s_feature_no_open" );
        }

        var level = m_psCtrl.GetInt( "level" );
        var levelList = prop.GetIntList( "limit_level" );
        var name = Localization.Get( prop.GetString( "name" ) );

        var nobility = m_arenaCtrl.nobility;
        var nobility_need = prop.GetInt( "need_nobility" );
        if ( nobility.GetInt( "nobility" ) < nobility_need )  {
            // The needed nobility tier is looked up in the nobility config so the message can name
            // it.
            var nobility_name = ConfigManager.GetConfig( "nobility" , nobility_need ).GetString("name");
            return string.Format( Localization.Get( "s_feature_nobility_n_open" ), Localization.Get(nobility_name));
        }

        if ( levelList.Count == 2 ) {
            return string.Format( Localization.Get( "s_feature_from_n_to_m_level_open" ), name, levelList[ 0 ], levelList[ 1 ] );
        } else {
            return string.Format( Localization.Get( "s_feature_n_level_open" ), name, levelList[ 0 ] );
        }
    }
}
