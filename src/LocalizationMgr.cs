/*
 * Keeps the table of languages the game can offer, picks the active one from a saved choice or the
 * device language, and formats property values, numbers and hour lists for display. Start fills
 * the table with a support flag per language, lets the server config switch flags off, then
 * selects a language. LateStart reloads the localization config, selects again and loads the
 * dictionary for the result. The chosen language sits in static state whose setter also pushes it
 * to Localization and saves it in PlayerPrefs. The property helpers read the "property_desc"
 * config for visibility, display format, rate text and sort order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// 局部化管理
/// </summary>
public class LocalizationMgr
{ 
	/// <summary>
	/// Fallback when the saved or system language is not supported, and the locale_num entry used
	/// when the current language has none.
	/// </summary>
	private const string DEFAULT_LANGUAGE = "English";
    private static LocalizationMgr s_instance = new LocalizationMgr();
    /// <summary>
    /// Keyed by language name; each entry holds "lang", "name" and a "support" flag that
    /// setNotSupportLangs can turn off.
    /// </summary>
    public static JsonTree s_langs = new JsonTree();
    /// <summary>
    /// Holds the default until SelectLanguage runs; written only through the language setter.
    /// </summary>
    private static string m_curLang = DEFAULT_LANGUAGE;
    public static LocalizationMgr instance
    {
        get{
            return s_instance;
        }
    }
    public static string language
    {
        get {
            return m_curLang;
        }
        // Keeps three places in step: this field, Localization.language, and the "Language" pref
        // that SelectLanguage reads on the next run.
        private set {
            m_curLang = value;
            Localization.language = value;
            PlayerPrefs.SetString("Language", m_curLang);
        }
    }
    //程序初始化的时候调用，进入状态机之前调用
    public void Start(){
        // Entries must exist before setNotSupportLangs, which only flips flags on existing entries
        // and so can disable languages but never add them.
        s_langs.SetSubJsonTree("Chinsese-S", JsonTree.Create("lang", "Chinese-S", "name", "s_Chinese-S", "support", true));
        s_langs.SetSubJsonTree("Chinese-T", JsonTree.Create("lang", "Chinese-T", "name", "s_Chinese-T", "support", false));
        s_langs.SetSubJsonTree(DEFAULT_LANGUAGE, JsonTree.Create("lang", DEFAULT_LANGUAGE, "name", "s_English", "support", true));
        s_langs.SetSubJsonTree("German", JsonTree.Create("lang", "German", "name", "s_German", "support", false));
        s_langs.SetSubJsonTree("Japanese", JsonTree.Create("lang", "Japanese", "name", "s_Japanese", "support", false));
        s_langs.SetSubJsonTree("Korean", JsonTree.Create("lang", "Korean", "name", "s_Korean", "support", false));
        s_langs.SetSubJsonTree("Russian", JsonTree.Create("lang", "Russian", "name", "s_Russian", "support", false));
        s_langs.SetSubJsonTree("Vietnamese", JsonTree.Create("lang", "Vietnamese", "name", "s_Vietnamese", "support", true));
        s_langs.SetSubJsonTree("French", JsonTree.Create("lang", "French", "name", "s_French", "support", false));
        s_langs.SetSubJsonTree("Arabic", JsonTree.Create("lang", "Arabic", "name", "s_Arabic", "support", false));
        s_langs.SetSubJsonTree("Spanish", JsonTree.Create("lang", "Spanish", "name", "s_Spanish", "support", false));
        s_langs.SetSubJsonTree("Portuguese", JsonTree.Create("lang", "Portuguese", "name", "s_Portuguese", "support", false));
        s_langs.SetSubJsonTree("Thai", JsonTree.Create("lang", "Thai", "name", "s_Thai", "support", false));
        // Server overrides are applied before selection, so a saved language the server disables
        // falls back instead of being chosen.
        setNotSupportLangs();
        //设置初始语言
        SelectLanguage();
}
    
    void setNotSupportLangs()
    {
        // Names with no table entry are skipped.
        var not_support_langs = ResourceManager.serverConfig.GetStringList("not_support_langs");
        if (not_support_langs.Count > 0)
        {            
            foreach(var item in not_support_langs)
            {
                var lang_tree = s_langs.GetSubJsonTree(item);
                if(lang_tree != null)
                {
                    lang_tree.SetBool("support", false);
                }
            }
        }
    }
    //获取系统语言
    public string GetSystemCurrentLanguage() {
        // Enum name of the device language; "Chinese" maps to the "Chinese-S" entry, other names
        // such as "English" pass through and must equal an entry's "lang" to be supported.
        var sysLang = Application.systemLanguage.ToString();
        if(sysLang == "Chinese")
        {
            return "Chinese-S";            
        }
        return sysLang;
    }

    //取得支持的语言列表
    public List<JsonTree> GetSupportedLanguageList(){
        // Order follows the table's enumeration; SelectLanguage uses the first element as its last
        // fallback.
        var lst = new List<JsonTree>();
        foreach(var item in s_langs)
        {
            var lang = item.Value as JsonTree;
            if(lang.GetBool("support"))
            {
                lst.Add(lang);
            }
        }        
        return lst;
    }

    /// <summary>
    /// Selection is repeated after the config reload, and the dictionary is loaded for whatever it
    /// settles on.
    /// </summary>
    public void LateStart(){
        //select language
        ConfigManager.ReloadConfig("Localization");
        SelectLanguage();
        Localization.LoadDictionary(m_curLang);
    }

    //选择语言
    private void SelectLanguage(){
        // Order of choice: saved pref, else device language; if that is unsupported, English when
        // supported, else the first supported entry. Example: nothing saved, device Korean, Korean
        // unsupported, so English is chosen.
        var spLang = PlayerPrefs.GetString("Language", string.Empty);
        if(string.IsNullOrEmpty(spLang))
        {
            spLang = GetSystemCurrentLanguage();            
        }

        //以语言判断是否支持
        var langLst = GetSupportedLanguageList();
        // Exact string match against each supported entry's "lang".
        var slang = langLst.Find(e => e.GetString("lang") == spLang);
        if(slang != null)
        {
            //获得支持
            language = slang.GetString("lang");
        }
        else{
            //看看是否支持默认语言 如果不支持则设置为第一个语言
            if(IsSupportLanguage(DEFAULT_LANGUAGE))
            {
                language = DEFAULT_LANGUAGE;
            }
            else{
                language = langLst[0].GetString("lang");
            }
        }        
    }

    private bool IsSupportLanguage(string lang){
        // Rebuilds the supported list on every call.
        var langLst = GetSupportedLanguageList();
        foreach(var item in langLst)
        {
            if(item.GetString("lang") == lang)
            {
                return true;
            }
        }
        return false;
    }

    //切换语言
    public void SwitchLanguage(string lang){
        // Returning early avoids resetting all UI and re-entering the login state for no change.
        if(m_curLang == lang){
            return;
        }
        // The setter saves the new language; then every UI is reset and the state machine goes to
        // "UserPlatformLogin" with switch_lang set so that state knows why it was entered.
        language = lang;
        UIMgr.instance.ResetAllUI();
        GlobalManager.instance.GotoState("UserPlatformLogin", JsonTree.Create("switch_lang", true));
    }

    //属性是否可以显示
    public static bool IsShowProp(string propName, bool isGrowProp = false){
        // Returns false when "hide" (or "grow_hide" for growth props) is true in the config, true
        // otherwise.
        var hideFlag = true;
        var cfg = ConfigManager.GetConfig("property_desc", propName);
        if(isGrowProp)
        {
            var ret = (cfg.GetBool("grow_hide") == hideFlag);
            return !ret;
        }
        else{
            var ret = (cfg.GetBool("hide") == hideFlag);
            return !ret;     
        }
    }

    //属性值是否显示
    public static bool IsValueTooSmall(string propName, bool isGrowProp, float val){
        var cfg = ConfigManager.GetConfig("property_desc", propName);
        string display_format = null;
        if(isGrowProp)
        {
            display_format = cfg.GetString("grow_display_format");
        }
        else{
            display_format = cfg.GetString("display_format");
        }

        // Non-"int" formats are scaled by 1000 first: 0.0005 becomes 0.5 and counts as too small,
        // 0.002 becomes 2 and does not; with "int", 0.5 is too small and 1 is not.
        if(display_format != "int")
        {
            val = val * 1000.0f;
        }
        return val < 1.0f;
    }

    public static string GetPropRate(string propName, float val, int level)
    {
        var cfg = ConfigManager.GetConfig("property_desc", propName);
        // Empty text unless "is_show_prop_rate" is set; each listed prop maps to a DamageObject
        // rate helper, all but attack speed also using level, and the result is formatted with
        // "prop_rate_display_format".
        var is_show_prop_rate = cfg.GetBool("is_show_prop_rate");
        
        if(is_show_prop_rate){
            var display_format = cfg.GetString("prop_rate_display_format");
            switch(propName)
            {
                case "attack_speed":
                    return FormatPropValue(DamageObject.GetAttackSpeed(val), display_format);
                case "hp_recover_value":
                    return FormatPropValue(DamageObject.GetHpRecoverRate(val, level), display_format);
                case "rage_recover_value":
                    return FormatPropValue(DamageObject.GetRageRecoverRate(val, level), display_format);
                case "critical_attack":
                    return FormatPropValue(DamageObject.GetCriticalRate(val, level), display_format);
                case "miss":
                    return FormatPropValue(DamageObject.GetMissRate(val, level), display_format);
                case "blood_absorb":
                    return FormatPropValue(DamageObject.GetBloodAbsorbRate(val, level), display_format);
                case "heal_output":
                    return FormatPropValue(DamageObject.GetHealUpgradeRate(val, level), display_format);
                default:
                    break;
            }
            // Reached only for a flagged prop missing from the switch; logged, and empty text
            // returned.
            GlobalManager.LogException(new Exception("this prop no support show rate"));
            return string.Empty;
        }

        return string.Empty;
    }

    //格式化属性值
    public static string FormatPropValue(string propName, float value){        
        return FormatPropValue(propName, value, false);
    }

    //格式化成长属性值
    public static string FormatPropValue(string propName, float value, bool isGrowProp){
        var cfg = ConfigManager.GetConfig("property_desc", propName);        
        // Props with no config entry fall back to "int", so 12.6 shows as "13".
        if(cfg == null)
        {
            return FormatPropValue(value, "int");
        }
        string display_format = null;
        if(isGrowProp)
        {
            display_format = cfg.GetString("grow_display_format");
        }
        else{
            display_format = cfg.GetString("display_format");
        }
        return FormatPropValue(value, display_format);
    }

    //根据格式化数据格式化
    public static string FormatPropValue(float value, string formatMode){
        // "int" rounds to whole, "float" keeps two decimals, "percent" multiplies by 100 with
        // culture-dependent symbol placement, "second" keeps one decimal plus "s" (1.5 gives
        // "1.5s"); any other mode string is passed through as a .NET format string.
        var ret = value.ToString();
        if(formatMode == "int"){
            ret = value.ToString("f0");
        }else if(formatMode == "float"){
            ret = value.ToString("f2");
        }else if(formatMode == "percent"){
            ret = value.ToString("p");
        }else if(formatMode == "second"){
            ret = value.ToString("f1") + "s";
        }else{
            ret = value.ToString(formatMode);
        }
        return ret;
    }

    //排序属性名列表 按照Sort排序
    public static void SortPropNameList(List<string> propNameList)
    {
        // Null or empty lists return before any config is read.
        if(propNameList == null || propNameList.Count == 0){
            return;
        }
        
        var propDescCfg = ConfigManager.GetConfig("property_desc");
        // Ascending by each name's "sort" value: sorts 3 and 1 give 2, so the name with sort 1
        // comes first.
        propNameList.Sort((string nameA, string nameB) => {
            var a = propDescCfg.GetSubJsonTree(nameA);
            var b = propDescCfg.GetSubJsonTree(nameB);
            return a.GetInt("sort") - b.GetInt("sort");
        });
    }

    public static string FormatNumber(int n)
    {
        return FormatNumber(Convert.ToSingle(n));
    }

    /// <summary>
    /// 格式化数字为多语言格式
    /// </summary>
    public static string FormatNumber(float n)
    {
        // Number units come from the locale_num config for the current language, falling back to
        // English.
        var cfg = ConfigManager.GetConfig("locale_num", language);
        if(cfg == null)
        {
            cfg = ConfigManager.GetConfig("locale_num", DEFAULT_LANGUAGE);
        }

        var txt = n.ToString("f0");
        var sb = new System.Text.StringBuilder();
        var v = n;
        // Values up to unit_1_val are returned with plain ToString; larger ones are split into
        // units from unit_3 down to unit_1, skipping any unit with no name.
        var u = cfg.GetInt("unit_1_val");
        if(n <= u)
        {
            return n.ToString();
        }
        for(var i = 3; i > 0; i--){
            var rate = cfg.GetInt("unit_" + i + "_val");
            var unit = cfg.GetString("unit_" + i);
            if(string.IsNullOrEmpty(unit))
            {
                continue;
            }
            // With a config of unit_1 "K" at 1000, unit_2 "M" at 1000000, no unit_3 and precision
            // 100, 1234567 gives "1" and "M", leaving 234567, then "234", ".5" from 567/100, and
            // "K": "1M234.5K".
            var k = (int)(v / rate);            
            if(k > 0)
            {                
                sb.Append(k);                                
                // The remainder carries down to the next smaller unit.
                v = v % rate;

                //处理小数点
                if(i == 1 && v > 0)
                {                    
                    // Precision divides the leftover below unit_1_val; the fraction is added only
                    // at the smallest unit.
                    var precision = cfg.GetInt("precision");
                    if(v > 0 && precision > 0)
                    {
                        k = (int)(v / precision);
                        sb.Append(".");
                        sb.Append(k);
                    }
                }

                sb.Append(unit);
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// 格式化小时到今天上架的时间
    /// </summary>
    public static string FormatHours(List<DateTime> hours)
    {
        var sb = new System.Text.StringBuilder();        
        for(int i=0;i<hours.Count;i++){
            var n = hours[i];
            // Short time pattern of the current culture, comma-separated with no trailing comma.
            sb.Append(n.ToString("t"));
            if(i>=0 && i < hours.Count - 1)
            {
                sb.Append(",");
            }
        }
        return sb.ToString();
    }

    //格式化服务器时间到上架时间 注意第一个小时开始时间
    public static string FormatServerHours(List<int> hours)
    {
        var sb = new System.Text.StringBuilder();        
        for(int i=0;i<hours.Count;i++){
            var hour = hours[i];
            var serverTime = GlobalManager.serverTime;            
            // Each hour is placed on today's server date, converted to local time by TimeMgr, then
            // printed as a short time.
            var temp = new DateTime(serverTime.Year, serverTime.Month, serverTime.Day, hour, 0, 0);
            var localHour = TimeMgr.instance.ServerHoursToLocalHours(temp);            
            sb.Append(localHour.ToString("t"));            
            if(i>=0 && i < hours.Count - 1)
            {
                sb.Append(",");
            }
        }
        return sb.ToString();
    }

    [ContextMenu("Test")]
    public void __Test()
    {
    }

    /// <summary>
    /// Logs the local times for server hours 8, 12 and 21.
    /// </summary>
    public void Test(){
        var hours = new List<int>(){8, 12, 21};
        string txt = FormatServerHours(hours);
        Debug.Log(txt);
    }
}
