/*
 * Singleton that fills a skill description template. Each {name} or %name% token is replaced by
 * text built from the skill's data. A token containing "dmg_" becomes that effect's value,
 * formatted by the effect config's numeric_type. Any other token is removed.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

public class TagParser
{
	TagParser()
	{}

	static TagParser s_instance = new TagParser();
	public static TagParser instance
	{
		get
		{
			return s_instance;
		}
	}

	public string ParseSkillDesc(JsonTree skill, string desc)
	{
		// The two brackets are matched separately, so mixed forms such as {name% also match.
		string result = Regex.Replace(desc, @"[{%]([\w]+)[%}]",
		                              delegate(Match match) {
			                                 Group group = match.Groups[1];
			                                 Capture capture = group.Captures[0];
			                                 string tag = capture.ToString();
											 int pos = tag.IndexOf("dmg_");

											 if (pos >= 0)
											 {
												 // Every "dmg_" is removed. For example, "dmg_attack"
												 // asks for the "attack" effect value and config.
												 string propType = tag.Replace("dmg_", string.Empty);
												 float value = SkillController.GetSkillEffectValue(skill, propType);
												 JsonTree effect = ConfigManager.GetConfig("effect", propType);
												 string numericType = effect.GetString("numeric_type");
												 return LocalizationMgr.FormatPropValue(numericType, value, false);
											 }
			                                 
			                                 return string.Empty;
		                                 });
		return result;
	}
}
