/*
 * One user's row in a par grid. init passes the user and an optional selection callback to the
 * ShowUser view. setStats fills the mark, stats and average labels for the row.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections.Generic;
using SimpleJSON;

using Base;

using Assets.Scripts.Logic;
using Logic;


public class ShowParLine : MonoBehaviour
{

    public List<ShowParDay> parsDays;

    public ShowUser showUser;

	public GameObject parDayContainer;
	
    public AllUser user;

    public TMP_Text ballText;
    public TMP_Text statsText;
    public TMP_Text averText;

    public void init( AllUser _user, Action<AllUser> onSelectCallback = null)
	{
        user = _user;

        if (showUser != null) {
            showUser.init(user, onSelectCallback);
        }
    }

    public void onClick()
    {

    }

    /// <summary>
    /// Each argument goes to its label as given, and any label that is not assigned is skipped.
    /// </summary>
    public void setStats( string ball, string stats, string average)
    {
        if (ballText != null)
        {
            ballText.text = ball;
        }

        if (statsText != null)
        {
            statsText.text = stats;
            // An empty stats string hides the label and any other shows it, so a reused row
            // shows its new stats.
            if (statsText.text == "")
            {
                statsText.gameObject.SetActive(false);
            }
            else
            {
                statsText.gameObject.SetActive(true);
            }
        }

        if (averText != null)
        {
            averText.text = average;
        }
    }
}
