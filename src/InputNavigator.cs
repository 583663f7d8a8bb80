/*
 * Moves UI selection through the Selectables list from the keyboard. Tab or Right Arrow steps
 * forward and Left Arrow steps back, wrapping at both ends; the counter itself is never clamped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public class InputNavigator : MonoBehaviour
{
    private EventSystem EventSystem;
    public List<GameObject> Selectables;

    public int CurrentSelectableIndex = 0;

    // Use this for initialization
    void Start()
    {
        EventSystem = EventSystem.current;
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Tab) || Input.GetKeyDown(KeyCode.RightArrow))
        {
            CurrentSelectableIndex++;
            // The counter can grow past the list size, so it is wrapped: with 3 objects and
            // counter 4, (4 % 3 + 3) % 3 is 1.
            EventSystem.SetSelectedGameObject(Selectables[(CurrentSelectableIndex % Selectables.Count() + Selectables.Count()) % Selectables.Count()], new BaseEventData(EventSystem));
        }

        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            CurrentSelectableIndex--;
            int count = Selectables.Count();
            // Adding count before the second modulo keeps a negative counter in range: with 3
            // objects and counter -1, -1 % 3 is -1, plus 3 is 2, so the last object is selected.
            EventSystem.SetSelectedGameObject(Selectables[(CurrentSelectableIndex % count + count) % count], new BaseEventData(EventSystem));
        }
    }
}
