/*
 * Renders one market item card. init binds the buy, edit and link buttons and the image to the
 * given item, then onUpdate fills the labels and the card colour from it. onUpdate reads the
 * stored item, so it can be called again to refresh the card after the item changes. init turns
 * the buy button back on and hides the uniq badge, so setUniq has to run after init for its state
 * to last.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SimpleJSON;
using Base;

using Assets.Scripts.Logic;
using Logic;


public class ShowMarketItem : MonoBehaviour {

	MarketItem item;
	public TMP_Text Header;
	public TMP_Text Text;
	public TMP_Text Time;
	public TMP_Text Coins;
	public GameObject objCoins;
	public TMP_Text Rub;
	public GameObject objRub;
	public TMP_Text Adress;
	public TMP_Text Count;
	public Image cuponBack;
	public Button btnBuy;
	public Button btnLink;
	public GameObject objLink;
	public ImageStreaming image;
	public Button btnEdit;
	public GameObject objTime;

    public TMP_Text txtUniq;
    public GameObject objUniq;

	Action onBuy;

	/// <summary>
	/// buyEnabled decides what the buy button does. When true it opens the purchase window and logs
	/// a stats event. When false it opens the editor, but only for an admin or the item's seller,
	/// and anyone else gets no action.
	/// </summary>
	public void init(MarketItem itemData, bool buyEnabled = false, Action _onBuy = null){

		item = itemData;
		// This is kept in a field, so the button lambdas call whichever callback the latest init
		// set.
		onBuy = _onBuy;

		if( btnBuy != null)
		{
			// The uniq badge is hidden below, so buying is restored with it.
			btnBuy.interactable = true;
			// Listeners are cleared first because the same card can be initialised again with
			// another item; without this, one click would act for every earlier item too.
			btnBuy.onClick.RemoveAllListeners();
            btnBuy.onClick.AddListener(()=>
			{
				if(buyEnabled)
				{
					WindowBuyMarket.show( itemData, onBuy);
                    Logic.Queries.sendStatsLog("11", "it", itemData.id.ToString());
                }
                else
				{
                    if (Main.User.isAdmin || item.seller == Main.User.id)
                    {
                        WindowEditMarket.show(item, onBuy);
                    }
                }
			});
		}

        if (btnEdit != null)
		{
            btnEdit.gameObject.SetActive(Main.User.isAdmin || item.seller == Main.User.id);
            btnEdit.onClick.RemoveAllListeners();
            btnEdit.onClick.AddListener(()=>
            {
                WindowEditMarket.show(item, onBuy);
            });
		}

		if( image != null)
		{
			image.url = Queries.getMediaUrl("", "content", "market", item.id.ToString());
		}

		// A link is offered only for a non-empty url, and the else branch hides and disables it
		// again on a reused card.
		if( itemData.url != "")
		{
			if( objLink != null)
			{
				objLink.SetActive(true);
			}

			if( btnLink != null)
			{
				btnLink.enabled = true;
				btnLink.onClick.RemoveAllListeners();
				btnLink.onClick.AddListener(()=>
				{
					Application.OpenURL(itemData.url);
				});
			}
		}
		else
		{
			if( objLink != null)
			{
				objLink.SetActive(false);
			}

			if( btnLink != null)
			{
				btnLink.enabled = false;
			}
		}

        if (objUniq != null)
        {
            objUniq.SetActive(false);
        }

        if (objCoins != null)
		{
            objCoins.SetActive(item.coins > 0);
		}

		if( objRub != null)
		{
            objRub.SetActive(item.rub > 0);
		}

		onUpdate();
	}

	public void onUpdate()
	{
		if( Header != null)
		{
			Header.text = item.header;
		}

		if( Text != null)
		{
			Text.text = item.text;
		}

		if( Time != null)
		{
			Time.text = BaseUtils.DeltaTimeToString(item.time);
		}

		if( objTime != null)
		{
			objTime.SetActive( item.time > 0);
		}

		if( Coins != null)
		{
			Coins.text = item.coins.ToString();
			// When market display is off in Settings, the price and the count are replaced by
			// placeholders.
			if( !Settings.SHOW_MARKET)
			{
				Coins.text = "# #";
			}
		}

		if( Rub != null)
		{
			Rub.text = item.rub.ToString()+" шт";
		}

		if( Adress != null)
		{
			Adress.text = item.adress;
		}

		if( Count != null)
		{
			Count.text = item.count.ToString()+" шт";
			if( !Settings.SHOW_MARKET)
			{
				Count.text = "#";
			}
		}

		// The colours take precedence in order. A STATUS_OFF item is red whatever its count;
		// otherwise a count below 1 is yellow. So an active item with count 0 is yellow, and one
		// with count 3 is white.
		if( cuponBack != null)
		{
			if( item.status == AllTypes.STATUS_OFF)
			{
				cuponBack.color = Color.red;
			}
			else
			{
				if( item.count < 1)
				{
					cuponBack.color = Color.yellow;
				}
				else
				{
					cuponBack.color = Color.white;
				}
			}
		}
	}

    public void setUniq( bool show, string txt)
    {
        if (objUniq != null)
        {
            objUniq.SetActive(show);
        }

        if (btnBuy != null)
        {
            btnBuy.interactable = !show;
        }
        
        if (txtUniq != null)
        {
            txtUniq.text = txt;
        }
    }
}
