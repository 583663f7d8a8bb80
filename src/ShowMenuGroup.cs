/*
 * A menu entry button that stores a group key, and optionally a subgroup, shows a caption and
 * passes itself to a callback on click. Select marks it as the chosen entry.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Base;

using Assets.Scripts.Show.Object;


public class ShowMenuGroup : MonoBehaviour {

	[SerializeField] TMP_Text Text;
	[SerializeField] Button btnClick;
	[SerializeField] GameObject select;

	public string group;
	public string subgroup;

	Action<ShowMenuGroup> onClick;

	/// <summary>
	/// This overload sets only group, from the item's key, so subgroup keeps whatever value it
	/// already had.
	/// </summary>
	public void init(DropDownItem _group, Action<ShowMenuGroup> _onClick){

		group = _group.key;

		if( Text != null)
		{
			Text.text = _group.text;
		}

		onClick = _onClick;
		btnClick.onClick.RemoveAllListeners();
		btnClick.onClick.AddListener(()=>
		{
			if( onClick != null)
			{
				onClick( this);
			}
		});
	}

	public void init(string _group, string _subgroup, string _text, Action<ShowMenuGroup> _onClick){

		group = _group;
		subgroup = _subgroup;

		if( Text != null)
		{
			Text.text = _text;
		}

		onClick = _onClick;
		btnClick.onClick.RemoveAllListeners();
		btnClick.onClick.AddListener(()=>
		{
			if( onClick != null)
			{
				onClick( this);
			}
		});
	}

	/// <summary>
	/// Select(false) hides the marker and sets the caption back to normal weight.
	/// </summary>
	public void Select( bool set = true){

		if(select != null){
			select.SetActive(set);
		}

		if( set){
			Text.fontStyle = FontStyles.Bold;
		}else{
			Text.fontStyle = FontStyles.Normal;
		}
	}
}
