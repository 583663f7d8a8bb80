/*
 * Displays one Niokr record. init stores it and fills the name, type, year and points labels,
 * skipping any label that is not assigned. Points get a fixed text prefix.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Assets.Scripts.Logic;
using Logic;

public class ShowNiokr : MonoBehaviour {

    public TMP_Text niokrName;
    public TMP_Text type;
    public TMP_Text year;
    public TMP_Text points;

    Niokr niokr;

	public void init( Niokr _niokr){
        niokr = _niokr;
        show();
	}

    private void show()
	{
        if (niokrName != null)
        {
            niokrName.text = niokr.name;
        }
        if (type != null)
        {
            type.text = niokr.type;
        }

        if (year != null)
        {
            year.text = niokr.year;
        }
        if (points != null)
        {
            points.text = "баллы : " + niokr.points;
        }
	}
}
