/// <summary>
/// Lists the heroes hired out through the friend system together with their brokerage, after
/// showing how many are hired against the daily limit from misc config; when there are none, only
/// the empty tip is shown.
/// </summary>
public class UIFriendHireHeroList : XUI 
{
    UIFriendHireHeroList()
	{

	}

	protected override void OnShow(XEvent e)
    {
        base.OnShow(e);
        FriendController control = GlobalManager.main_actor.GetFriendController();
		HeroController heroCtrl = GlobalManager.main_actor.GetHeroController();
        JsonTree list = control.GetHireHeroList();

        var listObj = gameObject.FindSubObjectRecursive("HireHeroList");
        int count = list.Count;
        // e.g. 2 entries with a config value of 5 show "2/5".
        this.xWidget<UILabel>("HireInfo").text = count + "/" + ConfigManager.misc.GetString("friend_brokerage_daily_count");

        if(count == 0)
        {
            gameObject.FindSubObjectRecursive("EmptyTip").SetActive(true);
            listObj.SetActive(false);
        }
        else
        {
            gameObject.FindSubObjectRecursive("EmptyTip").SetActive(false);
            listObj.SetActive(true);

            XList scrllist = listObj.GetComponent<XList>();
            // The row count is matched to the number of hire entries before the rows are filled by
            // index.
            scrllist.Resize(count);

            int i = 0;
            foreach (var kv in list)
            {
                JsonTree hire = kv.Value as JsonTree;
                // Rows follow the order of the hire entries; i maps each entry to its row.
                UIWidget widget = scrllist[i];
				// Each entry's "uid" is resolved to a hero, which the view box draws with its tip
				// turned off.
				JsonTree hero = heroCtrl.GetHeroByUID(hire.GetString("uid"));				
				XViewBox view = widget.GetComponentInChildren<XViewBox>();
				view.showTip = false;
				view.SetHero(hero);
				widget.GetWidget<UILabel>("money").text = hire.GetString("brokerage");
                i++;
            }
        }
    }
}
