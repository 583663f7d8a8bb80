/*
 * Searches the library and lists matching books. Depending on the prefab, a search runs when the
 * search button is pressed or on every change of the search text. Each search replaces the book
 * dictionary, clears the rows and sends a query. Its answer fills the dictionary from the returned
 * table of contents and rebuilds one numbered row per book. A row can open its book for viewing,
 * or select it, which passes the book to the caller's callback and closes the window.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Logic;
using Base;
using Logic;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Scroll = UnityEngine.UI.ScrollRect;

///Окно библиотека
public class WindowLibrary : CommonWindow {
	private static ExternalScripts.Logger log = ExternalScripts.LogContext.getLogger(typeof(WindowLibrary));
	[SerializeField]
	public  GameObject                   BookScroll;
	public  Button                       search;
	public  TMP_InputField               searchField;
	public  ScrollRect                   searchContainer;
	private bool                         closeAfterSelect;
	private Dictionary<int, BookLan>     listBook;
	private Action<BookLan> onSelectBook;

	public static WindowLibrary show(Action<BookLan> callback) {
		string pref = "WindowLibrary";
		// show returns null when a window of this name is already open.
		if (isWindowOpen(pref))
			return null;
		GameObject    go            = AssetManager.getWindowPrefab(pref, Main.WindowParent, true);
		RectTransform rTransform    = go.GetComponent<RectTransform>();
		WindowLibrary winLibrary = go.GetComponent<WindowLibrary>();

		rTransform.localPosition = new Vector3(0, 1000, 0);
		rTransform.localScale    = new Vector3(1, 1, 1);
		winLibrary.addBack(go);
		winLibrary.name = pref;
		winLibrary.onSelectBook = callback;

		WindowsArray.Add(winLibrary);
		winLibrary.onShow(false);
		return winLibrary;
	}

	public override void init() {
		base.init();
		if (search != null) {
			search.onClick.RemoveAllListeners();
			search.onClick.AddListener(() => {
				onFindBook(searchField.text);
			});
		} else {
			searchField.onValueChanged.RemoveAllListeners();
			searchField.onValueChanged.AddListener(onFindBook);
		}
	}

	public void onFindBook(string _val = "") {
		WindowLoading.show("WindowLoading_Progress");
		// The new dictionary is also kept in a local variable, so the callback can compare it with
		// the field.
		var books = listBook = new Dictionary<int, BookLan>();
		BaseUtils.RemoveAllChildren(BookScroll.transform);

		Queries.getBook(_val, "", "", (data) => {
			WindowLoading.hide();
			// The answer to a search that a newer one has replaced is dropped.
			if (books != listBook)
				return;

			// Each level of the reply is checked for null; if any level is missing, the list is
			// rebuilt empty.
			if (data != null && data[Model.BOOK_TABLE] != null && data[Model.BOOK_TABLE]["data"] != null &&
			    data[Model.BOOK_TABLE]["data"]["book"] != null && data[Model.BOOK_TABLE]["data"]["book"]["toc"] != null) {

				foreach (var itm in data[Model.BOOK_TABLE]["data"]["book"]["toc"]) {
					try {
					int id = BaseUtils.toInt(itm.Value["id"]);
					// A repeated id updates the existing entry instead of adding a second one. An
					// item that throws is logged by its key and skipped.
					if (listBook.ContainsKey(id)) {
						listBook[id].update(itm.Value);
					}
					else {
						BookLan lan = new BookLan(itm.Value);
						listBook.Add(id, lan);
					}
					} catch {
						log.error("Error book: "+itm.Key);
					}
				}
			}
			showBook();
		}, (string data) => {
			WindowLoading.hide();
		});
	}

	private void showBook() {
		BaseUtils.RemoveAllChildren(BookScroll.transform);
		int i = 0;
		foreach (var book in listBook) {
			// Rows are numbered from 1.
			i++;
			ShowBookLan row = AssetManager.getPrefab("Objects/BookLan", BookScroll.transform).GetComponent<ShowBookLan>();
			row.init(book.Value, i, onClick, onSelectClick);
		}
	}

	public void onSelectClick(BookLan book) {
		if (onSelectBook != null) {
			onSelectBook(book);
		}
		onClose();
	}

	public void onClick(BookLan book) {
		BookLan.viewBook(book.id.ToString());
	}

	public override void onClose() {
		// Closing a window that is not shown does nothing.
		if (!windowShowed)
			return;
		base.onClose();
	}
}
