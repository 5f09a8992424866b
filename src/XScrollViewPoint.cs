

/// <summary>
/// Draws page-indicator dots: it resizes the XList to count, then shows the filled Point only on
/// entry index and the empty PointSlot on every other entry. An index outside 0..count-1 leaves all
/// dots empty.
/// </summary>
public class XScrollViewPoint : XUIBehaviour
{
	public void UpdatePointList(int count, int index)
	{
		XList list = gameObject.GetComponent<XList>();
		list.Resize(count);

		for (int i = 0; i < list.count; i++)
		{
			UIWidget w = list[i];

			if (index == i)
			{
				w.gameObject.FindSubObject("Point").SetActive(true);
				w.gameObject.FindSubObject("PointSlot").SetActive(false);
			}
			else
			{
				w.gameObject.FindSubObject("Point").SetActive(false);
				w.gameObject.FindSubObject("PointSlot").SetActive(true);
			}
		}
	}
}
