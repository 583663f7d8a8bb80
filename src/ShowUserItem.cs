/*
 * Displays one owned item. init stores the item, makes the use button open the item window, points
 * the image at the item's media URL and fills the texts through onUpdate. After that, Update
 * recomputes the remaining-time text every frame from item.time minus the current GameTimer value,
 * while onUpdate can be called again to redraw the other fields.
 */
using Assets.Scripts.Logic;
using Logic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShowUserItem : MonoBehaviour
{
    private UserItem item;
    public TMP_Text Header;
    public TMP_Text Text;
    public TMP_Text Time;
    public TMP_Text Count;

    public Button btnUse;

    public GameObject objTime;

    public ImageStreaming image;

    public void init(UserItem itemData)
    {
        item = itemData;

        if (btnUse != null)
        {
            // Clearing the listeners first keeps a reused row from opening several windows per
            // click; the lambda reads the field, so it opens whatever item the row holds at click
            // time.
            btnUse.onClick.RemoveAllListeners();
            btnUse.onClick.AddListener(() =>
            {
                WindowUserItem.show(item);
            });
        }

        if (image != null)
            image.url = Queries.getMediaUrl("", "content", "market", item.market_item.id.ToString());

        onUpdate();
    }

    public void Update()
    {
        if(Time != null)
        {
            Time.text = BaseUtils.DeltaTimeToString(item.time - GameTimer.get());
        }
    }
    public void onUpdate()
    {
        if (Header != null)
        {
            Header.text = item.market_item.header;
        }
        if (Text != null)
        {
            Text.text = item.market_item.text;
        }
        if (Time != null)
        {
            Time.text = BaseUtils.DeltaTimeToString(item.time - GameTimer.get());
        }
        if (Count != null)
        {
            Count.text = item.count.ToString();
        }
        // The time block is shown only when item.time is positive.
        objTime.SetActive(item.time > 0);
    }
}
